/*
 * Resolves assemblies the runtime cannot find by searching extra directories: one read from a
 * machine-wide registry value, plus any passed to Init relative to this assembly's folder. Init
 * caches the already loaded assemblies and hooks both resolve events, so it must run before the
 * first missing reference is needed. Each request goes through LoadAssembly, which checks the
 * name-keyed cache and otherwise probes the directories through LoadAssemblyHelper and LoadFile,
 * locking the shared cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
#pragma warning disable 1591

namespace sydeTix
{
    //
    // Helper to aid loading of dependent assemblies with non-standard locations of dlls.
    //
    static class AssemblyLoader
    {
        private const string AppDataRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\OM\MobilityClient";
        private const string AppDataRegistryValue = @"AppDataPath";
        /// <summary>
        /// Cache keyed by simple assembly name, so version and culture are ignored; whatever is
        /// stored first under a name is returned from then on.
        /// </summary>
        private static readonly Dictionary<string, Assembly> _assembliesChecked = new Dictionary<string, Assembly>();
        /// <summary>
        /// Registry.GetValue gives null when the key or value is absent; that null entry stays in
        /// the list and LoadAssemblyHelper skips it.
        /// </summary>
        private static readonly List<string> _sharedAssemblyDirs = new List<string> {
            (string)Registry.GetValue(AppDataRegistryKey, AppDataRegistryValue, null),
        };

        //
        // Initializer helper.
        //
        public static void Init(params string[] additionalPaths)
        {
            if (additionalPaths != null && additionalPaths.Length > 0)
            {
                // Paths are combined, not normalized: for an app folder X\bin and ..\Common the
                // entry becomes X\bin\..\Common.
                var appDir = Path.GetDirectoryName(typeof(AssemblyLoader).Assembly.Location);
                for (var n = 0; n < additionalPaths.Length; n++)
                    _sharedAssemblyDirs.Add(Path.Combine(appDir, additionalPaths[n]));
            }
            // Seeding the cache before hooking the events lets requests for assemblies already
            // loaded return them without probing files.
            AppDomain cur = AppDomain.CurrentDomain;
            foreach (Assembly asm in cur.GetAssemblies())
                _assembliesChecked[asm.GetName().Name] = asm;
            cur.AssemblyResolve += AppDomain_AssemblyResolve;
            cur.ReflectionOnlyAssemblyResolve += AppDomain_AssemblyResolve;
            LoadReferencedAssemblies(typeof(AssemblyLoader).Assembly);

            return;
        }

        public static Assembly LoadFile(string path)
        {
            lock (_assembliesChecked)
            {
                Assembly asm;
                var asmName = Path.GetFileNameWithoutExtension(path);
                // The key is the file name without extension, so Foo.dll and Foo.exe share the key
                // Foo and whichever loads first wins.
                if (!_assembliesChecked.TryGetValue(asmName, out asm))
                {
                    asm = Assembly.LoadFrom(path);
                    _assembliesChecked[asmName] = asm;
                }
                return asm;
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
        /// Attempt to get an assembly from our dictionary. If it's not there, try our
        /// two possible locations (shared & local) for a match.
        /// </summary>
        private static Assembly LoadAssembly(AssemblyName assemblyName, string localDir = null)
        {
            Assembly assembly;
            var asmName = assemblyName.Name;

            bool found;
            lock (_assembliesChecked)
            {
                found = _assembliesChecked.TryGetValue(asmName, out assembly);
            }
            if (!found)
            {
                // Shared directories are tried in list order, .dll before .exe in each, and
                // localDir only after all of them; a null result lets the runtime report the load
                // as failed.
                var fileNames = new[] { asmName + ".dll", asmName + ".exe" };
                for (var n = 0; assembly == null && n < _sharedAssemblyDirs.Count; n++)
                {
                    assembly = LoadAssemblyHelper(_sharedAssemblyDirs[n], fileNames);
                }
                if (assembly == null && !string.IsNullOrEmpty(localDir))
                {
                    assembly = LoadAssemblyHelper(localDir, fileNames);
                }
                if (assembly != null)
                    LoadReferencedAssemblies(assembly);
            }
            return assembly;
        }

        private static Assembly LoadAssemblyHelper(string dir, string[] fileNames)
        {
            Assembly assembly = null;
            if (dir != null)
                for (var n = 0; n < fileNames.Length; n++)
                {
                    var pathName = Path.Combine(dir, fileNames[n]);
                    if (File.Exists(pathName))
                    {
                        assembly = LoadFile(pathName);
                        break;
                    }
                }
            return assembly;
        }
    }
}
