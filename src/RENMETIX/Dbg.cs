using System.Runtime.CompilerServices;

namespace RENMETIX
{
    /// <summary>
    /// Debugging helpers built on Unity's Debug class.
    /// </summary>
    public static class Dbg
    {

        /// <summary>
        /// Throws an exception if the condition is false.
        /// Unlike Debug.Assert, this also runs in release builds.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ReleaseAssert(bool condition)
        {
            if (!condition)
            {
                throw new System.Exception("Assert Failed.");
            }
        }

        /// <summary>
        /// Throws an exception with the specified message if the condition is false.
        /// Unlike Debug.Assert, this also runs in release builds.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]

        public static void ReleaseAssert(bool condition, string message)
        {
            if (!condition)
            {
                // This throws in all builds, so a failed assert stops the caller even in release.
                System.Exception e = new System.Exception("Assert Failed: " + message);
                throw e;
            }

        }

        /// <summary>
        /// Used to log a message to the console.
        /// </summary>
        public static void Log(object msg)
        {
            // msg must not be null, because ToString is called on it.
            UnityEngine.Debug.Log(msg.ToString());
        }
        /// <summary>
        /// Used to log a warning to the console.
        /// </summary>
        public static void LogWarning(object msg)
        {
            UnityEngine.Debug.LogWarning(msg.ToString());
        }

        /// <summary>
        /// Used to log an error to the console.
        /// </summary>
        public static void LogError(object msg)
        {
            UnityEngine.Debug.LogError(msg.ToString());
        }
    }
}
