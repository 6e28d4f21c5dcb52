/*
 * Starts and stops the auto-connect task through the IAutoConnectInitializer returned by
 * AutoConnectTask.GetInitializer. Start and stop happen only when DataStoreManager.InitSuccessful
 * and the config manager's IsInitialized are both true; otherwise the step is skipped and both
 * flags are logged. Resume reuses DoInitialise, so it has the same gate.
 * SystemInitializationComplete forwards to the task's initializer without any gate. DoUnInitialise
 * catches every exception and logs it, so a failed stop does not reach the caller.
 */
using sydeTix.AutoConnect;
using sydeTix.DataStoreHelpers;
using sydeTix.Logger;
using System;

namespace sydeTix.MobilityServiceBootstrap
{
    public class AutoConnectInitializer : IMobilityServiceInitializer
    {
        private readonly IAppLog _log;

        public AutoConnectInitializer(IAppLog log)
        {
            _log = log;
        }

        public void DoInitialise()
        {
            _log.Info("Initializing AutoConnectTask ...");

            DataStoreManager dataStoreManager = new DataStoreManager();
            bool isConfigMgrInitalized = ConfigMgr.ConfigManager.ConfigManagerInstance.IsInitialized;
            // If either flag is false, Start is never called. For example, with the data store
            // ready but the config manager not, the else branch logs "True" and "False" and the
            // task stays unstarted.
            if (dataStoreManager.InitSuccessful && isConfigMgrInitalized)
            {
	            IAutoConnectInitializer autoConnectInitializer = AutoConnectTask.GetInitializer;
                autoConnectInitializer.Start();
                _log.Info("AutoConnectTask initialized successfully.");
            }
            else
            {
                _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}", dataStoreManager.InitSuccessful, isConfigMgrInitalized);
                _log.Info("Warning : AutoConnectTask NOT initialized because Datastore/Config Manager is not fully initialized.");
            }
        }

        public void DoUnInitialise(bool isStoppingService)
        {
            try
            {
                DataStoreManager dataStoreManager = new DataStoreManager();
                bool isConfigMgrInitalized = ConfigMgr.ConfigManager.ConfigManagerInstance.IsInitialized;
                // The test isConfigMgrInitalized != false is equivalent to the plain bool test
                // used in DoInitialise.
                if (dataStoreManager.InitSuccessful && isConfigMgrInitalized != false)
                {
                    IAutoConnectInitializer autoConnectInitializer = AutoConnectTask.GetInitializer;
                    // The caller's isStoppingService flag is passed through unchanged. Callers
                    // pass true for shutdown, stop and logoff, and false for suspend and profile
                    // reload.
                    autoConnectInitializer.Stop(isStoppingService);
                    _log.Info("AutoConnectTask un-initialized successfully.");
                }
                else
                {
                    _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}", dataStoreManager.InitSuccessful, isConfigMgrInitalized);
                    _log.Info("Warning : AutoConnectTask NOT un-initialized because Datastore/Config Manager is not fully initialized.");
                }
            }
            catch (Exception ex)
            {
                // Walks the exception chain from the outermost exception inward and logs one error
                // line for each. For example, a wrapper exception with one inner exception
                // produces two error lines.
                for (Exception exLog = ex; exLog != null; exLog = exLog.InnerException)
                {
                    _log.Error("AutoConnectInitializer : Exception {0} {1}", exLog.Message, exLog.StackTrace);
                }
            }
        }

        public void DoReinitializeOnResume()
        {
            // Resume applies the same readiness gate as the first start.
            DoInitialise();
        }

        public void SystemInitializationComplete()
        {
            // This call is not gated on data store or config readiness, unlike Start and Stop.
            IAutoConnectInitializer autoConnectInitializer = AutoConnectTask.GetInitializer;
            autoConnectInitializer.SystemInitializationComplete();
        }
    }
}
