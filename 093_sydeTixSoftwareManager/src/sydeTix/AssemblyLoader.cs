using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace sydeTix
{
	/// <summary>
	/// Reflection helper for loading assemblies into an AppDomain. This should be initialized
	/// at the very beginning of Main entry method.
	/// </summary>
	static class AssemblyLoader
	{
		private static readonly Dictionary<string, Assembly> _assembliesChecked = new Dictionary<string, Assembly>();
		private const string AppDataRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\OM\MobilityClient";
		private const string AppDataRegistryValue = "AppDataPath";
		
		/// <summary>
		/// Read once, when the type is first used. If the key or value is missing, the entry is
		/// null and LoadAssemblyHelper skips it. Folders are searched in list order, so this folder
		/// wins over paths added by Init.
		/// </summary>
		private static readonly List<string> _sharedAssemblyDirs = new List<string>
		                                                                {
		                                                                	(string) Registry.GetValue(AppDataRegistryKey, AppDataRegistryValue,null)
		                                                                };

		/// Initialize the helper
		/// <param name="additionalPaths">Paths that should be added as shared assemblies should also be searched for when
		/// resolving assemblies. This is usefull for .NET 2.0 when you don't want to include all sorts of pointless
		/// large libraries into your application -- like System.Data.SqlServer. On .NET 3.5 these are usually the
		/// files in C:\WINDOWS\assembly.</param>
		///
		public static void Init(params string[] additionalPaths)
		{
			// Relative paths are resolved against this assembly's folder. Path.Combine returns a
			// rooted path unchanged, so absolute paths are used as given.
			if (additionalPaths != null && additionalPaths.Length > 0)
			{
				// Resolve additional path's relative to the current assemblies location.
				var assemblyDir = Path.GetDirectoryName(typeof(AssemblyLoader).Assembly.Location);
 
				for(int i = 0; i < additionalPaths.Length; i++)
				{
					_sharedAssemblyDirs.Add(Path.Combine(assemblyDir, additionalPaths[i]));
				}
			}


			var domain = AppDomain.CurrentDomain;

			// Seed the cache with assemblies that are already loaded, keyed by simple name, so a
			// later resolve returns them instead of loading a second copy.
			foreach (var a in domain.GetAssemblies())
			{
				_assembliesChecked[a.GetName().Name] = a;
			}

			domain.AssemblyResolve += AppDomain_AssemblyResolve;
			domain.ReflectionOnlyAssemblyResolve += AppDomain_AssemblyResolve;

			LoadReferencedAssemblies(typeof(AssemblyLoader).Assembly);
		}

		/// <summary>
		/// The standard Assembly.LoadFile() returns an Assembly object that is specific to the 
		/// AppDomain. This means that when the assembly will be loaded _again_ when necessary -- 
		/// for example in the AssemblyResolve event. Using this method instead ensures that each 
		/// assembly will be only loaded _once_.
		/// </summary>
		public static Assembly LoadFile(string path)
		{
			lock (_assembliesChecked)
			{
				// The cache key is the file name without extension. It matches AssemblyName.Name
				// only when the file is named after its assembly.
				var name = Path.GetFileNameWithoutExtension(path);
				Assembly asm;

				if (!_assembliesChecked.TryGetValue(name, out asm))
				{
					asm = Assembly.LoadFrom(path);
					_assembliesChecked[name] = asm;
				}

				return asm;
			}
		}

		#region EventHandlers
		static Assembly AppDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{
			return LoadAssembly(new AssemblyName(args.Name));
		}
		#endregion EventHandlers


		/// <summary>
		/// Load all the references that are actually used.
		/// </summary>
		/// <param name="assembly">The assembly to be analysed.</param>
		static void LoadReferencedAssemblies(Assembly assembly)
		{
		}

		/// <summary>
		/// Load a specific assembly.
		/// </summary>
		/// <param name="assemblyName">The name of the assembly to be loaded.</param>
		/// <param name="localDir">An optional local directory to also search the assembly for which
		/// isn't shared. Useful for Silverlight applications for example.</param>
		/// <returns></returns>
		static Assembly LoadAssembly(AssemblyName assemblyName, string localDir = null)
		{
			string name = assemblyName.Name;
			Assembly asm;

			// The first match wins: shared folders in order, then localDir, with .dll tried before
			// .exe. A miss is not cached, so each resolve of an absent name scans the folders
			// again, and null is returned to the runtime.
			bool found;
			lock (_assembliesChecked)
			{
				found = _assembliesChecked.TryGetValue(name, out asm);
			}
			if (!found)
			{
				string[] possibleFileNames = new[] { name + ".dll", name + ".exe" };

				for(int i = 0; asm == null && i < _sharedAssemblyDirs.Count; i++)
				{
					asm = LoadAssemblyHelper(_sharedAssemblyDirs[i], possibleFileNames);
				}

				if (asm == null && !string.IsNullOrEmpty(localDir))
				{
					asm = LoadAssemblyHelper(localDir, possibleFileNames);
				}

				if (asm != null) LoadReferencedAssemblies(asm);
			}

			return asm;
		}

		static Assembly LoadAssemblyHelper(string dir, string[] fileNames)
		{
			Assembly asm = null;

			if (dir != null)
			{
				for (int i = 0; i < fileNames.Length; i++)
				{
					var file = Path.Combine(dir, fileNames[i]);

					if (File.Exists(file))
					{
						asm = LoadFile(file);
						break;
					}
				}
			}

			return asm;
		}

	}
}
