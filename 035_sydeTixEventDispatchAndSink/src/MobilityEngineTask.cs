/*
 * Runs a named worker thread that keeps processing its own synchronization context and calls
 * Continue on a timer. Start creates the thread, whose RunStart registers the task with the
 * manager, installs the context and runs Initialize, the loop and Terminate, then unregisters it.
 * Stop sets a flag the loop checks and joins the thread, and _stopEvent stops a Start from racing
 * an unfinished Stop. PostCallback and SendCallback marshal work onto the thread while it runs,
 * and otherwise fall back to the thread pool or the caller.
 */
using System;
using System.Threading;
using sydeTix.Logger;

namespace sydeTix.EventDispatchAndSink
{
    public abstract class MobilityEngineTask : IMobilityEngineTask, IDisposable
    {
        private const int ThreadStoppageWaitInterval = 5000; //Max amount of time to wait for a thread to join
        private const int MiniSleepInterval = 100;

        private static readonly AppLog _log = new AppLog("", true);

        public MobilityEngineTask(string taskName)
        {
            _taskName = taskName;
            Id = Guid.NewGuid();
            SleepInterval = 200; //Default of 200 msec
        }

        private readonly MobilityEngineSynchronizationContext _synchronizationContext =
            new MobilityEngineSynchronizationContext();

        /// <summary>
        /// Starts signalled so the first Start does not block, and Stop clears it until its join
        /// finishes.
        /// </summary>
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(true);

        /// <summary>
        /// Set once the worker has installed its context, which releases SyncStart.
        /// </summary>
        private readonly ManualResetEvent _syncStartEvent = new ManualResetEvent(false);

        private volatile bool _continueNow;
        private volatile bool _stopThread;
        private string _taskName;

        private DateTime _timeToRun;

        public Guid Id { get; set; }

        public Thread Thread { get; private set; }

        public virtual bool IsAlive
        {
            get { return Thread != null && Thread.IsAlive; }
        }

        protected int SleepInterval { get; set; }

        #region IMobilityEngineTask Members

        #region Control Methods

        public virtual void Dispose()
        {
            Stop();
            _stopEvent.Close();
            _syncStartEvent.Close();
            _synchronizationContext.Dispose();
        }

        public virtual void Start()
        {
            // Blocks while a Stop on another thread is still joining.
            _stopEvent.WaitOne();
            // If a stop was requested but the old thread is still winding down, waits without a
            // time limit for it to end before starting a new one.
            if (Thread != null && Thread.IsAlive && _stopThread && !ReferenceEquals(Thread.CurrentThread, Thread))
            {
                Thread.Join();
            }
            if (Thread == null || !Thread.IsAlive)
            {
                _syncStartEvent.Reset();
                Thread = ManagedThread.CreateThread(_taskName, RunStart);
                _stopThread = false;
                Thread.Start();
            }
        }

        public void SyncStart()
        {
            Start();
            // Waits up to 5 seconds and returns either way, so the thread may not be running yet.
            _syncStartEvent.WaitOne(ThreadStoppageWaitInterval);
        }

        public void ContinueNow()
        {
            _continueNow = true;
        }

        private void RunStart()
        {
            MobilityEngineTaskManager.Instance.Insert(this);
            try
            {
                // This is DateTime.MinValue, so the first loop pass calls Continue at once.
                _timeToRun = new DateTime();
                SynchronizationContext.SetSynchronizationContext(_synchronizationContext);
                _syncStartEvent.Set();
                Initialize();
                Run();
                Terminate();
            }
            finally
            {
                MobilityEngineTaskManager.Instance.Remove(this);
            }
        }

        public abstract void Initialize();

        private void Run()
        {
            while (!_stopThread)
            {
                _synchronizationContext.ProcessCallbacks();
                var now = DateTime.UtcNow;
                // With the default 200 ms and 100 ms naps, Continue runs about every 200 ms, and
                // ContinueNow forces a run on the next pass.
                if (_timeToRun <= now || _continueNow)
                {
                    _timeToRun = now.AddMilliseconds(SleepInterval);
                    Continue();
                    _continueNow = false;
                }
                Thread.Sleep(MiniSleepInterval);
            }
            // Gives callbacks queued before the stop flag was seen one more pass after the loop
            // ends.
            _synchronizationContext.ProcessCallbacks();
        }

        protected void UpdateSleepInterval(int newInterval)
        {
            SleepInterval = newInterval;
            _timeToRun = DateTime.UtcNow.AddMilliseconds(SleepInterval);
        }

        public virtual void Stop()
        {
            _stopEvent.Reset();
            _stopThread = true;
            // When called from the worker itself it cannot join, so it only sets the flag; from
            // any other thread it waits at most 5 seconds.
            if (Thread != null && Thread.IsAlive && !ReferenceEquals(Thread.CurrentThread, Thread))
            {
                Thread.Join(ThreadStoppageWaitInterval);
            }
            // Kept while the old thread is still alive, so a new Start waits for it to end.
            if (Thread != null && !Thread.IsAlive)
            {
                Thread = null;
            }
            _stopEvent.Set();
        }

        #endregion

        #region Methods overriden by Subclass

        public void PostCallback(SendOrPostCallback callback, object param = null)
        {
            if (Thread != null && Thread.IsAlive && !_stopThread)
            {
                _synchronizationContext.Post(callback, param);
                return;
            }
            // With no running loop, the callback runs asynchronously on a pool thread instead.
            ThreadPool.QueueUserWorkItem(callback.Invoke, param);
        }

        public void SendCallback(SendOrPostCallback callback, object param = null)
        {
            if (Thread != null && Thread.IsAlive && !_stopThread)
            {
                _synchronizationContext.Send(callback, param);
                return;
            }
            // With no running loop, the callback runs synchronously on the caller's thread.
            callback(param);
        }

        public virtual void Continue()
        {
        }

        public virtual void Terminate()
        {
        }

        #endregion

        #endregion
    }
}
