/*
 * Reads a store path from a named string value under a local-machine registry key once at
 * construction, and can write a new value back. GetStorePath returns what was read at
 * construction, or an empty string if the key or value is missing or reading failed.
 */
using System;
using Microsoft.Win32;
using sydeTix.Logger;

namespace sydeTix.DataStoreHelpers
{
    public class FromRegistry : IDataStorePath
    {
        private readonly string _registryPath;
        private readonly string _subkeyName;
        private readonly IAppLog _log;
        private string _storePath = "";

        public FromRegistry(string registryPath, string subkeyName)
        {
            _log = new AppLog("", true);
            _registryPath = registryPath;
            _subkeyName = subkeyName;
            InitPathFromRegistry();
        }

        public FromRegistry(string registryPath, string subkeyName, IAppLog log)
        {
            _log = log;
            _registryPath = registryPath;
            _subkeyName = subkeyName;
            InitPathFromRegistry();
        }

        /// <summary>
        /// A non-string value makes the cast throw. That, and any access error, is logged with the
        /// exception message only, leaving the path empty.
        /// </summary>
        internal void InitPathFromRegistry()
        {
            string strInstalledPath = null;
            try
            {
                using (var client = Registry.LocalMachine.OpenSubKey(_registryPath))
                {
                    if (client != null)
                    {
                        Object o = client.GetValue(_subkeyName);
                        if (o != null)
                        {
                            strInstalledPath = (string)o;
                            _log.Verbose("Registry Path = {0}", strInstalledPath);
                        }
                    }
                }

                if (strInstalledPath != null)
                {
                    // Appends to the empty initial value, so after the constructor's single call
                    // the path is exactly the registry string.
                    _storePath += strInstalledPath;
                }
            }
            catch (Exception e)
            {
                _log.Error("Exception in InitPathFromRegistry = {0}", e.Message);
            }
        }

        public string GetStorePath()
        {
            return _storePath;
        }

        /// <summary>
        /// Opens the key for writing and sets the value. A missing key means nothing is written,
        /// and errors such as denied access are only logged. The cached path is not refreshed, so
        /// GetStorePath keeps returning what was read at construction.
        /// </summary>
        public void SetStorePath(string appDataPath)
        {
            try
            {
                RegistryKey appDataPathKey = Registry.LocalMachine.OpenSubKey(_registryPath, true);
                if (appDataPathKey != null)
                {
                    appDataPathKey.SetValue(_subkeyName, appDataPath);
                    _log.Info(" AppData Path set in registry= {0}", appDataPath);
                    appDataPathKey.Close();
                }
            }
            catch (Exception e)
            {
                _log.Error("Exception in SetStorePath = {0}", e.Message);
            }
        }
    }
}
