/*
 * Starts and stops the NetworkService singleton. Start and Stop are gated on
 * DataStoreManager.InitSuccessful and the config manager's IsInitialized both being true;
 * otherwise the step is skipped and both flags are logged. DoReinitializeOnResume reuses
 * DoInitialise and its gate. DoUnInitialise catches and logs every exception, so a failed stop
 * does not stop the remaining entries in the caller's list from running.
 */
using sydeTix.Logger;
using sydeTix.NetworkServices;
using System;
using sydeTix.DataStoreHelpers;


namespace sydeTix.MobilityServiceBootstrap
{
    public class NetworkServiceInitializer : IMobilityServiceInitializer
    {
        private IAppLog _log;

        public NetworkServiceInitializer(IAppLog log)
        {
            _log = log;
        }

        public void DoInitialise()
        {
            _log.Info("Initializing NetworkService ...");

            DataStoreManager dataStoreManager = new DataStoreManager();
            bool isConfigMgrInitalized = ConfigMgr.ConfigManager.ConfigManagerInstance.IsInitialized;
            // NetworkService.Instance.Start runs only when both are ready. With either false, the
            // service stays stopped, and the log shows which flag was false.
            if (dataStoreManager.InitSuccessful && isConfigMgrInitalized)
            {
                NetworkService.Instance.Start();
                _log.Info("NetworkService initialized successfully.");
            }
            else
            {
                _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}", dataStoreManager.InitSuccessful, isConfigMgrInitalized);
                _log.Info("Warning : NetworkService NOT initialized because Datastore/Config Manager is not fully initialized.");
            }
        }

        public void DoUnInitialise(bool isStoppingService)
        {
            try
            {
                DataStoreManager dataStoreManager = new DataStoreManager();
                bool isConfigMgrInitalized = ConfigMgr.ConfigManager.ConfigManagerInstance.IsInitialized;
                // The test isConfigMgrInitalized == true is equivalent to the plain bool test in
                // DoInitialise.
                if (dataStoreManager.InitSuccessful && isConfigMgrInitalized == true)
                {
                    // The flag is passed through unchanged. It is true for shutdown, stop and
                    // logoff, and false for suspend and profile reload.
                    NetworkService.Instance.Stop(isStoppingService);
                    _log.Info("NetworkService un-initialized successfully.");
                }
                else
                {
                    _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}", dataStoreManager.InitSuccessful, isConfigMgrInitalized);
                    _log.Info("Warning : NetworkService NOT un-initialized because Datastore/Config Manager is not fully initialized.");
                }
            }
            catch (Exception ex)
            {
                // Logs each exception in the InnerException chain, outermost first. A single
                // exception with no inner exception gives one line.
                for (Exception exLog = ex; exLog != null; exLog = exLog.InnerException)
                {
                    _log.Error("NetworkServiceInitializer : Exception {0} {1}", exLog.Message, exLog.StackTrace);
                }
            }
        }

        public void DoReinitializeOnResume()
        {
            // Resume goes through the same readiness gate as startup.
            DoInitialise();
        }

        public void SystemInitializationComplete()
        {
            //nothing extra to do
        }
    }
}
