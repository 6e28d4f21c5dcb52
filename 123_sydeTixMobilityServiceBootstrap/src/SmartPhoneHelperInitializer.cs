/*
 * Initializes the smartphone helper singleton on a named background thread so startup does not
 * wait for it, and uninitializes it directly at teardown. There is no readiness check here and
 * nothing to do on resume.
 */
using System;
using sydeTix.Logger;
using sydeTix.ConfigMgr;
using sydeTix.SmartPhoneAgent;

namespace sydeTix.MobilityServiceBootstrap
{
    public class SmartPhoneHelperInitializer : IMobilityServiceInitializer
    {
        private readonly IAppLog _log;

        public SmartPhoneHelperInitializer(IAppLog log)
        {
            _log = log;
        }

        #region IMobilityServiceInitializer Members

        public void DoInitialise()
        {
            // The caller's step timing covers only thread creation; the real duration is logged
            // from the thread with index 1.
            var thr = ManagedThread.CreateThread("SmartPhoneHelperThread", InitializeSmartPhoneHlper);
            thr.Start();
        }

        private void InitializeSmartPhoneHlper()
        {
            _log.Info("Initializing SmartPhoneHelper ...");
            var start = DateTime.UtcNow;

            SmartPhoneHelper.SmartPhoneHelperInstance.Initialize();
                    
            var t = (DateTime.UtcNow - start).TotalSeconds;
            InitializationReporting.LogInitializationEntry(1, "Initialization", "SmartPhoneHelperInitializer", t);

            _log.Info("SmartPhoneHelper initialized successfully");
        }

        public void DoUnInitialise(bool isStoppingService)
        {
            _log.Info("Un-initializing SQMDataCollector ...");
            // Runs the same way for stop and sleep, and does not wait for the startup thread to
            // finish.
            SmartPhoneHelper.SmartPhoneHelperInstance.UnInitialize();
            _log.Info("SQMDataCollector un-initialized successfully");
        }

        public void SystemInitializationComplete()
        {
        }

        /// <summary>
        /// Takes care of any re-initialization when service is resumed from sleep.
        /// </summary>
        public void DoReinitializeOnResume()
        {
        }

        #endregion
    }
}
