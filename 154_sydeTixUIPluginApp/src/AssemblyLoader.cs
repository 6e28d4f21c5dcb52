using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using Microsoft.Win32;

namespace sydeTix
{
    /// <summary>
    /// Resolves assemblies by simple name from the registry's AppDataPath directory first, then
    /// from the paths passed to Init. Version and culture are ignored.
    /// </summary>
    internal static class AssemblyLoader
    {
        //
        // Private Class Fields and Constants
        //
        private const string AppDataRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\OM\MobilityClient";
        private const string AppDataRegistryValue = "AppDataPath";

        private static readonly Dictionary<string, Assembly> _assembliesChecked = new Dictionary<string, Assembly>();
        /// <summary>
        /// The registry value is null when the key is absent, and LoadAssemblyHelper skips a null
        /// directory.
        /// </summary>
        private static readonly List<string> _sharedAssemblyDirs = new List<string>() { (string)Registry.GetValue(AppDataRegistryKey, AppDataRegistryValue, null) };

        //
        // Public Class Methods
        //
        public static void Init(params string[] additionalPaths)
        {
            String localDir;

            if (additionalPaths != null && additionalPaths.Length != 0)
            {
                localDir = Path.GetDirectoryName(typeof(AssemblyLoader).Assembly.Location);
                for (int i = 0; i < additionalPaths.Length; i++)
                {
                    _sharedAssemblyDirs.Add(Path.Combine(localDir, additionalPaths[i]));
                }
            }

            AppDomain domain = System.AppDomain.CurrentDomain;

            var loadedAssemblies = domain.GetAssemblies();

            foreach (Assembly asm in loadedAssemblies)
            {
                // Assemblies already in the domain are seeded into the cache, so resolving them
                // returns the loaded copy instead of a second one.
                _assembliesChecked[asm.GetName().Name] = asm;
            }

            domain.AssemblyResolve += new ResolveEventHandler(AppDomain_AssemblyResolve);
            domain.ReflectionOnlyAssemblyResolve += new ResolveEventHandler(AppDomain_AssemblyResolve);

            LoadReferencedAssemblies(typeof(AssemblyLoader).Assembly);
        }

        public static Assembly LoadFile(string path)
        {
            Assembly asm;
            string name;

            // The first path loaded under a file name wins. A later path with the same file name
            // returns the cached assembly, even from another directory.
            lock (_assembliesChecked)
            {
                name = Path.GetFileNameWithoutExtension(path);
                if (!_assembliesChecked.TryGetValue(name, out asm))
                {
                    asm = Assembly.LoadFrom(path);
                    _assembliesChecked[name] = asm;
                }
            }

            return asm;
        }

        //
        // Private Class Methods
        //
        private static Assembly AppDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            return LoadAssembly(new AssemblyName(args.Name));
        }

        private static void LoadReferencedAssemblies(Assembly assembly)
        {
        }

        private static Assembly LoadAssembly(AssemblyName assemblyName, string localDir = null)
        {
            Assembly asm;
            string name = assemblyName.Name;

            // Misses are not cached, so each failed resolve probes the directories again.
            bool found;
            lock (_assembliesChecked)
            {
                found = _assembliesChecked.TryGetValue(name, out asm);
            }
            if (!found)
            {
                // Within each directory .dll is tried before .exe, and the first directory with a
                // match wins.
                string[] fileNames = new string[]
                {
                    name + ".dll",
                    name + ".exe"
                };

                for (int i = 0; asm == null && i < _sharedAssemblyDirs.Count; i++)
                {
                    asm = LoadAssemblyHelper(_sharedAssemblyDirs[i], fileNames);
                }

                if (asm == null && !string.IsNullOrEmpty(localDir))
                {
                    asm = LoadAssemblyHelper(localDir, fileNames);
                }

                if (asm != null)
                {
                    LoadReferencedAssemblies(asm);
                }
            }

            return asm;
        }

        private static Assembly LoadAssemblyHelper(string dir, string[] fileNames)
        {
            Assembly asm = null;
            if (dir != null)
            {
                for (int i = 0; i < fileNames.Length; i++)
                {
                    string path = Path.Combine(dir, fileNames[i]);
                    if (File.Exists(path))
                    {
                        asm = LoadFile(path);
                        break;
                    }
                }
            }

            return asm;
        }
    }
}
