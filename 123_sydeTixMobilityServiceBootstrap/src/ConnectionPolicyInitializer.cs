/*
 * Starts and stops the connection policy through the IConnectionPolicyInitializer returned by
 * ConnectionPolicy.GetInitializer. Both Start and Stop are gated on
 * DataStoreManager.InitSuccessful and the config manager's IsInitialized being true; when either
 * is false, the step is skipped and both flags are logged. DoReinitializeOnResume reuses
 * DoInitialise and its gate. DoUnInitialise catches and logs every exception, so a failed stop
 * does not reach the state machine.
 */
using System;
using sydeTix.ConnPolicy;
using sydeTix.DataStoreHelpers;
using sydeTix.Logger;

namespace sydeTix.MobilityServiceBootstrap
{
    public class ConnectionPolicyInitializer : IMobilityServiceInitializer
    {
        private readonly IAppLog _log;

        public ConnectionPolicyInitializer(IAppLog log)
        {
            _log = log;
        }

        public void DoInitialise()
        {
            _log.Info("Initializing ConnectionPolicy ...");

            DataStoreManager dataStoreManager = new DataStoreManager();
            bool isConfigMgrInitalized = ConfigMgr.ConfigManager.ConfigManagerInstance.IsInitialized;
            // Start is skipped unless both are ready. For example, a data store that failed to
            // initialize leaves the policy unstarted, and the else branch logs "False" for it.
            if (dataStoreManager.InitSuccessful && isConfigMgrInitalized)
            {
	            IConnectionPolicyInitializer initializer = ConnectionPolicy.GetInitializer;
                initializer.Start();
                _log.Info("ConnectionPolicy initialized successfully.");
            }
            else
            {
                _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}", dataStoreManager.InitSuccessful, isConfigMgrInitalized);
                _log.Info("Warning : ConnectionPolicy NOT initialized because Datastore/Config Manager is not fully initialized.");
            }
        }

        public void DoUnInitialise(bool isStoppingService)
        {
            try
            {
                DataStoreManager dataStoreManager = new DataStoreManager();
                bool isConfigMgrInitalized = ConfigMgr.ConfigManager.ConfigManagerInstance.IsInitialized;
                // The test isConfigMgrInitalized != false is equivalent to the plain bool test in
                // DoInitialise.
                if (dataStoreManager.InitSuccessful && isConfigMgrInitalized != false)
                {
                    IConnectionPolicyInitializer initializer = ConnectionPolicy.GetInitializer;
                    // Passes the caller's isStoppingService through unchanged: true on shutdown,
                    // stop and logoff, false on suspend and profile reload.
                    initializer.Stop(isStoppingService);
                    _log.Info("ConnectionPolicy un-initialized successfully.");
                }
                else
                {
                    _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}", dataStoreManager.InitSuccessful, isConfigMgrInitalized);
                    _log.Info("Warning : ConnectionPolicy NOT un-initialized because Datastore/Config Manager is not fully initialized.");
                }
            }
            catch (Exception ex)
            {
                // Logs the outermost exception and then each inner exception in turn, one error
                // line per level.
                for (Exception exLog = ex; exLog != null; exLog = exLog.InnerException)
                {
                    _log.Error("ConnectionPolicyInitializer : Exception {0} {1}", exLog.Message, exLog.StackTrace);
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
