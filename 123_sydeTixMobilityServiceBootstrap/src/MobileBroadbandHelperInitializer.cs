/*
 * Manages the mobile broadband helper across startup, teardown and resume, each time only when the
 * data store and configuration manager report ready. Startup reloads the broadband settings
 * through the configuration manager. Teardown flags sleep or hibernate to the helper before
 * disposing of it, and resume asks the helper itself to reload its settings. If either readiness
 * flag is false, each method logs both flags and does nothing else.
 */
using sydeTix.Logger;
using sydeTix.MB;
using sydeTix.DataStoreHelpers;
using sydeTix.ConfigMgr;

namespace sydeTix.MobilityServiceBootstrap
{
    public class MobileBroadbandHelperInitializer : IMobilityServiceInitializer
    {
        private readonly IAppLog _log;

        public MobileBroadbandHelperInitializer(IAppLog log)
        {
            _log = log;
        }

        #region IMobilityServiceInitializer Members

        public void DoInitialise()
        {
            _log.Info("Initializing MobileBroadband helper ..");

            var dsManager = new DataStoreManager();
            var isInitialize = ConfigManager.ConfigManagerInstance.IsInitialized;

            if (dsManager.InitSuccessful && isInitialize)
            {
                // This is the same call with false that ConfigMgrInitializer makes after a
                // successful Initialize, so with both steps registered the reload runs twice
                // during startup.
                ConfigManager.ConfigManagerInstance.ReloadMBConfigurations(false);
                _log.Info("MobileBroadband helper initialized successfully.");
            }
            else
            {
                _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}",
                        dsManager.InitSuccessful, isInitialize);
                _log.Info("Warning : MobileBroadband helper NOT initialized because Datastore/Config Manager is not fully initialized.");
            }
        }

        public void DoUnInitialise(bool isStoppingService)
        {
            _log.Info("Un-initializing MobileBroadband helper");

            var dsManager = new DataStoreManager();
            var isInitialize = ConfigManager.ConfigManagerInstance.IsInitialized;

            if (dsManager.InitSuccessful && isInitialize)
            {
                // False means sleep or hibernate, so the helper is told about the power state
                // before disposal; on a service stop only Dispose runs.
                if (!isStoppingService)
                {
                    _log.TraceEnter("Setting sleep-hibernate event in sydeTixMB");
                    MBHelper.SetSleepHibernateState(true);
                }
                // Dispose runs on both stop and sleep; on resume ReloadMBConfig is then called on
                // MBHelper.Instance.
                MBHelper.Instance.Dispose();
                _log.Info("MobileBroadband helper un-initialized successfully.");
            }
            else
            {
                _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}",
                     dsManager.InitSuccessful, isInitialize);
                _log.Info("Warning : MobileBroadband helper NOT un-initialized because Datastore/Config Manager is not fully initialized.");
            }
        }

        public void SystemInitializationComplete()
        {
        }

        public void DoReinitializeOnResume()
        {
            _log.Info("Re-initializing MobileBroadband helper ..");

            var dsManager = new DataStoreManager();
            var isInitialize = ConfigManager.ConfigManagerInstance.IsInitialized;

            if (dsManager.InitSuccessful && isInitialize)
            {
                // The reload here goes through the helper rather than through ConfigManager as at
                // startup.
                MBHelper.Instance.ReloadMBConfig();
                _log.Info("MobileBroadband helper re-initialized.");
            }
            else
            {
                _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}",
                    dsManager.InitSuccessful, isInitialize);
                _log.Info("Warning : MobileBroadband helper NOT re-initialized because Datastore/Config Manager is not fully initialized.");
            }
        }
        #endregion
    }
}
