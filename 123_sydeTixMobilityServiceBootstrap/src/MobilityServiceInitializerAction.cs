/*
 * Runs a registered set of initializer steps as one sequence for service startup, teardown, resume
 * from sleep and the post-startup hook. Steps are stored by their short type name, so each class
 * can be registered once. Startup and resume walk them in dictionary order and teardown walks them
 * in reverse. Each step is timed and logged, a total is logged at the end, and the service
 * reporter's status is moved through UnInitialized, UnIntializing and Initialized around the work.
 */
using System;
using System.ServiceProcess;
using System.Collections.Generic;
using sydeTix.Logger;
using sydeTix.ConfigMgr;
using sydeTix.ServiceStatusReporter;
using sydeTix.Constants;

namespace sydeTix.MobilityServiceBootstrap
{
    public class MobilityServiceInitializerAction
    {
        private Dictionary<string, object> _actionList = new Dictionary<string,object>();

        public MobilityServiceInitializerAction()
        {
            
        }

        public void AddAction(IMobilityServiceInitializer action)
        {
            // With no ToString override the full type name is used, for example
            // sydeTix.MobilityServiceBootstrap.AccountsInitializer gives the key
            // AccountsInitializer; adding a second instance of the same class throws
            // ArgumentException from Dictionary.Add.
            string fullName = action.ToString();
            int i = fullName.LastIndexOf('.');
            string actionname = fullName.Substring(i + 1);
            _actionList.Add(actionname, action);
        }

        public void DoInitialise()
        {
            IAppLog _log = new AppLog(string.Empty, true);
            LogThreads(_log, "Initialization: Start");
            SetServiceStatus(EnumServiceStatus.UnInitialized);

            // Total sums only the time spent inside each step's DoInitialise, excluding work
            // handed to background threads. For example, steps taking 0.10, 0.35 and 0.02 seconds
            // log a total of 0.470 sec.
            double total = 0;

            foreach (string s in _actionList.Keys)
            {
                IMobilityServiceInitializer action = _actionList[s] as IMobilityServiceInitializer;

                DateTime start = DateTime.UtcNow;
                // An exception from a step leaves the remaining steps not run and the status stuck
                // at UnInitialized.
                action.DoInitialise();
                double t = (DateTime.UtcNow - start).TotalSeconds;
                InitializationReporting.LogInitializationEntry(0, "Initialization", action.ToString(), t);
                total += t;
            }

            InitializationReporting.LogInitializationEntry(0, "Initialization", "Total Time", total);

            LogThreads(_log, "Initialization: Finish");
            SetServiceStatus(EnumServiceStatus.Initialized);
        }

        /// <summary>
        /// Uninitialize Mobility service with parameterized logging.
        /// </summary>
        /// <param name="isStoppingService"></param>
        /// <param name="reason"></param>
        public void DoUnInitialise(bool isStoppingService, string reason)
        {
            IAppLog _log = new AppLog(string.Empty, true);
            double total = 0;
            string info = string.Format("Uninitialization<{0}>: Start  (isStoppingService={1})", reason, isStoppingService);
            LogThreads(_log, info);
            SetServiceStatus(EnumServiceStatus.UnIntializing);

            //reverse them
            List<IMobilityServiceInitializer> revList = new List<IMobilityServiceInitializer>();
            foreach (string s in _actionList.Keys)
            {
                IMobilityServiceInitializer action = _actionList[s] as IMobilityServiceInitializer;
                revList.Add(action);
            }

            for (int i = revList.Count - 1; i >= 0; i--)
            {
                IMobilityServiceInitializer action = revList[i];
                DateTime start = DateTime.UtcNow;
                // An exception from a step here stops the loop, so earlier-added steps are never
                // uninitialized and the status stays UnIntializing.
                action.DoUnInitialise(isStoppingService);
                double t = (DateTime.UtcNow - start).TotalSeconds;
                InitializationReporting.LogInitializationEntry(0, "Uninitialization", action.ToString(), t);
                total += t;
            }

            InitializationReporting.LogInitializationEntry(0, "Uninitialization", "Total Time", total);

            info = string.Format("Uninitialization<{0}>: Finish (isStoppingService={1})", reason, isStoppingService);
            LogThreads(_log, info);
            SetServiceStatus(EnumServiceStatus.UnInitialized);
        }


        /// <summary>
        /// Reinitializes Mobility service on resume-from-sleep/hibernate.
        /// </summary>
        public void DoReinitializeOnResume()
        {
            IAppLog _log = new AppLog(string.Empty, true);
            double total = 0;
            string info = string.Format("ReinitializationOnResume: Start");
            LogThreads(_log, info);

            foreach (string s in _actionList.Keys)
            {
                IMobilityServiceInitializer action = _actionList[s] as IMobilityServiceInitializer;
                DateTime start = DateTime.UtcNow;
                // An exception from any step here leaves later steps not run and the status not
                // set to Initialized.
                action.DoReinitializeOnResume();
                double t = (DateTime.UtcNow - start).TotalSeconds;
                InitializationReporting.LogInitializationEntry(0, "ReinitializationOnResume", action.ToString(), t);
                total += t;
            }

            InitializationReporting.LogInitializationEntry(0, "ReinitializationOnResume", "Total Time", total);

            info = string.Format("ReinitializationOnResume: Finish");
            LogThreads(_log, info);

            // After a teardown for sleep the status is UnInitialized, and it moves straight to
            // Initialized here; this method sets no intermediate status.
            SetServiceStatus(EnumServiceStatus.Initialized);
        }

        public void SystemInitializationComplete()
        {
            // No timing or status change here; each step's hook is called in dictionary order.
            foreach (string s in _actionList.Keys)
            {
                IMobilityServiceInitializer action = _actionList[s] as IMobilityServiceInitializer;
                action.SystemInitializationComplete();
            }
        }

        private void SetServiceStatus(EnumServiceStatus serviceStatus)
        {
            // A null reporter is skipped, so status updates are dropped rather than failing.
            ServiceReporter reporter = ServiceReporter.Instance;
            if (reporter != null)
                reporter.ServiceStatus = serviceStatus;
        }

        private void LogThreads(IAppLog log, string caption)
        {
            // Each call builds a new ThreadsLogger on the given log and prints the caption with
            // the same `O prefix used by the timing entries.
            ThreadsLogger tLog = new ThreadsLogger(log);
            tLog.Print("`O: " + caption);
        }
    }
}
