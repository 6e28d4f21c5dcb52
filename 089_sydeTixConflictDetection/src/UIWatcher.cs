/*
 * Polls every five seconds on a background thread for a process named iMobility and reports UI
 * launch or exit to the conflict triggers when its presence changes. After an initial five-second
 * delay, the first check always reports, even when the UI is absent, to set the baseline.
 */
using System.Diagnostics;
using System.Threading;
using ConflictDetection;
using sydeTix.Logger;

namespace sydeTix.ConflictDetection
{
    public class UIWatcher
    {
        private readonly IAppLog _log;
        private readonly IConflictTriggers _conflictTriggers;

        private bool _isUIRunning;
        private string UIProcessName = "iMobility";

        public UIWatcher(IAppLog log, IConflictTriggers conflictTriggers)
        {
            _log = log;
            _conflictTriggers = conflictTriggers;
            var thread = ManagedThread.CreateThread("CD-UIWatcher", WatcherProc);
            thread.IsBackground = true;
            thread.Start();
        }

        bool IsUIRunning()
        {
            var Procs = Process.GetProcessesByName(UIProcessName);
            // Any number of matching processes counts as running.
            return Procs.Length > 0;
        }

        void SetUIState(bool isUIRunning)
        {
            _log.Info("Set UI Running State to {0}", isUIRunning);
            if (isUIRunning)
            {
                _conflictTriggers.OnUILaunch();
            }
            else
            {
                _conflictTriggers.OnUIExit();
            }
            // Stored after the trigger call, so CheckUITransition fires again only when the state
            // differs from this value.
            _isUIRunning = isUIRunning;
        }

        void CheckUITransition()
        {
            var isUIRunning = IsUIRunning();
            if (isUIRunning != _isUIRunning)
            {
                SetUIState(isUIRunning);
            }
        }

        private void WatcherProc()
        {
            Thread.Sleep(5 * 1000);
            // Get initial state
            var isUIRunning = IsUIRunning();
            SetUIState(isUIRunning);
            while (true)
            {
                Thread.Sleep(5 * 1000);
                CheckUITransition();
            }
        }
    }
}
