/*
 * Starts a Windows Forms app that shows the conflict diagnostic form. Before `Main` runs, the
 * static constructor reads a folder path from the registry and hooks `AssemblyResolve`. After
 * that, any assembly the runtime cannot find is looked up in that folder by its simple name plus
 * ".dll".
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ConflictDetectionDemo
{
    internal static class ConflictDetectorDemo
    {		
        #region registry
        const string AppDataRegistryKey     = @"HKEY_LOCAL_MACHINE\SOFTWARE\OM\MobilityClient";
        const string AppDataRegistryValue   = "AppDataPath";
        #endregion

        static readonly string AppDataPath;        

        // override the assembly resolve event (mostly OpSys dlls)
        static ConflictDetectorDemo()
        {
            // `Registry.GetValue` gives the null default when the value is absent. It also gives
            // null when the key does not exist, which leaves the resolver inactive.
            AppDataPath = (string) Registry.GetValue(AppDataRegistryKey, AppDataRegistryValue, null);

            AppDomain.CurrentDomain.AssemblyResolve += AppDomain_AssemblyResolve;
        }

        static Assembly AppDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly assembly = null;
            // With no folder configured, returning null lets the load fail as it would have
            // without this handler.
            if (String.IsNullOrEmpty(AppDataPath)) return assembly;

            var assemblyName = new AssemblyName(args.Name);
            string name = assemblyName.Name;
            string dllPath = Path.Combine(AppDataPath, name + ".dll");
            if (File.Exists(dllPath))
            {
                assembly = Assembly.LoadFile(dllPath);
            }

            return assembly;
        }

        /// <summary>
        /// Windows Forms and its common dialogs, such as the `OpenFileDialog` used by the form,
        /// need a single-threaded apartment.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ConflictDiagnosticToolForm());
        }
    }
}
