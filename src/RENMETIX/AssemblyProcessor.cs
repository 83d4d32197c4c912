using System;
using System.Reflection;

namespace RENMETIX
{
    /// <summary>
    /// Base class for processing loaded assemblies.
    /// </summary>
    [NoStrip]
    public class AssemblyProcessor
    {
        /// <summary>
        /// Called to analyze an assembly
        /// </summary>
        public virtual void ProcessAssembly(Assembly assembly, Type[] types)
        {
            //Feel free to override this
        }
    }
}
