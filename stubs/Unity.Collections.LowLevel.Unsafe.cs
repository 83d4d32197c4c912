// A plain stand-in for Unity's engine API (namespace Unity.Collections.LowLevel.Unsafe), so that
// the project's code can run here without Unity.
using System.Runtime.InteropServices;

namespace Unity.Collections.LowLevel.Unsafe
{
    public static class UnsafeUtility
    {
        public static int SizeOf<T>() where T : struct
        {
            return Marshal.SizeOf<T>();
        }
    }
}
