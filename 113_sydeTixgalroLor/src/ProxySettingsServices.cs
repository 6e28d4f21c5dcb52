using System;
using System.Net;
using Microsoft.Win32;

namespace sydeTix.SystemSettingsHelper
{
    /// <summary>
    /// The proxy the system is configured with (Internet Options: fixed server, bypass list or
    /// automatic configuration script), for the requests that use the configured proxy.
    /// </summary>
    public static class ProxySettingsServices
    {
        /// <summary>
        /// The proxy for url, with the logged-on user's credentials; a proxy with no address
        /// (a direct connection) when the configuration bypasses url.
        /// </summary>
        public static IWebProxy GetWebProxy(string url)
        {
            Uri target = new Uri(url);
            IWebProxy systemProxy = WebRequest.GetSystemWebProxy();
            if (systemProxy.IsBypassed(target))
            {
                return new WebProxy();
            }
            return new WebProxy(systemProxy.GetProxy(target)) { UseDefaultCredentials = true };
        }

        /// <summary>
        /// The current user's Internet Options proxy: the server list (when the proxy is on), the
        /// bypass list, the automatic configuration script and whether settings are detected
        /// automatically. False when the settings cannot be read.
        /// </summary>
        public static bool GetGlobalProxySettings(out string proxyServer, out string exceptions, out string autoConfigUrl, out bool autoDetect)
        {
            proxyServer = string.Empty;
            exceptions = string.Empty;
            autoConfigUrl = string.Empty;
            autoDetect = false;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Internet Settings"))
                {
                    if (key == null)
                    {
                        return false;
                    }
                    if (Convert.ToInt32(key.GetValue("ProxyEnable", 0)) != 0)
                    {
                        proxyServer = key.GetValue("ProxyServer", string.Empty) as string ?? string.Empty;
                    }
                    exceptions = key.GetValue("ProxyOverride", string.Empty) as string ?? string.Empty;
                    autoConfigUrl = key.GetValue("AutoConfigURL", string.Empty) as string ?? string.Empty;
                    using (RegistryKey connections = key.OpenSubKey("Connections"))
                    {
                        // Byte 8 of DefaultConnectionSettings holds the flags; 0x08 is "automatically detect settings".
                        byte[] settings = connections == null ? null : connections.GetValue("DefaultConnectionSettings") as byte[];
                        autoDetect = settings != null && settings.Length > 8 && (settings[8] & 0x08) != 0;
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the current user's Internet Options proxy: the server list (the proxy is on when
        /// one is given), the bypass list, the automatic configuration script and automatic
        /// detection. False when the settings cannot be written.
        /// </summary>
        public static bool SetGlobalProxySettings(string proxyServer, string exceptions, string autoConfigUrl, bool autoDetect)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(InternetSettingsKey))
                {
                    key.SetValue("ProxyEnable", string.IsNullOrEmpty(proxyServer) ? 0 : 1, RegistryValueKind.DWord);
                    SetOrDelete(key, "ProxyServer", proxyServer);
                    SetOrDelete(key, "ProxyOverride", exceptions);
                    SetOrDelete(key, "AutoConfigURL", autoConfigUrl);
                    using (RegistryKey connections = key.CreateSubKey("Connections"))
                    {
                        byte[] settings = connections.GetValue("DefaultConnectionSettings") as byte[];
                        if (settings == null || settings.Length <= 8)
                        {
                            settings = new byte[12];
                            settings[0] = 0x46;
                        }
                        settings[8] = (byte)(autoDetect ? settings[8] | 0x08 : settings[8] & ~0x08);
                        connections.SetValue("DefaultConnectionSettings", settings, RegistryValueKind.Binary);
                    }
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Clears the current user's proxy: no server, bypass list, script or automatic detection.
        /// </summary>
        public static bool DeleteGlobalProxySettings()
        {
            return SetGlobalProxySettings(string.Empty, string.Empty, string.Empty, false);
        }

        private const string InternetSettingsKey = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

        private static void SetOrDelete(RegistryKey key, string name, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                key.DeleteValue(name, false);
            }
            else
            {
                key.SetValue(name, value);
            }
        }
    }
}
