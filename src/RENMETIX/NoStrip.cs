namespace RENMETIX
{
    /// <summary> Custom attribute to prevent stripping of classes or members when building for specific platforms.
    /// Adapted from UnityEngine.Scripting.PreserveAttribute </summary>
    public class NoStrip : UnityEngine.Scripting.PreserveAttribute { }
}
