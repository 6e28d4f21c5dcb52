namespace sydeTix {
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.IO;
    using Microsoft.Win32;

    /// <summary>
    /// Provides assembly loading infrastructure for late bound execution and UI in the MobilityClient.
    /// Cribbed from the Phone version of AssemblyLoader with removals for items that are not needed.
    /// </summary>
    /// <remarks>
    /// <para>The initialization cycle needs to be minimal</para>
    /// <list type="bullet">
    /// <item><description>Report registration should not be dependent on additional loading. </description></item>
    /// <item><description>Our Trace service should be available before loading additional assemblies to assist in debugging.</description></item>
    /// </list>
    /// </remarks>
    static class AssemblyLoader {

        /// <summary>
        /// The registry value read from here becomes the first shared directory searched; if it is
        /// missing, Registry.GetValue returns null and that entry is skipped by the null check in
        /// LoadAssemblyHelper.
        /// </summary>
        const string AppDataRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\OM\MobilityClient";
        const string AppDataRegistryValue = "AppDataPath";

        /// <summary>
        /// Should be called to enable MobilityClient loader support.
        /// </summary>
        /// <param name="additionalPaths">Optional arguments specifying additional shared sub-directories.</param>
        public static void Init(params string[] additionalPaths) {
            if (additionalPaths != null && additionalPaths.Length>0) {
                // Additional paths are relative to the directory holding this assembly, and are
                // searched after the registry directory because they are appended to the list.
                string exeDir = Path.GetDirectoryName(typeof(AssemblyLoader).Assembly.Location);
                for (int i = 0; i < additionalPaths.Length; i++) {
                    _sharedAssemblyDirs.Add(Path.Combine(exeDir, additionalPaths[i]));
                }
            }
            AppDomain currentDomain = AppDomain.CurrentDomain;
            // Recording what is already loaded lets LoadAssembly and LoadFile hand back an
            // existing assembly instead of loading a second copy under the same simple name.
            var currentAssemblies = currentDomain.GetAssemblies();
            foreach (var assm in currentAssemblies) {
                _assembliesChecked[assm.GetName().Name] = assm;
            }
            //Enable Assembly resolution to network and registry based assemblies
            currentDomain.AssemblyResolve += new ResolveEventHandler(AppDomain_AssemblyResolve);
            //NetCF does not appear to support this event
            currentDomain.ReflectionOnlyAssemblyResolve += new ResolveEventHandler(AppDomain_AssemblyResolve);
            // Runs only after the resolve handlers are attached, so any reference resolved here
            // can already reach the shared directories.
            LoadReferencedAssemblies(typeof(AssemblyLoader).Assembly);
        }

        /// <summary>
        /// Conditionally loads the specified assembly if it is not already loaded.
        /// Provided as a convenience to handle the case where multiple assemblies might attempt to load the same assembly.
        /// 
        /// This method does not check other library versioning, so use with care.
        /// </summary>
        public static Assembly LoadFile(string path) {
            Assembly assm;
            // The lock keeps the lookup and the insert together, so two callers asking for the
            // same file get one Assembly.
            lock (_assembliesChecked) {
                // The cache key is the file name without extension, for example "Foo" for
                // "C:\\x\\Foo.dll", so a Foo.exe elsewhere would return the cached Foo.dll.
                string name = Path.GetFileNameWithoutExtension(path);
                if (!_assembliesChecked.TryGetValue(name, out assm)) {
                    assm = Assembly.LoadFrom(path);
                    _assembliesChecked[name] = assm;
                }
            }
            return assm;
        }

        /// <summary>
        /// Handles an unresolved Assembly reference request in AppDomain.
        /// Should be attached to the AppDomain.AssemblyResolve dependency handler.
        /// </summary>
        /// <param name="sender">Unused</param>
        /// <param name="args"><see cref="ResolveEventArgs"/> providing requested assembly name and loading originator.</param>
        /// <returns>Null or the requested assembly.</returns>
        static Assembly AppDomain_AssemblyResolve(object sender, ResolveEventArgs args) {
            return LoadAssembly(new AssemblyName(args.Name));
        }

        /// <summary>
        /// Load the assemblies referenced by the specified assembly and attempt to find them in our tracking table.
        /// If there is any order dependency, the goal is to load them synchronously so we don't wind up with a partially constructed referencer.
        /// </summary>
        static void LoadReferencedAssemblies(Assembly assembly) {
            //No-op: We don't use referenced assemblies
        }

        /// <summary>
        /// Given an AssemblyName, locate a physical assembly and load and return it.
        /// </summary>
        /// <param name="localDir">Optional path to a local directory with assemblies that should take precedence over the shared Assembly directory list.</param>
        static Assembly LoadAssembly(AssemblyName assemblyName, string localDir = null) {
            Assembly assembly;
            string name = assemblyName.Name;
            // This read takes the lock used by LoadFile, and a miss here still ends in
            // LoadFile, which rechecks under the lock.
            bool found;
            lock (_assembliesChecked) {
                found = _assembliesChecked.TryGetValue(name, out assembly);
            }
            if (!found) {
                // The .dll name is tried before the .exe name in each directory.
                string[] fileNames = new string[] { name + ".dll", name + ".exe" };
                for (int i = 0; assembly == null && i < _sharedAssemblyDirs.Count; i++) {
                    assembly = LoadAssemblyHelper(_sharedAssemblyDirs[i], fileNames);
                }

                // The local directory is consulted only after every shared directory has failed,
                // despite the parameter description.
                if(assembly == null && !string.IsNullOrEmpty(localDir)) {
                    assembly = LoadAssemblyHelper(localDir, fileNames);
                }

                if (assembly != null) {
                    LoadReferencedAssemblies(assembly);
                }
            }
            // Null tells the runtime this handler could not resolve the name, and an unknown name
            // is not cached, so a later request searches again.
            return assembly;
        }

        /// <summary>
        /// Helper function for attempting to find a physical assembly in the specified directory.
        /// </summary>
        static Assembly LoadAssemblyHelper(string dir, string[] fileNames) {
            Assembly assembly = null;
            // A null entry comes from a missing registry value and is skipped.
            if (dir != null) {
                for (int i = 0; i < fileNames.Length; i++) {
                    string fullPath = Path.Combine(dir, fileNames[i]);
                    if (File.Exists(fullPath)) {
                        assembly = LoadFile(fullPath);
                        break;
                    }
                }
            }
            return assembly;
        }

        static readonly Dictionary<string, Assembly> _assembliesChecked = new Dictionary<string, Assembly>();

        static readonly List<string> _sharedAssemblyDirs = new List<string>() { 
            (string)Registry.GetValue(AppDataRegistryKey, AppDataRegistryValue, null),
        };
    }

}
