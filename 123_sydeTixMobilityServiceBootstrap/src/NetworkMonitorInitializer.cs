/*
 * Starts and stops the network monitor task alongside service startup and shutdown, only when the
 * data store and configuration manager both report ready. Both startup and teardown catch every
 * exception, log each level of the inner-exception chain and return normally. A monitor failure
 * therefore never stops the surrounding sequence. Resume from sleep simply reruns the startup
 * path.
 */
using System;
using System.Threading;
using sydeTix.NetworkMonitor;
using sydeTix.Logger;
using sydeTix.DataStoreHelpers;
using sydeTix.ConfigMgr;

namespace sydeTix.MobilityServiceBootstrap
{
    public class NetworkMonitorInitializer : IMobilityServiceInitializer
    {
        private readonly IAppLog _log;
        public NetworkMonitorInitializer(IAppLog log)
        {
            _log = log;
        }

        #region IMobilityServiceInitializer Members

        public void DoInitialise()
        {
            _log.Info("Initializing Network Monitor ...");
            try
            {
                var dsManager = new DataStoreManager();
                var isInitialize = ConfigManager.ConfigManagerInstance.IsInitialized;

                if (dsManager.InitSuccessful && isInitialize)
                {
                    // On sleep teardown Stop runs, and on resume this same Start call runs again
                    // through DoReinitializeOnResume.
                    NetworkMonitorTask.Start();
                    _log.Info("Network Monitor initialized successfully.");
                }
                else
                {
                    _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}",
                        dsManager.InitSuccessful, isInitialize);
                    _log.Info("Warning : NetworkMonitor NOT initialized because Datastore/Config Manager is not fully initialized.");
                }
            }
            catch (Exception ex)
            {
                // Logs message and stack trace for the exception and then each inner exception
                // until InnerException is null; nothing is rethrown.
                for (var e = ex; null != e; e = e.InnerException)
                {
                    _log.Error("NetworkMonitorInitializer : Exception {0} {1}",
                        e.Message, e.StackTrace);
                }
            }
        }

        public void DoUnInitialise(bool isStoppingService)
        {
            _log.Info("Un-initializing Network Monitor ...");
            try
            {
                var dsManager = new DataStoreManager();
                var isInitialize = ConfigManager.ConfigManagerInstance.IsInitialized;

                if (dsManager.InitSuccessful && isInitialize)
                {
                    // Stop runs for both a service stop and sleep, since isStoppingService is not
                    // consulted.
                    NetworkMonitorTask.Stop();
                    _log.Info("Network Monitor un-initialized successfully.");
                }
                else
                {
                    _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}",
                        dsManager.InitSuccessful, isInitialize);
                    _log.Info("Warning : NetworkMonitor NOT un-initialized because Datastore/Config Manager is not fully initialized.");
                }
            }
            catch (Exception ex)
            {
                for (var e = ex; null != e; e = e.InnerException)
                {
                    _log.Error("NetworkMonitorUninitializer : Exception {0} {1}",
                        e.Message, e.StackTrace);
                }
            }
        }

        public void SystemInitializationComplete()
        {
        }

        public void DoReinitializeOnResume()
        {            
            _log.Info("In DoReinitializeOnResume: calling DoInitialise()");
            // Resume reuses startup in full, including the readiness check and the exception
            // logging.
            DoInitialise();
        }

        #endregion
    }
}
