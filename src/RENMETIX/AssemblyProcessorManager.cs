using System;
using System.Collections.Generic;
using System.Reflection;

namespace RENMETIX
{
    /// <summary>
    /// Manages retrieving all assemblies in the application and delegating them to assembly references and processors
    /// </summary>
    public static class AssemblyProcessorManager
    {
        /// <summary>
        /// These are prefix matches on the full assembly name, so "System," matches the core System
        /// assembly itself without also matching names like "SystemFoo".
        /// </summary>
        private static readonly string[] INITIAL_ASSEMBLY_PREFIXES_TO_IGNORE =
        {
            "Unity.",
            "UnityEngine",
            "UnityEditor",
            "Mono.",
            "System.",
            "System,"
        };

        /// <summary>
        /// This is only here so that it seeds some necessary static data on game startup. 
        /// </summary>
        static AssemblyProcessorManager()
        {
            // Init guards itself, so an explicit call after this runs does nothing.
            Init();
        }


        /// <summary>
        /// Registers this assembly and every loaded assembly that references an already registered assembly.
        /// Does nothing if already initialized.
        /// </summary>
        public static void Init()
        {
            if (isInitialized) return;

            // Make sure we process our own assembly!
            RegisterAssembly(typeof(AssemblyProcessor).Assembly);

            //Find loaded assemblies that reference an already registered assembly and register them as well.
            //Assemblies whose names start with one of the ignored prefixes are skipped.
            var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
            // A single pass in load order: an assembly is registered only if something it
            // references is registered already. A dependent that appears before its dependency in
            // this list is missed unless RegisterAssembly is later called for it.
            foreach (Assembly assembly in loadedAssemblies)
            {
                string assemblyName = assembly.GetName().ToString();
                bool foundABadString = false;
                foreach (string str in INITIAL_ASSEMBLY_PREFIXES_TO_IGNORE)
                {
                    if (assemblyName.StartsWith(str))
                    {
                        foundABadString = true;
                        break;
                    }
                }
                if (foundABadString)
                    continue;

                foreach (AssemblyName referencedAssembly in assembly.GetReferencedAssemblies())
                {
                    string referencedAssemblyName = referencedAssembly.ToString();
                    // Compared by full name, so a reference to a different version does not match.
                    if (assemblyNames.Contains(referencedAssemblyName))
                    {
                        RegisterAssembly(assembly);
                        break;
                    }
                }
            }
            isInitialized = true;
        }

        /// <summary>
        /// Must be called for any newly loaded assembly! This allows processors to process assemblies as they are loaded.
        /// </summary>
        public static void RegisterAssembly(Assembly assembly)
        {
            // Registering the same assembly twice does nothing.
            if (assemblies.ContainsKey(assembly)) return;

            Type[] assemblyTypes = null;
            try
            {
                // GetTypes can throw when a dependency fails to load; the types are then null and
                // processors get null for that assembly.
                assemblyTypes = assembly.GetTypes();
            }
            catch (Exception e)
            {
                Dbg.LogWarning(e);
            }

            // Existing processors see the new assembly before it joins the registry. Processors
            // created below see it in the loop over all assemblies, so none receives it twice.
            foreach (AssemblyProcessor processor in processors.Values)
            {
                processor.ProcessAssembly(assembly, assemblyTypes);
            }

            assemblies[assembly] = assemblyTypes;
            assemblyNames.Add(assembly.GetName().ToString());
            
            // Instantiate any processors in this assembly and run them over all registered assemblies.
            foreach (Type type in assemblyTypes ?? Type.EmptyTypes)
            {
                if (type.IsAbstract || type == typeof(AssemblyProcessor) || !typeof(AssemblyProcessor).IsAssignableFrom(type))
                    continue;
                // Processors are built by reflection, so without [NoStrip] the stripper could
                // remove them.
                Dbg.ReleaseAssert(type.GetCustomAttribute<NoStrip>() != null, type.Name + " is missing the [NoStrip] attribute.");
                AssemblyProcessor processor = (AssemblyProcessor)Activator.CreateInstance(type);
                // One instance per processor type.
                Dbg.ReleaseAssert(!processors.ContainsKey(type));
                processors[type] = processor;
                foreach (KeyValuePair<Assembly, Type[]> assemblyKvp in assemblies)
                {
                    processor.ProcessAssembly(assemblyKvp.Key, assemblyKvp.Value);
                }
            }
        }

        /// <summary>
        /// Returns the processor associated with the specified type.
        /// </summary>
        public static T GetProcessor<T>()
            where T : AssemblyProcessor
        {
            // Throws KeyNotFoundException if no assembly defining T has been registered.
            return (T)processors[typeof(T)];
        }

        private static HashSet<string> assemblyNames = new HashSet<string>();
        private static Dictionary<Assembly, Type[]> assemblies = new Dictionary<Assembly, Type[]>();
        private static Dictionary<Type, AssemblyProcessor> processors = new Dictionary<Type, AssemblyProcessor>();
        private static bool isInitialized;

    }
}
