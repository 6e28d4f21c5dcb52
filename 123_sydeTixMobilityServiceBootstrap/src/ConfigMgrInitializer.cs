/*
 * Initializes the shared configuration manager and reloads its mobile broadband settings at
 * startup, and refreshes them after resume from sleep; teardown and the post-startup hook do
 * nothing.
 */
using System;
using sydeTix.Logger;
using sydeTix.ConfigMgr;

namespace sydeTix.MobilityServiceBootstrap
{
    public class ConfigMgrInitializer : IMobilityServiceInitializer
    {
        readonly private IAppLog _log;

        public ConfigMgrInitializer(IAppLog log)
        {
            _log = log;
        }

        #region IMobilityServiceInitializer Members

        public void DoInitialise()
        {
            try
            {
                ConfigManager.ConfigManagerInstance.Initialize();

                // The reload runs only if Initialize left the manager in the initialized state; if
                // it did not, nothing is logged here and no exception is raised.
                if (ConfigManager.ConfigManagerInstance.IsInitialized)
                {
                    ConfigManager.ConfigManagerInstance.ReloadMBConfigurations(false);
                    _log.Info("ConfigManager initialized and reloaded MB configuration.");
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
                // Rethrows after logging, so the error reaches the caller instead of being
                // swallowed as in several other initializers.
                throw;
            }
        }

        public void DoUnInitialise(bool isStoppingService)
        {
        }

        public void SystemInitializationComplete()
        {
        }

        /// <summary>
        /// Takes care of any re-initialization when service is resumed from sleep.
        /// </summary>
        public void DoReinitializeOnResume()
        {
            // Skipped entirely when the manager never initialized, so a failed startup is not
            // retried on resume.
            if (ConfigManager.ConfigManagerInstance.IsInitialized)
            {
                ConfigManager.ConfigManagerInstance.NotifyBusPlugins();
                ConfigManager.ConfigManagerInstance.ReloadMBConfigurations(false);
                ConfigManager.ConfigManagerInstance.ReLoadBrownListConfig();
                _log.Info("ConfigManager reloaded MB configuration.");
            }
        }

        #endregion
    }
}
