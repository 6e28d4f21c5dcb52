/*
 * Loads, once per process, the named-pipe binding settings that BaseProxyFactory copies, reading
 * them from the service executable's configuration file.
 */
using System.Configuration;
using System.IO;
using System.ServiceModel.Configuration;
using Microsoft.Win32;
using sydeTix.Logger;

namespace sydeTix.EventSDK
{
    internal static class ProxyHelper
    {
        private const string AppDataRegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\OM\MobilityClient";
        private const string AppDataRegistryValue = "AppDataPath";
        static ProxyHelper()
        {
            try
            {
                // The directory comes from a machine registry value; if that is absent, this
                // assembly's own folder is used.
                var appDataPath = (string)Registry.GetValue(AppDataRegistryKey, AppDataRegistryValue, null);
                if (appDataPath == null)
                {
                    var codePath = Path.GetDirectoryName(typeof(ProxyHelper).Assembly.Location);
                    if (!string.IsNullOrEmpty(codePath))
                    {
                        appDataPath = codePath;
                    }
                }
                if (!string.IsNullOrEmpty(appDataPath))
                {
                    var imsExeConfigFile = Path.Combine(appDataPath, "iMobilityService.exe");
                    // OpenExeConfiguration takes the executable's path and reads the .config file
                    // beside it.
                    var cfg = ConfigurationManager.OpenExeConfiguration(imsExeConfigFile);
                    var group = cfg == null ? null : cfg.SectionGroups["system.serviceModel"];
                    var section = group == null ? null : group.Sections["bindings"] as BindingsSection;
                    var collection = section == null ? null : section.NetNamedPipeBinding;
                    // Each step yields null when a level is missing, leaving BindingElement null;
                    // any exception is swallowed with the same result.
                    BindingElement = collection == null ? null : collection.Bindings["NetNamedPipeBinding_EventDispatchService"];
                }
            }
            catch
            {
            }
            // When this is null, BaseProxyFactory falls back to its built-in timeouts and message
            // size.
            Logic.Assert(BindingElement != null, "Unable to find system.serviceModel/bindings/netNamedPipeBinding/binding in iMobilityService.exe.config");
        }
        public static NetNamedPipeBindingElement BindingElement
        {
            get;
            private set;
        }
    }
}
