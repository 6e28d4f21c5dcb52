/*
 * Starts the WCF host manager on a background thread at startup and closes it at teardown, using
 * one ServiceManager created in the constructor for the object's lifetime.
 */
using System;
using System.Threading;
using sydeTix.Logger;

namespace sydeTix.MobilityServiceBootstrap
{
    /// <summary>
    /// This class takes care of WCF host initialization.
    /// </summary>
    public class WCFServiceHandler : IMobilityServiceInitializer
    {
        private readonly IWcfHostMgr _wcfHostMgr;
        private readonly IAppLog _log;
        public WCFServiceHandler(IAppLog log)
        {
            _log = log;
            _wcfHostMgr = new ServiceManager();
        }

        #region IMobilityServiceInitializer Members

        public void DoInitialise()
        {
            // Start happens off the calling thread, so the sequence moves on before the hosts are
            // open; timing from the thread is logged with index 1.
            Thread thr = ManagedThread.CreateThread("WCFHostMgrThread", InitializeWCFHostMgr);
            thr.Start();
        }

        private void InitializeWCFHostMgr()
        {
            _log.Info("Initializing WCFHostMgr ...");
            DateTime start = DateTime.UtcNow;
            _wcfHostMgr.Start();

            double t = (DateTime.UtcNow-start).TotalSeconds;
            InitializationReporting.LogInitializationEntry(1, "Initialization", "WCFServiceHandler", t);

            _log.Info("WCFHostMgr initialized successfully.");
        }

        public void DoUnInitialise(bool isStoppingService)
        {
            // Close runs on the same instance for both stop and sleep, and the resume hook does
            // not start it again.
            _wcfHostMgr.Close();    
        }

        public void SystemInitializationComplete()
        {
        }

        public void DoReinitializeOnResume()
        {
        }

        #endregion
    }
}
