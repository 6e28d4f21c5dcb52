/*
 * Starts and stops the AcaMgr singleton as one step in the bootstrap action lists. DoInitialise
 * creates a DataStoreManager and reads the config manager's IsInitialized flag, but it discards
 * both results, so AcaMgr.Instance.Initialize runs whatever they report. DoUnInitialise applies
 * the readiness gate that DoInitialise does not: it un-initializes only when both report ready.
 * DoReinitializeOnResume calls Initialize directly, with neither the touches nor the gate.
 */
using sydeTix.Logger;
using sydeTix.Aca;
using sydeTix.DataStoreHelpers;

namespace sydeTix.MobilityServiceBootstrap
{
    public class AcaMgrInitializer : IMobilityServiceInitializer
    {
        private readonly IAppLog _log;

        public AcaMgrInitializer(IAppLog log)
        {
            _log = log;
        }

        public void DoInitialise()
        {
            _log.Info("Initializing AcaManager ...");

            // Both results are thrown away, so a data store or config manager that is not ready
            // does not stop the Initialize call that follows.
            new DataStoreManager();
            _ = ConfigMgr.ConfigManager.ConfigManagerInstance.IsInitialized;

            AcaMgr.Instance.Initialize();
            _log.Info("AcaManager initialized successfully.");
        }

        public void DoUnInitialise(bool isStoppingService)
        {
            _log.Info("Un-initializing AcaManager ...");

            DataStoreManager dataStoreManager = new DataStoreManager();
            bool isConfigMgrInitalized = ConfigMgr.ConfigManager.ConfigManagerInstance.IsInitialized;
            // Un-initialize runs only when both the data store and the config manager report
            // ready. Otherwise both flags are logged, so the log shows which of the two was
            // missing.
            if (dataStoreManager.InitSuccessful && isConfigMgrInitalized)
            {
                _log.Info("AcaManager DoUnInitialise recieved shutdown event : {0}", isStoppingService);
                AcaMgr.Instance.UnInitialize();
                _log.Info("AcaManager un-initialized successfully.");
            }
            else
            {
                _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}", dataStoreManager.InitSuccessful, isConfigMgrInitalized);
                _log.Info("Warning : AcaManager NOT initialized because Datastore/Config Manager is not fully initialized.");
            }
        }

        public void SystemInitializationComplete()
        {
            //nothing extra to do
        }

        public void DoReinitializeOnResume()
        {
            _log.Info("Re-initializing AcaManager ...");

            // Resume skips the data store and config reads that DoInitialise makes, and it applies
            // no readiness check.
            AcaMgr.Instance.Initialize();
        }
    }
}
