/*
 * Resolves assemblies the runtime cannot find by searching a list of shared directories. The list
 * starts with a directory read from the registry. Init appends paths relative to this assembly's
 * folder, seeds a name-to-assembly cache with everything already loaded and hooks the AppDomain
 * resolve events. Each resolve request is answered by simple name from the cache or, failing that,
 * from the first directory holding a matching .dll or .exe, and every newly loaded assembly is
 * cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Microsoft.Win32;

namespace sydeTix
{
    internal static class AssemblyLoader
    {
        private const string AppDataRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\OM\MobilityClient";
        private const string AppDataRegistryValue = "AppDataPath";
        /// <summary>
        /// Keyed by simple assembly name only; the dictionary also serves as the lock for cache
        /// access.
        /// </summary>
        private static readonly Dictionary<string, Assembly> _assembliesChecked = new Dictionary<string, Assembly>();

        /// <summary>
        /// The first entry is null when the registry value is missing; LoadAssemblyHelper skips
        /// null directories.
        /// </summary>
        private static readonly List<string> _sharedAssemblyDirs = new List<string>
        {
            (string) Registry.GetValue(AppDataRegistryKey, AppDataRegistryValue, null)
        };

        public static void Init(params string[] additionalPaths)
        {
            if (additionalPaths != null && additionalPaths.Length > 0)
            {
                // Extra paths are taken relative to this assembly's folder, so Program's
                // "..\Common" becomes the Common folder beside the executable's folder.
                var initDir = Path.GetDirectoryName(typeof (AssemblyLoader).Assembly.Location);
                for (var i = 0; i < additionalPaths.Length; i++)
                {
                    _sharedAssemblyDirs.Add(Path.Combine(initDir, additionalPaths[i]));
                }
            }

            var appDomain = AppDomain.CurrentDomain;
            var assemblies = appDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                _assembliesChecked[assembly.GetName().Name] = assembly;
            }

            // Each call appends the paths and subscribes the handler again; Program calls it once,
            // first in Main.
            appDomain.AssemblyResolve += AppDomain_AssemblyResolve;
            appDomain.ReflectionOnlyAssemblyResolve += AppDomain_AssemblyResolve;

            LoadReferencedAssemblies(typeof (AssemblyLoader).Assembly);
        }

        /// <summary>
        /// Helper method to load assembly path
        /// </summary>
        public static Assembly LoadFile(string path)
        {
            lock (_assembliesChecked)
            {
                var assemblyName = Path.GetFileNameWithoutExtension(path);
                Assembly assembly;
                if (!_assembliesChecked.TryGetValue(assemblyName, out assembly))
                {
                    // The cache key is the file name without extension, e.g. "Foo.Bar.dll" gives
                    // "Foo.Bar", which matches the assembly's simple name only when the file is
                    // named after it.
                    assembly = Assembly.LoadFrom(path);
                    _assembliesChecked[assemblyName] = assembly;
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
            // Version, culture and public key in the requested name are ignored; only the simple
            // name is used for lookup.
            var filename = assemblyName.Name;

            Assembly assembly;
            bool found;
            lock (_assembliesChecked)
            {
                found = _assembliesChecked.TryGetValue(filename, out assembly);
            }
            if (!found)
            {
                var fileNames = new[] {filename + ".dll", filename + ".exe"};
                // Directories are tried in list order, .dll before .exe in each, and the search
                // stops at the first hit; returning null lets the runtime report its usual load
                // failure.
                for (var i = 0; assembly == null && i < _sharedAssemblyDirs.Count; i++)
                {
                    assembly = LoadAssemblyHelper(_sharedAssemblyDirs[i], fileNames);
                }

                if (assembly == null && !string.IsNullOrEmpty(localDir))
                {
                    assembly = LoadAssemblyHelper(localDir, fileNames);
                }

                if (assembly != null)
                {
                    LoadReferencedAssemblies(assembly);
                }
            }
            return assembly;
        }

        private static Assembly LoadAssemblyHelper(string dir, string[] fileNames)
        {
            Assembly assembly = null;
            if (dir != null)
            {
                for (var j = 0; j < fileNames.Length; j++)
                {
                    var path = Path.Combine(dir, fileNames[j]);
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
