/*
 * Starts the media manager on its own named background thread once the data store and
 * configuration manager are both ready, so the startup sequence does not wait for it. The thread
 * times the real initialization and reports it with log index 1, apart from the sequential step
 * timing. Teardown and the post-startup hook call the media manager directly with no readiness
 * check. Resume reinitializes it synchronously behind the same readiness check.
 */
using System;
using sydeTix.MobilityServiceMediaManager;
using sydeTix.Logger;
using sydeTix.DataStoreHelpers;
using sydeTix.ConfigMgr;

namespace sydeTix.MobilityServiceBootstrap
{
    /// <summary>
    /// This class takes care of initializing the MobilityServiceMediaManager related stuff.
    /// </summary>
    public class MSMediaManagerInitializer : IMobilityServiceInitializer
    {
        private readonly IAppLog _log;
        public MSMediaManagerInitializer(IAppLog log)
        {
            _log = log;
        }

        #region IMobilityServiceInitializer Members

        public void DoInitialise()
        {
            try
            {
                var dsManager = new DataStoreManager();
                var isInitialize = ConfigManager.ConfigManagerInstance.IsInitialized;
                if (dsManager.InitSuccessful && isInitialize)
                {
                    // DoInitialise returns once the thread is started, so the step time recorded
                    // by the caller covers only the check and thread start, not Initialize itself.
                    var thr = ManagedThread.CreateThread("MSMediaManagerThread", InitializeMSMediaManager);
                    thr.Start();
                }
                else
                {
                    _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}",
                        dsManager.InitSuccessful, isInitialize);
                    _log.Info("Warning : MobilityServiceMediaManager NOT initialized because Datastore/Config Manager is not fully initialized.");
                }
            }
            catch (Exception ex)
            {
                // Only exceptions thrown on this thread, such as while creating or starting the
                // thread, reach this handler; a failure inside InitializeMSMediaManager happens on
                // the other thread.
                for (var e = ex; null != e; e = e.InnerException)
                {
                    _log.Error("ResourceManager : Exception {0} {1}", e.Message, e.StackTrace);
                }
            }
        }

        /// <summary>
        /// Runs on the background thread; the elapsed seconds measured around Initialize are logged
        /// under index 1 to tell them apart from sequential steps.
        /// </summary>
        private void InitializeMSMediaManager()
        {
            _log.Info("Initializing MobilityServiceMediaManager ...");
            var start = DateTime.UtcNow;
            MSMediaManager.GetInstance.Initialize();

            var t = (DateTime.UtcNow - start).TotalSeconds;
            InitializationReporting.LogInitializationEntry(1, "Initialization", "MSMediaManagerInitializer", t);

            _log.Info("MobilityServiceMediaManager initialized successfully.");
        }

        public void DoUnInitialise(bool isStoppingService)
        {
            _log.Info("Un-initializing MobilityServiceMediaManagerr ...");
            // Called regardless of the readiness flags and without waiting for the startup thread,
            // so it may run while initialization is still in progress.
            MSMediaManager.GetInstance.UnInitialize(isStoppingService);
            _log.Info("MobilityServiceMediaManager un-initialized successfully.");
        }

        public void SystemInitializationComplete()
        {
            MSMediaManager.GetInstance.SystemInitializationComplete();
        }

        public void DoReinitializeOnResume()
        {
            _log.Info("Re-initializing MobilityServiceMediaManager ...");
            var dsManager = new DataStoreManager();
            var isInitialize = ConfigManager.ConfigManagerInstance.IsInitialized;

            if (dsManager.InitSuccessful && isInitialize)
            {
                // Here Initialize runs synchronously on the calling thread, so the resume sequence
                // waits for it.
                MSMediaManager.GetInstance.Initialize();
                _log.Info("MobilityServiceMediaManager re-initialized successfully.");
            }
            else
            {
                _log.Info("DataStoreManager Initialized : {0} ConfigManager Initialized : {1}",
                    dsManager.InitSuccessful, isInitialize);
                _log.Info("Warning : MobilityServiceMediaManager NOT re-initialized because Datastore/Config Manager is not fully initialized.");
            }
        }

        #endregion
    }
}
