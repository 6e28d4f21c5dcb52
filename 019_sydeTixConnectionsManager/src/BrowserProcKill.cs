using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;
using sydeTix.Logger;

namespace sydeTix.ConnectionsManager
{
    /// <summary>
    /// While the client logs in to a WiFi hotspot, Windows (8 and later) probes the Internet itself
    /// and opens a browser on the hotspot's page when the probe is caught. The client does that
    /// login, so for that time the probe is switched off (the network location service's
    /// EnableActiveProbing) and a browser started after Init is closed.
    /// </summary>
    internal static class BrowserProcKill
    {
        private const string ProbeKey = @"SYSTEM\CurrentControlSet\Services\NlaSvc\Parameters\Internet";
        private const string ProbeValue = "EnableActiveProbing";
        private static readonly string[] Browsers = { "iexplore", "MicrosoftEdge", "chrome", "firefox" };
        private static readonly IAppLog _log = new AppLog("BrowserProcKill: ", true);
        private static readonly object _lock = new object();
        private static object _savedProbing;
        private static HashSet<int> _knownBrowsers = new HashSet<int>();

        public static void DisableOSActiveProbing()
        {
            lock (_lock)
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProbeKey))
                {
                    // Only the value found before the first disable is kept, for the revert.
                    if (_savedProbing == null)
                    {
                        _savedProbing = key.GetValue(ProbeValue) ?? 1;
                    }
                    key.SetValue(ProbeValue, 0, RegistryValueKind.DWord);
                }
            }
            _log.Info("OS active probing disabled");
        }

        public static void RevertOSActiveProbing()
        {
            lock (_lock)
            {
                if (_savedProbing == null)
                {
                    return;
                }
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ProbeKey))
                {
                    key.SetValue(ProbeValue, _savedProbing, RegistryValueKind.DWord);
                }
                _savedProbing = null;
            }
            _log.Info("OS active probing restored");
        }

        /// <summary>
        /// The browsers the user already runs are left alone.
        /// </summary>
        public static void Init()
        {
            _knownBrowsers = new HashSet<int>(RunningBrowsers().Select(p => p.Id));
        }

        public static void Monitor()
        {
            foreach (Process browser in RunningBrowsers().Where(p => !_knownBrowsers.Contains(p.Id)))
            {
                try
                {
                    _log.Info("closing browser {0} ({1}) started during the hotspot login", browser.ProcessName, browser.Id);
                    browser.Kill();
                }
                catch (Exception e)
                {
                    _log.Info("browser {0} not closed: {1}", browser.Id, e.Message);
                }
            }
        }

        private static IEnumerable<Process> RunningBrowsers()
        {
            return Browsers.SelectMany(Process.GetProcessesByName);
        }
    }
}
