/*
 * Starts and stops the singleton connections manager as a step of service startup and shutdown,
 * only when the data store and configuration manager both report ready. Startup wraps the start
 * call in fixed pauses and rethrows any failure. Teardown logs every exception in the chain and
 * swallows it. Resume from sleep reruns the full startup path, including both pauses, and the
 * post-startup hook forwards straight to the connections manager.
 */
using System;
using System.Threading;
using sydeTix.ConnectionsManager;
using sydeTix.Logger;
using sydeTix.DataStoreHelpers;
using sydeTix.ConfigMgr;

namespace sydeTix.MobilityServiceBootstrap
{
    public class ConnectionManagerInitializer : IMobilityServiceInitializer
    {
        private readonly IAppLog _log;
        public ConnectionManagerInitializer(IAppLog log)
        {
            _log = log;
        }

        #region IMobilityServiceInitializer Members

        public void DoInitialise()
        {
            _log.Info("Initializing ConnectionManager ...");
            var dsManager = new DataStoreManager();
            var isInitialize = ConfigManager.ConfigManagerInstance.IsInitialized;

            if (dsManager.InitSuccessful && isInitialize)
            {
                _log.Info("ConnectionManagerInitializer:  Start PreInitialization Delay");
                // Fixed pauses of 100 ms before and 200 ms after the start call add about 0.3
                // seconds to this step's measured time on every startup and resume.
                Thread.Sleep(100);
                _log.Info("ConnectionManagerInitializer: Finish PreInitialization Delay");

                try
                {
                    ConnectionsManager.ConnectionsManager.Instance.Start();
                }
                catch (Exception e)
                {
                    _log.Error("ConnectionManagerInitializer : Exception {0}", e.ToString());
                    // Rethrowing here means the post-start pause and success log are skipped and
                    // the exception leaves DoInitialise.
                    throw;
                }

                _log.Info("ConnectionManagerInitializer: Start PostInitialization Delay");
                Thread.Sleep(200);
                _log.Info("ConnectionManagerInitializer: Finish PostInitialization Delay");

                _log.Info("ConnectionManager initialized successfully.");
            }
            else
            {
                _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}",
                    dsManager.InitSuccessful, isInitialize);
                _log.Info("Warning : ConnectionManager NOT initialized because Datastore/Config Manager is not fully initialized.");
            }
        }

        public void DoUnInitialise(bool isStoppingService)
        {
            _log.Info("Un-initializing ConnectionManager ...");

            try
            {
                var dsManager = new DataStoreManager();
                var isInitialize = ConfigManager.ConfigManagerInstance.IsInitialized;
                if (dsManager.InitSuccessful && isInitialize)
                {
                    ConnectionsManager.ConnectionsManager.Instance.Uninitialize(isStoppingService);
                    _log.Info("ConnectionManager un-initialized successfully.");
                }
                else
                {
                    _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}",
                        dsManager.InitSuccessful, isInitialize);
                    _log.Info("Warning : ConnectionManager NOT un-initialized because Datastore/Config Manager is not fully initialized.");
                }
            }
            catch (Exception ex)
            {
                // Walks the exception and each inner exception in turn, logging message and stack
                // trace for every level, and then returns normally so the remaining teardown steps
                // still run.
                for (var e = ex; null != e; e = e.InnerException)
                {
                    _log.Error("ConnectionManagerInitializer : Exception {0} {1}",
                        e.Message, e.StackTrace);
                }
            }
        }

        public void SystemInitializationComplete()
        {
            // Not gated on the readiness flags, so it is called even when Start was skipped.
            ConnectionsManager.ConnectionsManager.Instance.SystemInitializationComplete();
        }

        public void DoReinitializeOnResume()
        {
            _log.Info("In DoReinitializeOnResume: calling DoInitialise()");
            // Resume repeats the whole startup path, readiness check and both pauses included,
            // calling Start again each time the machine wakes.
            DoInitialise();
        }

        #endregion
    }
}
