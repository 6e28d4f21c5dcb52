/*
 * Resolves a path through the active profile in the local-machine registry. A named value under
 * the given key names the active profile, and that profile's subkey holds a Path value. The lookup
 * runs once in the constructor, and GetStorePath returns the cached result. That result stays
 * empty when any key or value is missing or when an error occurs.
 */
using System;
using Microsoft.Win32;
using sydeTix.Logger;

namespace sydeTix.DataStoreHelpers
{
    public class FromActiveConfigPath : IDataStorePath
    {
        private readonly string _registryPath;
        private readonly string _subkeyName;
        private readonly IAppLog _log;
        private string _storePath = string.Empty;

        public FromActiveConfigPath(string registryPath, string subkeyName)
        {
            _log = new AppLog("", true);
            _registryPath = registryPath;
            _subkeyName = subkeyName;
            InitPathFromRegistry();
        }

        public FromActiveConfigPath(string registryPath, string subkeyName, IAppLog log)
        {
            _log = log;
            _registryPath = registryPath;
            _subkeyName = subkeyName;
            InitPathFromRegistry();
        }

        /// <summary>
        /// Example: key K whose value Active is P leads to opening K\P and reading its Path value.
        /// Any exception, such as the cast failing on a non-string value or access being denied, is
        /// logged and leaves the path empty.
        /// </summary>
        internal void InitPathFromRegistry()
        {
            string strEngineConfigDllPath = null;
            try
            {
                using (var engineConfigTypeKey = Registry.LocalMachine.OpenSubKey(_registryPath))
                {
                    if (engineConfigTypeKey != null)
                    {
                        Object pActiveProfileObject = engineConfigTypeKey.GetValue(_subkeyName);
                        if (pActiveProfileObject != null)
                        {
                            string strActiveProfile = (string)pActiveProfileObject;
                            string strActiveProfilePath = _registryPath + "\\" + strActiveProfile;
                            _log.Info("Active Profile name  = {0} : Path {1}", strActiveProfile, strActiveProfilePath);
                            // Open up the ACTIVE Profile
                            RegistryKey activeProfileConfigKey = Registry.LocalMachine.OpenSubKey(strActiveProfilePath);
                            try
                            {
                                if (activeProfileConfigKey != null)
                                {
                                    // The as cast yields null for a non-string Path, and the
                                    // stored path then stays empty.
                                    strEngineConfigDllPath = activeProfileConfigKey.GetValue("Path") as string;
                                }
                            }
                            finally
                            {
                                if (activeProfileConfigKey != null)
                                {
                                    activeProfileConfigKey.Dispose();
                                }
                            }
                        }
                    }
                }

                if (strEngineConfigDllPath != null)
                {
                    _storePath = strEngineConfigDllPath;
                }
            }
            catch (Exception exception)
            {
                _log.Error("Exception in InitPathFromRegistry in FromActiveConfigPath = {0}", exception);
            }
        }

        public string GetStorePath()
        {
            return _storePath;
        }
    }
}
