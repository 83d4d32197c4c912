using System;

namespace RENMETIX.Profiling
{
    /// <summary>
    /// A named profiler sample. Begin and End hand the sample to the host's profiler, so every
    /// Begin needs its End.
    /// </summary>
    public struct ProfilerMarker
    {
        private string name;

        public ProfilerMarker(string name)
        {
            this.name = name;
        }

        public void Begin()
        {
            UnityEngine.Profiling.Profiler.BeginSample(name);
        }

        public void End()
        {
            UnityEngine.Profiling.Profiler.EndSample();
        }

        /// <summary>
        /// Begins the marker and returns a scope that ends it on Dispose, for a using block.
        /// </summary>
        public AutoScope Auto()
        {
            Begin();
            return new AutoScope(this);
        }

        public struct AutoScope : IDisposable
        {
            private ProfilerMarker marker;

            internal AutoScope(ProfilerMarker marker)
            {
                this.marker = marker;
            }

            public void Dispose()
            {
                marker.End();
            }
        }
    }
}
