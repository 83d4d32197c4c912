using System.Diagnostics;

namespace RENMETIX {
    public static class StopwatchExtensions {
        // Elapsed milliseconds with their fraction, as a float.
        public static float ElapsedMillisecondsFloat(this Stopwatch stopwatch) {
            return (float)stopwatch.Elapsed.TotalMilliseconds;
        }
    }
}
