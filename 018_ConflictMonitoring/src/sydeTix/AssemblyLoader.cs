using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

using Microsoft.Win32;


namespace sydeTix
{
    /// <summary>
    /// Dynamically load referenced assemblies. 
    /// Additionally, during such a load, if a referenced assembly already exists in memory, 
    /// use it instead of attempting to load a new copy. Otherwise duplication of classes/structs with the same 
    /// name/signature might break the .Net known type system or similar logic.
    /// </summary>
    internal static class AssemblyLoader
    {
        private static readonly Dictionary<string, Assembly> _assembliesChecked = new Dictionary<string, Assembly>();
        /// <summary>
        /// The first directory comes from the registry and is null when the key or value is absent.
        /// LoadAssemblyHelper skips null directories. The constants below are compile-time values,
        /// so reading them here works despite their later declaration.
        /// </summary>
        private static readonly List<string> _sharedAssemblyDirs = new List<string>
        {
            (string)Registry.GetValue(AppDataRegistryKey, "AppDataPath", null)
        };


        private const string AppDataRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\OM\MobilityClient";
        private const string AppDataRegistryValue = "AppDataPath";

        /// <summary>
        /// Additional paths are relative to the folder holding this assembly. They are searched
        /// after the registry directory, in the order given.
        /// </summary>
        public static void Init(params string[] additionalPaths)
        {
            if (additionalPaths != null && additionalPaths.Length > 0)
            {
                var localFolder = Path.GetDirectoryName(typeof(AssemblyLoader).Assembly.Location);
                for (var i = 0; i < additionalPaths.Length; ++i)
                    _sharedAssemblyDirs.Add(Path.Combine(localFolder, additionalPaths[i]));
            }

            var domain = AppDomain.CurrentDomain;

            // Preload all available assemblies so they won't be attempted to load from the bad path
            foreach (var assembly in domain.GetAssemblies())
                _assembliesChecked[assembly.GetName().Name] = assembly;

            // Both normal and reflection-only resolves share one cache, so neither loads a second
            // copy. A null return lets the runtime report the failure.
            domain.AssemblyResolve += AppDomain_AssemblyResolve;
            domain.ReflectionOnlyAssemblyResolve += AppDomain_AssemblyResolve;
            LoadReferencedAssemblies(typeof(AssemblyLoader).Assembly);
        }

        /// <summary>
        /// If the assembly is not yet loaded, try load it. We do not want to load an assembly more than once,
        /// as it might introduce duplicated classes/structs and can break the known type logic.
        /// </summary>
        public static Assembly LoadFile(string path)
        {
            lock (_assembliesChecked)
            {
                // The cache key is the file name without extension. It must equal the simple
                // assembly name that LoadAssembly looks up, or the same assembly can be loaded
                // twice.
                var name = Path.GetFileNameWithoutExtension(path);
                Assembly assembly;
                if (!_assembliesChecked.TryGetValue(name, out assembly))
                {
                    assembly = Assembly.LoadFrom(path);
                    _assembliesChecked[name] = assembly;
                }

                return assembly;
            }
        }

        private static Assembly AppDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            return LoadAssembly(new AssemblyName(args.Name));
        }

        private static void LoadReferencedAssemblies(Assembly assembly)
        {
           
        }

        private static Assembly LoadAssembly(AssemblyName assemblyName, string localDir = null)
        {    
            Assembly assembly;
            var name = assemblyName.Name;

            // See if the assembly is already loaded, so that we do not load it twice
            bool found;
            lock (_assembliesChecked)
            {
                found = _assembliesChecked.TryGetValue(name, out assembly);
            }
            if (!found)
            {
                // A dll is preferred over an exe of the same name.
                string[] fileNames = new[] { name + ".dll", name + ".exe" };

                // Stops at the first directory that yields an assembly. Shared directories win
                // over localDir.
                for (var i = 0; assembly == null && i < _sharedAssemblyDirs.Count; ++i)
                    assembly = LoadAssemblyHelper(_sharedAssemblyDirs[i], fileNames);

                if (assembly == null && !string.IsNullOrEmpty(localDir))
                    assembly = LoadAssemblyHelper(localDir, fileNames);

                if (assembly != null)
                    LoadReferencedAssemblies(assembly);
            }

            return assembly;
        }

        private static Assembly LoadAssemblyHelper(string dir, string[] fileNames)
        {
            Assembly assembly = null;
            if (dir != null)
            {
                // When searching for the assembly, first test for a dll, then an exe
                for (var i = 0; i < fileNames.Length; ++i)
                {
                    var path = Path.Combine(dir, fileNames[i]);
                    if (File.Exists(path))
                    {
                        assembly = LoadFile(path);
                        break;
                    }
                }
            }

            return assembly;
        }
    }
}
