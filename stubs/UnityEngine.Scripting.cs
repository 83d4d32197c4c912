// A plain stand-in for Unity's engine API (namespace UnityEngine.Scripting), so that the project's
// code can run here without Unity.
using System;

namespace UnityEngine.Scripting
{
    /// <summary> Keeps what it marks from being stripped at build time; not sealed, NoStrip derives from it. </summary>
    public class PreserveAttribute : Attribute
    {
    }
}
