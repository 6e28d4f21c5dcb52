using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace sydeTix
{
    /// <summary>
    /// Resolves assembly references by simple name from a registry-configured shared directory and
    /// from extra directories given to Init. Every assembly loaded through it is cached by simple
    /// name.
    /// </summary>
    internal static class AssemblyLoader
    {
        private static readonly Dictionary<String, Assembly> _assembliesChecked = new Dictionary<string, Assembly>();
        /// <summary>
        /// Registry.GetValue returns null when the key or value is absent. A null entry stays in
        /// the list, and LoadAssemblyHelper skips it.
        /// </summary>
        private static readonly List<string> _sharedAssemblyDirs = new List<string>()
        {
            // By default we search for assemblies in the app data directory.
            (string)Registry.GetValue(AppDataRegistryKey, AppDataRegistryValue, null),
        };

        private const string AppDataRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\OM\MobilityClient";
        private const string AppDataRegistryValue = "AppDataPath";

        /// <summary>
        /// Each call appends the paths again and subscribes the resolve handlers again.
        /// </summary>
        public static void Init(params string[] additionalPaths)
        {
            if (additionalPaths != null && additionalPaths.Length > 0)
            {
                // Clients often pass "." to denote the local directory, but that's a relative path, and would be 
                // relative to the current directory, not the directory containing AssemblyLoader. Thus we must
                // build up the relative path from the components.
                string baseLocation = Path.GetDirectoryName(typeof(AssemblyLoader).Assembly.Location);
                for (int i = 0; i < additionalPaths.Length; i++)
                {
                    // A relative entry such as "." becomes "<this assembly's dir>\.". Path.Combine
                    // returns an absolute entry unchanged.
                    _sharedAssemblyDirs.Add(Path.Combine(baseLocation, additionalPaths[i]));
                }
            }

            AppDomain appDomain = AppDomain.CurrentDomain;

            // Populate the existing assemblies. A typical DLL might have references to assemblies that the EXE, which was loaded before the
            // AssemblyLoader, already references, thus we do not want to bother to search for those already loaded.
            foreach (Assembly assembly in appDomain.GetAssemblies())
            {
                // Keyed by simple name only, so a later request for another version of a loaded
                // name gets the cached assembly.
                _assembliesChecked[assembly.GetName().Name] = assembly;
            }
            appDomain.AssemblyResolve += AppDomain_AssemblyResolve;
            appDomain.ReflectionOnlyAssemblyResolve += AppDomain_AssemblyResolve;

            // We have to manually load references for this assembly because it may be referenced by a DLL before we register our event
            // handler for AssemblyResolve.
            LoadReferencedAssemblies(typeof(AssemblyLoader).Assembly);
        }

        public static Assembly LoadFile(string path)
        {
            Assembly assembly;

            // The lock makes check-then-load atomic, so concurrent callers for one name get the
            // same Assembly instance.
            lock (_assembliesChecked)
            {
                // Same key form as AssemblyName.Name in LoadAssembly, e.g. "C:\x\Foo.dll" ->
                // "Foo".
                string key = Path.GetFileNameWithoutExtension(path);

                if (!_assembliesChecked.TryGetValue(key, out assembly))
                {
                    assembly = Assembly.LoadFrom(path);
                    _assembliesChecked[key] = assembly;
                }
            }

            return assembly;
        }

        static Assembly AppDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            return LoadAssembly(new AssemblyName(args.Name));
        }

        private static void LoadReferencedAssemblies(Assembly assembly)
        {
        }

        private static Assembly LoadAssembly(AssemblyName assemblyName, string localDir = null)
        {
            Assembly assembly;
            string key = assemblyName.Name;

            // Misses are not cached: a name that is never found is searched again on every
            // request, and a null return lets the runtime report its usual load failure.
            bool found;
            lock (_assembliesChecked)
            {
                found = _assembliesChecked.TryGetValue(key, out assembly);
            }
            if (!found)
            {
                // Search the shared dirs first, then our caller's dir
                string[] searchFileNames = new string[] { key + ".dll", key + ".exe"};

                // The first match wins. The registry directory is tried first, then Init paths in
                // order, and within a directory ".dll" before ".exe".
                for (int i = 0; assembly == null && i < _sharedAssemblyDirs.Count; i++)
                {
                    assembly = LoadAssemblyHelper(_sharedAssemblyDirs[i], searchFileNames);
                }

                // The resolve handler passes no localDir, so this step runs only for callers that
                // supply one.
                if (assembly == null && !String.IsNullOrEmpty(localDir))
                {
                    assembly = LoadAssemblyHelper(localDir, searchFileNames);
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
                for (int i = 0; i < fileNames.Length; i++)
                {
                    string path = Path.Combine(dir, fileNames[i]);

                    // Only existing files reach LoadFrom, so a missing candidate just moves the
                    // search on.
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
