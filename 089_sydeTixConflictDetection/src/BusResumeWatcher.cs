/*
 * Detects a resume from sleep on a background thread started by the constructor. The thread times
 * each one-second sleep, and when a pass takes five seconds or more it logs the gap and calls
 * OnWakeup on the conflict triggers.
 */
using System;
using System.Threading;
using ConflictDetection;
using sydeTix.Logger;

namespace sydeTix.ConflictDetection
{
    public class BusResumeWatcher
    {
        readonly IAppLog _log;
        readonly IConflictTriggers _conflictTriggers;

        public BusResumeWatcher(IAppLog log, IConflictTriggers conflictTriggers)
        {
            _log = log;
            _conflictTriggers = conflictTriggers;
            var thread = ManagedThread.CreateThread("CD: ResumeWatcher", ResumeWatcher);
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.AboveNormal;
            thread.Start();
        }

        void ResumeWatcher()
        {
            while (true)
            {
                var beforeSleep = DateTime.UtcNow;
                Thread.Sleep(1000);
                // The gap is truncated to whole seconds, so a 4.9-second pass counts as 4 and does
                // not trigger, while 6.8 seconds counts as 6.
                var duration = (int)(DateTime.UtcNow - beforeSleep).TotalSeconds;
                if (duration >= 5)
                {
                    _log.Info("Resume is detected. SleepTime={0}sec", duration);
                    _conflictTriggers.OnWakeup();
                }
            }
        }
    }
}
