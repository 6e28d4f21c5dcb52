using System;
using System.Diagnostics;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    public enum EnumProcessState
    {
        Unknown,
        Running,
        NotResponding,
        Exited
    }

    public class ProcessWatcherEventArgs : EventArgs
    {
        public ProcessWatcherEventArgs(EnumProcessState processState)
        {
            ProcessState = processState;
        }

        public EnumProcessState ProcessState { get; private set; }
    }

    public delegate void ProcessWatcherEventNotify(object sender, ProcessWatcherEventArgs args);

    /// <summary>
    /// Looks for one process, by name or by id, every frequency milliseconds once started, and
    /// raises ProcessWatcherEvent each time what it sees (Running or Exited) differs from
    /// ProcessState. Setting ProcessState to another value makes the next look report again.
    /// </summary>
    public class ProcessWatcher
    {
        private readonly IAppLog _log = new AppLog(String.Empty, true);
        private readonly string _processName;
        private readonly ManagedTimer _timer;
        private volatile bool _suspended = true;

        public event ProcessWatcherEventNotify ProcessWatcherEvent;

        public ProcessWatcher(string processName, int frequency)
            : this(frequency)
        {
            _processName = processName;
        }

        public ProcessWatcher(int processId, int frequency)
            : this(frequency)
        {
            ProcessID = processId;
        }

        private ProcessWatcher(int frequency)
        {
            ProcessState = EnumProcessState.Unknown;
            // One look at a time: the timer is armed again only after the handlers return.
            _timer = new ManagedTimer("ProcessWatcher", TimeSpan.FromMilliseconds(frequency), OnTimer) { AutoReset = false };
        }

        /// <summary>
        /// The watched process's id; the last one seen running when watching by name.
        /// </summary>
        public int ProcessID { get; private set; }

        public EnumProcessState ProcessState { get; set; }

        public void Start()
        {
            _suspended = false;
            _timer.Start();
        }

        public void Suspend()
        {
            _suspended = true;
            _timer.Stop();
        }

        private void OnTimer(object sender, EventArgs e)
        {
            try
            {
                var state = IsProcessRunning() ? EnumProcessState.Running : EnumProcessState.Exited;
                if (state != ProcessState)
                {
                    ProcessState = state;
                    var handler = ProcessWatcherEvent;
                    if (handler != null)
                    {
                        handler(this, new ProcessWatcherEventArgs(state));
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            finally
            {
                if (!_suspended)
                {
                    _timer.Start();
                }
            }
        }

        private bool IsProcessRunning()
        {
            if (_processName != null)
            {
                var processes = Process.GetProcessesByName(_processName);
                try
                {
                    if (processes.Length == 0)
                    {
                        return false;
                    }
                    ProcessID = processes[0].Id;
                    return true;
                }
                finally
                {
                    foreach (var process in processes)
                    {
                        process.Dispose();
                    }
                }
            }
            try
            {
                using (var process = Process.GetProcessById(ProcessID))
                {
                    return !process.HasExited;
                }
            }
            catch (ArgumentException)
            {
                // No process has that id (any more).
                return false;
            }
        }
    }
}
