// A plain stand-in for Unity's engine API (namespace UnityEngine.Profiling), so that the project's
// code can run here without Unity. The profiler is not rebuilt: samples go nowhere.
namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static void BeginSample(string name)
        {
        }

        public static void EndSample()
        {
        }
    }
}
