/*
 * Keeps this process subscribed to an out-of-process event service and routes the events it pushes
 * back into the local dispatcher. A single instance, built by the static constructor, owns an
 * EventServiceFactory and a background keep-alive thread. That thread wakes every two seconds or
 * when _signal is set, resends the current event-type list with this process id, then runs the
 * registered keep-alive callbacks. A failure resets the proxy so the next pass reconnects; Start
 * launches the thread and Dispose stops it and unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.ClientDefinitions;
using sydeTix.Logger;
using System.Threading;
using System.Diagnostics;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.EventSDK
{
    public class EventManager : IMobilityEventServiceCallback, IDisposable
    {
        private static readonly int _currentProcessId;
        public static EventManager Instance { get; private set; }

        private readonly IAppLog _log = new AppLog();
        private readonly List<WeakDelegate> _keepAliveList = new List<WeakDelegate>();

        private Thread _keepAliveThread;
        /// <summary>
        /// Starts signalled, so the loop's first wait returns at once; Set wakes the loop before
        /// the two seconds are up.
        /// </summary>
        private AutoResetEvent _signal = new AutoResetEvent(true);
        private EventServiceFactory _eventProxy;
        /// <summary>
        /// Semicolon-separated names of the event types registered with the dispatcher; empty until
        /// the first change notification.
        /// </summary>
        private string _eventTypesRegistered = string.Empty;

        static EventManager()
        {
            using (var p = Process.GetCurrentProcess())
            {
                _currentProcessId = p.Id;
            }
            Instance = new EventManager();
        }

        private EventManager()
        {
            _eventProxy = new EventServiceFactory(this);
            MobilityEngineEventDispatcher.EventTypesRegisteredChanged += MobilityEngineEventDispatcher_EventTypesRegisteredChanged;
        }

        [DebuggerNonUserCode]
        private void Continue()
        {
            var myThread = Thread.CurrentThread;
            while (true)
            {
                _signal.WaitOne(2000);
                // Dispose clears _keepAliveThread and Start may install another thread, so a loop
                // that no longer matches the field exits.
                if (myThread != _keepAliveThread)
                    break;
                var proxy = _eventProxy;
                if (proxy == null)
                    continue;
                try
                {
                    // Called on the proxy directly, not through the factory's wrapper, so any
                    // failure lands in the catch below.
                    proxy.ServiceProxy.SubscribeSpecificEvents(_currentProcessId, _eventTypesRegistered);

                    lock (_keepAliveList)
                    {
                        // Entries that report not alive are dropped, then the rest are invoked
                        // with no arguments and their results ignored.
                        _keepAliveList.RemoveAll(o => !o.IsAlive);
                        _keepAliveList.ForEach(o => o.DynamicInvoke(null));
                    }
                }
                catch
                {
                    // Drops the proxy; on the next pass ServiceProxy builds a new one.
                    proxy.ResetProxy();
                }
            }
        }

        public void Start()
        {
            // Dispose closes the handle, so a Start after Dispose needs a new event.
            if (_signal.SafeWaitHandle.IsClosed)
                _signal = new AutoResetEvent(true);

            if (_eventProxy == null)
            {
                // Installs the factory only if none exists, so racing Start calls keep one.
                Interlocked.CompareExchange(ref _eventProxy, new EventServiceFactory(this), null);
            }

            if (_keepAliveThread == null)
            {
                Thread newKeepAliveThread;
                // Each racing caller creates a thread, but only the one whose CompareExchange saw
                // null starts it; the others are left unstarted.
                var oldKeepAliveThread = Interlocked.CompareExchange(ref _keepAliveThread, newKeepAliveThread = ManagedThread.CreateThread("Keep Alive Timer", Continue), null);
                if (oldKeepAliveThread == null)
                {
                    _log.Info("Starting Keep Alive Timer");
                    newKeepAliveThread.IsBackground = true;
                    newKeepAliveThread.SetApartmentState(ApartmentState.MTA);
                    newKeepAliveThread.Start();
                    _signal.Set();
                }
            }
        }

        public void OnEvent(int processId, CBaseEventArgs eventParam)
        {
            // Events addressed to another process id are logged and not dispatched.
            if (_currentProcessId == processId)
            {
                MobilityEngineEventDispatcher.DispatchEvent(eventParam);
                _log.Verbose(eventParam.Name);
            }
            else
            {
                _log.Error("Received event {0}.{1} for the wrong process Id {2} (expected {3})",
                    eventParam.GetType().Namespace,
                    eventParam.GetType().Name,
                    processId, _currentProcessId);
            }
        }

        public void Dispose()
        {
            MobilityEngineEventDispatcher.EventTypesRegisteredChanged -=  MobilityEngineEventDispatcher_EventTypesRegisteredChanged;

            // Clearing the field makes the loop exit at its next check; Set wakes it so this
            // happens without the two-second wait, and Abort follows if it has not ended within
            // one second.
            var oldKeepAliveThread = Interlocked.Exchange(ref _keepAliveThread, null);
            if (oldKeepAliveThread != null)
            {
                _signal.Set();
                if (!oldKeepAliveThread.Join(TimeSpan.FromSeconds(1)))
                {
                    try { oldKeepAliveThread.Abort(); }
                    catch { }
                }
            }
            _signal.Close();

            var oldEventProxy = Interlocked.Exchange(ref _eventProxy, null);

            if (oldEventProxy != null)
            {
                try { oldEventProxy.Unsubscribe(); } 
                catch { }
            }
        }

        private void MobilityEngineEventDispatcher_EventTypesRegisteredChanged(object sender, EventTypesRegisteredChangedArgs e)
        {
            // Example: registered types named A and B give "A;B"; Set makes the loop push the new
            // list at once.
            _eventTypesRegistered = string.Join(";", e.EventTypesRegistered.Select(o => o.Name).ToArray());
            _signal.Set();
        }

        public static void Uninitialize()
        {
            Instance.Dispose();
            MobilityEngineEventDispatcher.Uninitialize();
        }

        /// <summary>
        /// Callbacks are held through WeakDelegate and run on the keep-alive thread after each
        /// subscription call that does not throw.
        /// </summary>
        public void RegisterKeepAlive(Func<bool> callback)
        {
            lock (_keepAliveList)
            {
                _keepAliveList.Add(new WeakDelegate(callback));
            }
        }

        /// <summary>
        /// Needs _eventProxy, which Dispose sets to null; yields 0 when the service call fails.
        /// </summary>
        public int GetRefreshMode() 
        {
            return _eventProxy.GetRefreshMode();
        }
    }
}
