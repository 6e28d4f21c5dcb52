using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

using Microsoft.Win32;

namespace sydeTix
{
    /// <summary>
    /// Attempts to locate assembly references at runtime using a variety of methods.
    /// </summary>
    internal static class AssemblyLoader
    {
        /// <summary>
        /// Registry location read once, in the static initializer, to seed the shared search
        /// folders; the result is null when the key or value is absent.
        /// </summary>
        private const string AppDataRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\OM\MobilityClient";
        private const string AppDataRegistryValue = @"AppDataPath";

        private static readonly Dictionary<string, Assembly> _assembliesChecked = new Dictionary<string, Assembly>();
        /// <summary>
        /// The first entry can be null when the registry value is missing; LoadAssemblyHelper skips
        /// null folders instead of failing.
        /// </summary>
        private static readonly List<string> _sharedAssemblyDirs = new List<string>() { Registry.GetValue(AppDataRegistryKey, AppDataRegistryValue, null) as string };

        /// <summary>
        /// Initializes the AssemblyLoader and adds a listener to the AppDomain AssemblyResolve event.
        /// </summary>
        public static void Init(params string[] additionalPaths)
        {
            // Extra folders are resolved against this assembly's own folder, not the current
            // working directory, so relative entries such as "..\Common" work whatever the start
            // directory.
            if (additionalPaths != null && additionalPaths.Length > 0)
            {
                string dir = Path.GetDirectoryName(typeof(AssemblyLoader).Assembly.Location);
                for (int i = 0; i < additionalPaths.Length; ++i)
                    _sharedAssemblyDirs.Add(Path.Combine(dir, additionalPaths[i]));
            }

            // Load any assemblies already loaded into the ApplicationDomain.
            AppDomain appDomain = AppDomain.CurrentDomain;
            // Seeding the cache with assemblies already loaded keeps the resolver from loading a
            // second copy of one of them from a shared folder.
            foreach (Assembly assembly in appDomain.GetAssemblies())
                _assembliesChecked[assembly.GetName().Name] = assembly;

            // Attach to full-resolution method as well as reflection-only method.
            appDomain.AssemblyResolve += new ResolveEventHandler(AppDomain_AssemblyResolve);
            // One handler serves both events, so a reflection-only request is answered with an
            // assembly loaded through LoadFrom.
            appDomain.ReflectionOnlyAssemblyResolve += new ResolveEventHandler(AppDomain_AssemblyResolve);

            LoadReferencedAssemblies(typeof(AssemblyLoader).Assembly);
        }

        /// <summary>
        /// Loads an assembly from a file and adds it to the resolved list.
        /// </summary>
        public static Assembly LoadFile(string path)
        {
            // The lock makes the lookup and the insert one step, so two threads resolving the same
            // file load it only once.
            lock (_assembliesChecked)
            {
                // The cache key is the bare file name, so "Foo.dll" and "Foo.exe" share a single
                // entry, and whichever is loaded first wins.
                string fileName = Path.GetFileNameWithoutExtension(path);

                Assembly assembly;
                if (!_assembliesChecked.TryGetValue(fileName, out assembly))
                {
                    // LoadFrom exceptions, such as a bad image, reach the caller and are not
                    // cached, so a later request tries again.
                    assembly = Assembly.LoadFrom(path);
                    _assembliesChecked[fileName] = assembly;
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

        /// <summary>
        /// Attempts to find an assembly based on the name supplied.
        /// </summary>
        private static Assembly LoadAssembly(AssemblyName assemblyName, string localDir = null)
        {
            string name = assemblyName.Name;

            Assembly assembly;
            // Only the simple name is compared; version, culture and public key token in the
            // request are ignored, so any cached assembly of that name is returned.
            bool found;
            lock (_assembliesChecked)
            {
                found = _assembliesChecked.TryGetValue(name, out assembly);
            }
            if (!found)
            {
                string[] extensions = new[] { ".dll", ".exe" };
                string[] fileNames = { name + extensions[0], name + extensions[1] };

                // Shared folders are searched in order: registry path first, then the Init paths,
                // with the local folder used only when all of them miss.
                for (int i = 0; assembly == null && i < _sharedAssemblyDirs.Count; ++i)
                    assembly = LoadAssemblyHelper(_sharedAssemblyDirs[i], fileNames);

                if (assembly == null && !String.IsNullOrEmpty(localDir))
                    assembly = LoadAssemblyHelper(localDir, fileNames);

                if (assembly != null)
                    LoadReferencedAssemblies(assembly);
            }

            return assembly;
        }

        #region ASSEMBLY LOADER HELPERS

        /// <summary>
        /// Attempts to load assembly for each "fileName" in the specified "directory" list.
        /// </summary>
        private static Assembly LoadAssemblyHelper(string dir, string[] fileNames)
        {
            Assembly assembly = null;

            if (dir != null)
            {
                for (int i = 0; i < fileNames.Length; ++i)
                {
                    string path = Path.Combine(dir, fileNames[i]);
                    // Within one folder a .dll is preferred over an .exe of the same name.
                    if (File.Exists(path))
                    {
                        assembly = LoadFile(path);
                        break;
                    }
                }
            }

            return assembly;
        }

        #endregion
    }
}
