using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace sydeTix.Logger
{
    /// <summary>
    /// Named threads known to the log: their names show in log lines and in the threads
    /// watcher's reports, and an exception that ends one is logged before it goes on.
    /// </summary>
    public static class ManagedThread
    {
        private static readonly AppLog _log = new AppLog("`ManagedThread: ");
        private static readonly ConcurrentDictionary<int, string> _threads = new ConcurrentDictionary<int, string>();

        public static Thread CreateThread(string name, ThreadStart start)
        {
            if (start == null)
            {
                throw new ArgumentNullException("start");
            }
            return new Thread(() => Run(name, () => start())) { Name = name };
        }

        public static Thread CreateThread(string name, ParameterizedThreadStart start)
        {
            if (start == null)
            {
                throw new ArgumentNullException("start");
            }
            return new Thread(parameter => Run(name, () => start(parameter))) { Name = name };
        }

        /// <summary>
        /// Makes a thread not created here (e.g. the main thread) known under name.
        /// </summary>
        public static void RegisterCurrentThread(string name)
        {
            var thread = Thread.CurrentThread;
            if (thread.Name == null)
            {
                thread.Name = name;
            }
            _threads[thread.ManagedThreadId] = name;
        }

        internal static IEnumerable<string> GetThreadNames()
        {
            return _threads.Values.OrderBy(n => n).ToArray();
        }

        private static void Run(string name, Action body)
        {
            int id = Thread.CurrentThread.ManagedThreadId;
            _threads[id] = name;
            try
            {
                body();
            }
            catch (ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _log.Error("Thread '{0}' ended by an exception: {1}", name, ex);
                throw;
            }
            finally
            {
                string removed;
                _threads.TryRemove(id, out removed);
            }
        }
    }

    /// <summary>
    /// A named timer that raises Tick on a pool thread every Interval (once when AutoReset is
    /// false; a zero Interval ticks once at once, and setting a new Interval then goes on with
    /// it); an exception from a handler is logged and does not stop the timer.
    /// </summary>
    public sealed class ManagedTimer : IDisposable
    {
        private static readonly AppLog _log = new AppLog("`ManagedTimer: ");

        private readonly object _sync = new object();
        private readonly Timer _timer;
        private TimeSpan _interval;
        private bool _enabled;
        private bool _disposed;

        public string Name { get; private set; }

        public bool AutoReset { get; set; }

        public event EventHandler Tick;

        public ManagedTimer(string name, TimeSpan interval, EventHandler handler)
        {
            Name = name;
            _interval = interval;
            AutoReset = true;
            if (handler != null)
            {
                Tick += handler;
            }
            _timer = new Timer(OnTimer, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// Changing it on a running timer starts the count again.
        /// </summary>
        public TimeSpan Interval
        {
            get { return _interval; }
            set
            {
                lock (_sync)
                {
                    _interval = value;
                    if (_enabled)
                    {
                        Arm();
                    }
                }
            }
        }

        public bool IsEnabled
        {
            get { return _enabled; }
            set
            {
                lock (_sync)
                {
                    if (_disposed)
                    {
                        return;
                    }
                    _enabled = value;
                    if (value)
                    {
                        Arm();
                    }
                    else
                    {
                        _timer.Change(Timeout.Infinite, Timeout.Infinite);
                    }
                }
            }
        }

        public void Start()
        {
            IsEnabled = true;
        }

        public void Stop()
        {
            IsEnabled = false;
        }

        public void Restart()
        {
            lock (_sync)
            {
                Stop();
                Start();
            }
        }

        private void Arm()
        {
            long period = AutoReset && _interval > TimeSpan.Zero ? (long)_interval.TotalMilliseconds : Timeout.Infinite;
            _timer.Change((long)_interval.TotalMilliseconds, period);
        }

        private void OnTimer(object state)
        {
            lock (_sync)
            {
                if (!_enabled)
                {
                    return;
                }
                if (!AutoReset)
                {
                    _enabled = false;
                }
            }
            try
            {
                var tick = Tick;
                if (tick != null)
                {
                    tick(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                _log.Error("Timer '{0}': {1}", Name, ex);
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                _disposed = true;
                _enabled = false;
                _timer.Dispose();
            }
        }
    }
}
