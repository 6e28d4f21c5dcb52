/*
 * Finds a COM browser helper DLL in the same directory as the running assembly and registers or
 * unregisters it with COM through RegistrationServices. Register and UnRegister each resolve the
 * path first. If the DLL is missing, the path is empty, so loading throws and the method returns
 * false. Callers therefore only ever get a bool and never an exception.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace sydeTix.BrowserAssistantPlugin
{
    class BHORegistrar
    {
        /// <summary>
        /// The file name is resolved against the directory of the executing assembly, not against
        /// the current working directory.
        /// </summary>
        private const string BHOFileName = "sydeTixIEBHO.dll";


        /// <summary>
        /// Returns the full DLL path, or string.Empty when the file is absent or path resolution
        /// throws; an empty result makes the later Assembly.LoadFrom throw.
        /// </summary>
        private string GetBrowserPluginPath()
        {
            string assemblyLocation = null;
            string dirLocation = "";
            string pluginDllLocation = "";

            try
            {
                assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
                if (assemblyLocation != null)
                {
                    dirLocation = System.IO.Path.GetDirectoryName(assemblyLocation);
                    pluginDllLocation = System.IO.Path.Combine(dirLocation, BHOFileName);
                    
                    if (System.IO.File.Exists(pluginDllLocation))
                    {
                        return pluginDllLocation;
                    }
                }
            }
            catch (System.Exception)
            {
                
            }

            return string.Empty;
        }
        
        public bool Register()
        {
            try
            {
                string browserPluginPath = this.GetBrowserPluginPath();

                // With an empty path LoadFrom throws, and the catch below turns that into a false
                // result.
                Assembly assemblyToRegister = Assembly.LoadFrom(browserPluginPath);

                System.Runtime.InteropServices.RegistrationServices reg = new System.Runtime.InteropServices.RegistrationServices();

                // SetCodeBase writes the DLL's file location into the COM registration, so COM
                // loads it from this directory rather than from the global assembly cache.
                bool registered = reg.RegisterAssembly(assemblyToRegister, System.Runtime.InteropServices.AssemblyRegistrationFlags.SetCodeBase);
                return registered;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool UnRegister()
        {
            try
            {
                string browserPluginPath = this.GetBrowserPluginPath();

                Assembly assemblyToRegister = Assembly.LoadFrom(browserPluginPath);

                System.Runtime.InteropServices.RegistrationServices reg = new System.Runtime.InteropServices.RegistrationServices();

                // The assembly is loaded again here, so an uninstall still needs the DLL to be
                // present on disk.
                return reg.UnregisterAssembly(assemblyToRegister);
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
