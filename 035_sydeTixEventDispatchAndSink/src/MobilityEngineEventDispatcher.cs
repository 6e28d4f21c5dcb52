/*
 * Routes engine events from publishers to registered handlers through one process-wide instance,
 * and every public static method forwards to it. Each handler is stored as an EventRecord holding
 * the event type, a SynchronizationContext and a WeakDelegate. DispatchEvent finds each live
 * record whose type the event's runtime type is assignable to and posts the event to that record's
 * context. Periodic registrations live in a second list with their own ReaderWriterLockSlim. On
 * every Continue tick, dead records are first swept from both lists and then the periodic records
 * that are due are fired. Whenever the set of distinct registered event types changes,
 * EventTypesRegisteredChanged is raised with the new sorted list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Reflection;
using System.Linq;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;

namespace sydeTix.EventDispatchAndSink
{
    /// <summary>
    /// Dispatches registered events to all consumers
    /// </summary>
    public class MobilityEngineEventDispatcher : MobilityEngineTask
    {
        /// <summary>
        /// Milliseconds per tick, assigned to SleepInterval. The fireFirstTime arithmetic uses
        /// twice this value, 400 ms, as the delay before a periodic event first fires.
        /// </summary>
        const int TIMER_RESOLUTION = 200;
        #region Singleton
        /// <summary>
        /// Built during type initialization, so the first use of any static member constructs the
        /// dispatcher and starts its task.
        /// </summary>
        static readonly MobilityEngineEventDispatcher _instance = new MobilityEngineEventDispatcher();

        /// <summary>
        /// SleepInterval is assigned before Start, so the task is started with the tick length
        /// already set.
        /// </summary>
        protected MobilityEngineEventDispatcher() : base("MobilityEngineEventDispatcher")
        {
            SleepInterval = TIMER_RESOLUTION;
            Start();
        }

        public override void Initialize()
        {
        }

        /// <summary>
        /// Stopping also empties both registration lists (see Stop). The single instance itself
        /// remains and is not restarted here.
        /// </summary>
        public static void Uninitialize()
        {
            _instance.Stop();
        }
        #endregion Singleton
        /// <summary>
        /// A public event to inform about changes in the types of registered events
        /// </summary>
        public static event EventHandler<EventTypesRegisteredChangedArgs> EventTypesRegisteredChanged;

        #region RegisterEvent
        /// <summary>
        /// Registers ngcDelegate for ngcEventType and every type derived from it, with callbacks
        /// posted to context. RegisterEventPrivate turns a null context into a plain
        /// SynchronizationContext.
        /// </summary>
        public static void RegisterEvent(Type ngcEventType, SynchronizationContext context, Delegate ngcDelegate)
        {
            _instance.RegisterEventPrivate(ngcEventType, context, ngcDelegate);
        }

        /// <summary>
        /// This is new version that autumatically infers type of the event interface to register for
        /// from the delegate passed
        /// </summary>
        /// <param name="ngcDelegate">delegate with single parameter for the event, which should implement IMobilityEngineEvent</param>
        public static void RegisterEvent(Delegate ngcDelegate)
        {
            // The event type is taken from the handler's single parameter: a handler taking
            // SomeEvent registers for SomeEvent. RegisterEventPrivate still rejects a parameter
            // type that does not implement IMobilityEngineEvent.
            var parameters = ngcDelegate.Method.GetParameters();
            if (parameters.Length != 1)
                throw new ArgumentException("Wrong delegate parameter list: must be single parameter of type implementing IMobilityEngineEvent: " +
                    ngcDelegate.Target.GetType().Name + "." + ngcDelegate.Method.Name);

            // The caller's current SynchronizationContext is captured at this moment, so handlers
            // later run through the registering thread's context, or through a plain one when it
            // has none.
            _instance.RegisterEventPrivate(parameters[0].ParameterType, SynchronizationContext.Current, ngcDelegate);
        }

        public static void RegisterEvent(Type ngcEventType, Delegate ngcDelegate)
        {
            _instance.RegisterEventPrivate(ngcEventType, SynchronizationContext.Current, ngcDelegate);
        }
        #endregion
        #region DispatchEvent
        /// <summary>
        /// Broadcasts one event to every live record whose registered type is assignable from the
        /// event's runtime type.
        /// </summary>
        public static void DispatchEvent(IMobilityEngineEvent ngcEvent)
        {
            _instance.DispatchEventPrivate(ngcEvent);
        }

        /// <summary>
        /// Without a delegate, the periodic record is broadcast through DispatchEventPrivate on
        /// each period, so it reaches all matching handlers.
        /// </summary>
        public static void DispatchPeriodicEvent(IMobilityEngineEvent ngcEvent, long periodMilliseconds, bool fireFirstTime)
        {
            _instance.DispatchPeriodicEventPrivate(ngcEvent, periodMilliseconds, fireFirstTime, null, null);
        }

        /// <summary>
        /// Registers event to be dispatched to a given delegate periodically
        /// </summary>
        /// <param name="ngcEvent">Original event instance from whith the event kind is taken</param>
        /// <param name="ngcDelegate">Delegate for the callback</param>
        /// <param name="periodMilliseconds">Period for the event to be fired</param>
        /// <param name="fireFirstTime">whether the event must be fired immediately (true), or after the elapse of the first periodMilliseconds (false)</param>
        public static void DispatchPeriodicEvent(IMobilityEngineEvent ngcEvent, long periodMilliseconds, bool fireFirstTime, Delegate ngcDelegate)
        {
            // Delivers only to ngcDelegate, through the caller's current context, rather than
            // broadcasting.
            _instance.DispatchPeriodicEventPrivate(ngcEvent, periodMilliseconds, fireFirstTime, SynchronizationContext.Current, ngcDelegate);
        }

        public static void DispatchPeriodicEvent(IMobilityEngineEvent ngcEvent, long periodMilliseconds, bool fireFirstTime, SynchronizationContext context, Delegate ngcDelegate)
        {
            _instance.DispatchPeriodicEventPrivate(ngcEvent, periodMilliseconds, fireFirstTime, context, ngcDelegate);
        }
        #endregion DispatchEvent
        #region RemovePeriodic
        /// <summary>
        /// Removes every periodic record holding this exact event instance, compared by reference,
        /// whether it is targeted or broadcast.
        /// </summary>
        public static void RemovePeriodicEvent(IMobilityEngineEvent ngcEvent)
        {
            _instance.RemovePeriodicEventPrivate(ngcEvent);
        }

        /// <summary>
        /// Also drops periodic records whose delegate is no longer alive. Records created without a
        /// delegate are left in place.
        /// </summary>
        public static void RemovePeriodicEvent(Delegate ngcDelegate)
        {
            _instance.RemovePeriodicEventPrivate(ngcDelegate);
        }

        public static void RemovePeriodicEvent(Type eventType, Delegate ngcDelegate)
        {
            _instance.RemovePeriodicEventPrivate(eventType, ngcDelegate);
        }
        #endregion RemovePeriodic
        #region Unregister
        public static void UnregisterEvent(Delegate ngcDelegate)
        {
            _instance.UnregisterEventPrivate(ngcDelegate);
        }

        public static void UnregisterEvent(Type eventType, Delegate ngcDelegate)
        {
            _instance.UnregisterEventPrivate(eventType, ngcDelegate);
        }
        #endregion
        #region Relections
        /// <summary>
        /// Returns a read-only view of the sorted, distinct event types currently registered.
        /// </summary>
        public static IList<Type> GetEventTypesRegistered()
        {
            return _instance.GetEventTypesRegisteredPrivate();
        }
        #endregion
        #region Continue
        /// <summary>
        /// The sweeps each take a write lock and release it before ProcessPeriodicEventsPrivate
        /// takes the periodic read lock, so dispatch never runs while a sweep holds a lock. A
        /// failure in a sweep is swallowed, so periodic dispatch still happens.
        /// </summary>
        public override void Continue()
        {
            // remove periodic events pointing to dead targets: since there is no more reference to the target,
            // it must be dead any way
            try
            {
                _periodicEventRegistrationLock.EnterWriteLock();
                _periodicEventRegistration.RemoveAll(o => o.WeakDelegate != null && !o.WeakDelegate.IsAlive);

            }
            catch { }
            finally
            {
                _periodicEventRegistrationLock.ExitWriteLock();
            }

            // remove events pointing to dead targets
            try
            {
                _eventRegistrationLock.EnterWriteLock();
                // Periodic records created without a delegate hold no WeakDelegate and are kept by
                // the sweep above. The null check here only guards against a record with no
                // WeakDelegate at all.
                int count = _eventRegistration.RemoveAll(o => o.WeakDelegate != null && !o.WeakDelegate.IsAlive);
                // The type list is recomputed only when a sweep removed something. This way
                // EventTypesRegisteredChanged fires when the last handler of a type has died.
                if (count > 0)
                    UpdateEventTypesRegistered();
            }
            catch { }
            finally
            {
                _eventRegistrationLock.ExitWriteLock();
            }

            // dispatch periodic events
            ProcessPeriodicEventsPrivate();
        }

        /// <summary>
        /// A record is due once LastDispatched plus its interval has been reached. Example: with an
        /// interval of 1000 ms and LastDispatched at t=0, a tick at t=1150 fires it and sets
        /// LastDispatched to 1150, so the next firing waits until t=2150; lateness of a tick is
        /// carried forward, not caught up.
        /// </summary>
        private void ProcessPeriodicEventsPrivate()
        {
            try
            {
                _periodicEventRegistrationLock.EnterReadLock();
                if (_periodicEventRegistration.Count > 0)
                {
                    var utcNow = DateTime.UtcNow;
                    foreach (var record in _periodicEventRegistration)
                    {
                        var nextTime = record.LastDispatched.AddMilliseconds(record.IntervalMilliseconds);
                        if (nextTime <= utcNow)
                        {
                            // A targeted record goes straight to its one delegate through its
                            // context. A record without a delegate is broadcast like an ordinary
                            // DispatchEvent.
                            if (record.WeakDelegate != null)
                                DispatchEventToTargetPrivate(record, record.NgcEvent);
                            else
                                DispatchEventPrivate(record.NgcEvent);
                            // Every record fired in this pass gets the same utcNow, taken before
                            // the loop.
                            record.LastDispatched = utcNow;
                        }
                    }
                }
            }
            finally
            {
                _periodicEventRegistrationLock.ExitReadLock();
            }
        }

        #endregion Continue
        #region Stop
        /// <summary>
        /// After the base task stops, both lists are emptied. The type list is then recomputed as
        /// empty, so listeners receive EventTypesRegisteredChanged with no types if any were
        /// registered.
        /// </summary>
        public override void Stop()
        {
            base.Stop();
            try
            {
                _periodicEventRegistrationLock.EnterWriteLock();
                _periodicEventRegistration.Clear();
            }
            finally
            {
                _periodicEventRegistrationLock.ExitWriteLock();
            }
            try
            {
                _eventRegistrationLock.EnterWriteLock();
                _eventRegistration.Clear();
                UpdateEventTypesRegistered();
            }
            finally
            {
                _eventRegistrationLock.ExitWriteLock();
            }
        }
        #endregion
        #region Implementation

        /// <summary>
        /// One subscription: the event type it accepts, the context its callbacks are posted to,
        /// and the handler. Equals has two roles: compared with an event, it answers whether this
        /// record should receive that event; compared with another record, it detects a duplicate
        /// registration.
        /// </summary>
        class EventRecord
        {
            public Type NgcEventType;
            public SynchronizationContext SynchContext;
            public WeakDelegate WeakDelegate;

            /// <summary>
            /// Since event are being located by linear scaning of _eventRegistration, it's important that
            /// comparison be fast and in the order of ease: type comparison first, target object comparison second
            /// </summary>
            public override bool Equals(object anEvent)
            {
                // Matching is by assignability. A record registered for a base class or interface
                // receives every derived event, and one registered for IMobilityEngineEvent itself
                // receives all events.
                if (anEvent is IMobilityEngineEvent)
                    return NgcEventType.IsAssignableFrom(anEvent.GetType());
                // Two records are duplicates when their type and delegate are equal and their
                // contexts also match. If the record passed in has a context of exactly the base
                // SynchronizationContext type, contexts are not compared at all; otherwise both
                // must hold the same context instance.
                if (anEvent is EventRecord)
                    return (NgcEventType == (anEvent as EventRecord).NgcEventType) &&
                        object.Equals(WeakDelegate, (anEvent as EventRecord).WeakDelegate) &&
                        (((anEvent as EventRecord).SynchContext != null && (anEvent as EventRecord).SynchContext.GetType() == typeof(SynchronizationContext)) || SynchContext == (anEvent as EventRecord).SynchContext);
                return base.Equals(anEvent);
            }

            public override int GetHashCode()
            {
                return NgcEventType.GetHashCode() << 8 + WeakDelegate.GetHashCode();
            }
        }

        /// <summary>
        /// Adds the event instance to send, the interval and the time of the last firing.
        /// LastDispatched defaults to the creation time, so a new record first fires one interval
        /// later unless fireFirstTime moves it back.
        /// </summary>
        class PeriodicEventRecord : EventRecord
        {
            public IMobilityEngineEvent NgcEvent;
            public DateTime LastDispatched = DateTime.UtcNow;
            public long IntervalMilliseconds;

            public override bool Equals(object anEvent)
            {
                // Besides the base rules, both records must carry the same event instance by
                // reference. So one event object cannot be scheduled twice for the same delegate,
                // while a second instance of the same event type can.
                return (anEvent as PeriodicEventRecord != null && base.Equals(anEvent) && (anEvent as PeriodicEventRecord).NgcEvent == NgcEvent);
            }
            public override int GetHashCode()
            {
                return base.GetHashCode() << 8 + NgcEvent.GetHashCode();
            }
        }

        /// <summary>
        /// Each list is guarded by its own lock below. Every read or change of _eventRegistration
        /// and of _eventTypesRegistered happens under _eventRegistrationLock.
        /// </summary>
        readonly List<EventRecord> _eventRegistration = new List<EventRecord>();
        readonly List<PeriodicEventRecord> _periodicEventRegistration = new List<PeriodicEventRecord>();
        readonly ReaderWriterLockSlim _eventRegistrationLock = new ReaderWriterLockSlim();
        readonly ReaderWriterLockSlim _periodicEventRegistrationLock = new ReaderWriterLockSlim();
        readonly IAppLog _log = new sydeTix.Logger.AppLog("`=>: ", false);

        void RegisterEventPrivate(Type ngcEventType, SynchronizationContext context, Delegate ngcDelegate)
        {
            // Validation runs before any lock is taken. The type must implement
            // IMobilityEngineEvent, the delegate must take exactly one parameter, and that
            // parameter must accept the event type, so the handler can be called with any event of
            // this type or a type derived from it.
            if (!typeof(IMobilityEngineEvent).IsAssignableFrom(ngcEventType))
                throw new ArgumentException("Event " + ngcEventType.Name + " must implement IMobilityEngineEvent interface");

            var parameters = ngcDelegate.Method.GetParameters();
            if (parameters.Length != 1)
                throw new ArgumentException("Wrong delegate parameter list: must be single parameter of type implementing IMobilityEngineEvent: " +
                    ngcDelegate.Target.GetType().Name + "." + ngcDelegate.Method.Name);

            // make sure event type is castable to the delegate parameter type
            if (!(parameters[0].ParameterType.IsAssignableFrom(ngcEventType)))
                throw new ArgumentException("Cannot use delegate with parameter of type " + parameters[0].ParameterType.Name +
                    " to register for the event of type " + ngcEventType.Name);

            // Duplicate detection relies on WeakDelegate equality to recognise the same handler
            // when it is registered again.
            var eventRecord = new EventRecord {NgcEventType = ngcEventType, SynchContext = context ?? new SynchronizationContext(), WeakDelegate = new WeakDelegate(ngcDelegate)};
            try
            {
                _eventRegistrationLock.EnterWriteLock();
                // A duplicate registration is ignored, and UpdateEventTypesRegistered runs only
                // when a record was actually added.
                if (!_eventRegistration.Contains(eventRecord))
                {
                    _eventRegistration.Add(eventRecord);
                    UpdateEventTypesRegistered();
                }
            }
            finally
            {
                _eventRegistrationLock.ExitWriteLock();
            }

        }

        /// <summary>
        /// No IMobilityEngineEvent check is needed here, because the event instance already has
        /// that type. Delegate validation applies only when a target delegate is given.
        /// </summary>
        void DispatchPeriodicEventPrivate(IMobilityEngineEvent ngcEvent, long periodMilliseconds, bool fireFirstTime, SynchronizationContext context, Delegate ngcDelegate) 
        {
            if (ngcDelegate != null)
            {
                var parameters = ngcDelegate.Method.GetParameters();
                if (parameters.Length != 1)
                    throw new ArgumentException("Wrong delegate parameter list: must be single parameter of type implementing IMobilityEngineEvent: " +
                        ngcDelegate.Target.GetType().Name + "." + ngcDelegate.Method.Name);

                // make sure event type is castable to the delegate parameter type
                if (!(parameters[0].ParameterType.IsAssignableFrom(ngcEvent.GetType())))
                    throw new ArgumentException("Cannot use delegate with parameter of type " + parameters[0].ParameterType.Name +
                        " to register for the event of type " + ngcEvent.GetType().Name);
            }

            var eventRecord = new PeriodicEventRecord();
            // The record's type is the instance's runtime type, not a declared base type.
            eventRecord.NgcEventType = ngcEvent.GetType();
            eventRecord.NgcEvent = ngcEvent;
            // For the targeted overloads a null context is replaced by a plain
            // SynchronizationContext, so the handler runs on a thread-pool thread.
            eventRecord.SynchContext = context ?? new SynchronizationContext();
            eventRecord.WeakDelegate = ngcDelegate != null ? new WeakDelegate(ngcDelegate) : null;
            eventRecord.IntervalMilliseconds = periodMilliseconds;
            // Backdating LastDispatched by period minus 2 * SleepInterval makes the first firing
            // due 400 ms after registration, whatever the period. With a period of 5000,
            // LastDispatched becomes now minus 4600 ms, so the next time is now plus 400 ms.
            if (fireFirstTime)
                eventRecord.LastDispatched = eventRecord.LastDispatched.AddMilliseconds(-1 * (periodMilliseconds - 2 * SleepInterval));

            try
            {
                _periodicEventRegistrationLock.EnterWriteLock();
                // Contains uses PeriodicEventRecord.Equals, so adding the same event instance
                // again for the same delegate keeps the first record and its original interval.
                if (!_periodicEventRegistration.Contains(eventRecord))
                    _periodicEventRegistration.Add(eventRecord);
            }
            finally
            {
                _periodicEventRegistrationLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Packs the event and the WeakDelegate into the callback state and hands it to the
        /// record's context with Post rather than Send. The dispatching thread therefore does not
        /// wait for the handler to finish.
        /// </summary>
        void DispatchEventToTargetPrivate(EventRecord record, IMobilityEngineEvent ngcEvent)
        {
            if (record.WeakDelegate != null)
            {
                object[] cb = {ngcEvent, record.WeakDelegate};
                var callback = new SendOrPostCallback((o) => 
                {
                    var arr = o as object[];
                    var del = arr[1] as WeakDelegate;
                    // Liveness is checked again when the callback runs, because the record was
                    // only checked when it was posted.
                    if (del != null && del.IsAlive)
                        del.DynamicInvoke(new object[] { (arr[0] as IMobilityEngineEvent) });
                });
                record.SynchContext.Post(callback, cb);
            }
        }
        
        /// <summary>
        /// Logs the event unless it is excluded, then schedules the matching against all
        /// registrations as a single callback.
        /// </summary>
        void DispatchEventPrivate(IMobilityEngineEvent ngcEvent)
        {
            // Logging
            string ev = ngcEvent.Name;
            string evfullName = ngcEvent.GetType().FullName;
            bool doLogging = true;
            bool doVerbose = false;
            // Events are excluded first by their Name and then by the runtime type's full name.
            // Matching is on strings, so renaming or moving one of these types brings it back into
            // the log.
            switch (ev)
            {
                case "StatisticsChanged":
                    doLogging = false;
                    break;
            }
            if (doLogging)
            switch (evfullName)
            {

                case "sydeTix.EngineDefinitions.AdapterNetworkStatisticsArg":
                case "sydeTix.EngineDefinitions.ConnectivityEventArg":
                case "sydeTix.EngineDefinitions.ConnectionQualityEventArg":
                case "sydeTix.MobilityService.Events.Engine_StateEvent":
                case "sydeTix.NetworkConnectionsProfiler.ConnectionQualityEvent":
                case "sydeTix.NetworkConnectionsProfiler.ConnQualityTestResult":
                case "sydeTix.NetworkConnectionsProfiler.TestConnectionQualityEvent":
                case "sydeTix.RasAdapter._DSLAdapterScanRequestEvent":
                case "sydeTix.RasAdapter._DSLAdapterScanCompletedEvent":
                case "sydeTix.DSL.Events.DSLNetworkDiscoveryEvent":
                case "sydeTix.DSL.Events.DSLNetworksAvailableEvent":
                case "sydeTix.Ethernet._EnetAdapterScanRequestEvent":
                case "sydeTix.Ethernet._EnetAdapterScanCompletedEvent":
                case "sydeTix.MobilityService.Events.WiFiNetworksEvent":
                case "sydeTix.GenericMediaHandler.MediaHandlerNetworksAvailableEvent":
                case "sydeTix.MobilityServiceMediaManager.MSMediaHandlerNetworksAvailableEvent":
                case "sydeTix.MobilityService.Events.NetworkRemovedEvent":
                case "sydeTix.MobilityService.Events.ConnectionStateRequestEvent":
                case "sydeTix.MobilityService.Events.NetworksAvailableEvent":
                case "sydeTix.MobilityService.Events.TransformedNetworksEvent":
                case "sydeTix.MobilityService.Events.NetworksReadyEvent":
                case "sydeTix.MobilityService.Events.MBNetworksEvent":
                case "sydeTix.MB._MBAdapterScanCompletedEvent":
                case "sydeTix.WiFi.Events.WiFiNetworkDiscoveryEvent":
                case "sydeTix.MobilityService.Events.DSLNetworksEvent":
                case "sydeTix.WiFi._WifiAdapterScanRequestEvent":
                case "sydeTix.WiFi._WifiAdapterScanCompletedEvent":
                case "sydeTix.MobilityService.Events.EthernetNetworksEvent":
                case "sydeTix.Ethernet.Events.EthernetNetworksAvailableEvent":
                case "sydeTix.Ethernet.Events.EthernetNetworkDiscoveryEvent":
                case "sydeTix.WiFi.Events.WifiNetworksAvailableEvent":
                case "sydeTix.MB.Events.MBNetworksAvailableEvent":
                case "sydeTix.EngineDefinitions.UsageMeterEventArg":
                case "sydeTix.ClientDefinitions.CAdapterNetworkStatisticsEventArg":
                case "sydeTix.ClientDefinitions.CConnectivityEventArg":
                case "sydeTix.ClientDefinitions.CConnectionQualityEventArg":
                case "sydeTix.ClientDefinitions.CScannedNetworkArg":
                case "sydeTix.ClientDefinitions.CUsageMeterEventArg":
                    doLogging = false;
                    break;
            }
            if (doLogging)
            switch (evfullName)
            {

                case "sydeTix.MobilityService.Events.ConnectionStateRequestEvent":
                case "sydeTix.MobilityService.Events.NetworkRemovedEvent":
                case "sydeTix.GenericMediaHandler.MediaHandlerNetworksAvailableEvent":
                case "sydeTix.MobilityServiceMediaManager.MSMediaHandlerNetworksAvailableEvent":
                case "sydeTix.WiFi._WifiAdapterScanRequestEvent":
                case "sydeTix.Ethernet._EnetAdapterScanCompletedEvent":
                case "sydeTix.Ethernet._EnetAdapterScanRequestEvent":
                case "sydeTix.Ethernet.Events.EthernetNetworkDiscoveryEvent":
                case "sydeTix.Ethernet.Events.EthernetNetworksAvailableEvent":
                case "sydeTix.RasAdapter._DSLAdapterScanCompletedEvent":
                case "sydeTix.RasAdapter._DSLAdapterScanRequestEvent":
                case "sydeTix.DSL.Events.DSLNetworksAvailableEvent":
                case "sydeTix.DSL.Events.DSLNetworkDiscoveryEvent":
                    doVerbose = true;
                    break;
            }
            if (doLogging)
            {
                string msg = string.Format("DispatchEvent: {0}", ngcEvent.ShortCaption);
                if (doVerbose)
                    _log.VerboseStackIx(2, msg);
                else
                    _log.InfoStackIx(2, msg);
            }
            // Callback
            var callback = new SendOrPostCallback((o) => 
            {
                // The read lock is held for the whole scan, so registrations and unregistrations
                // wait until every matching record has been posted. The handlers themselves are
                // only posted here, not called.
                try
                {
                    _eventRegistrationLock.EnterReadLock();
                    foreach (var record in _eventRegistration)
                    {
                        // Dead records are skipped here and removed by the next Continue sweep or
                        // Unregister call.
                        if (record.WeakDelegate.IsAlive && record.Equals(ngcEvent))
                            DispatchEventToTargetPrivate(record, ngcEvent);
                    }
                }
                finally
                {
                    _eventRegistrationLock.ExitReadLock();
                }
            });
            // The state argument is unused because the lambda captures ngcEvent directly.
            PostCallback(callback, null);
        }

        void RemovePeriodicEventPrivate(IMobilityEngineEvent ngcEvent)
        {
            try
            {
                _periodicEventRegistrationLock.EnterWriteLock();

                _periodicEventRegistration.RemoveAll(o => o.NgcEvent == ngcEvent);
            }
            finally
            {
                _periodicEventRegistrationLock.ExitWriteLock();
            }
        }
        void RemovePeriodicEventPrivate(Delegate ngcDelegate)
        {
            try
            {
                _periodicEventRegistrationLock.EnterWriteLock();
                _periodicEventRegistration.RemoveAll(o => o.WeakDelegate != null && (!o.WeakDelegate.IsAlive || o.WeakDelegate.Equals(ngcDelegate)));
            }
            finally
            {
                _periodicEventRegistrationLock.ExitWriteLock();
            }
        }

        void RemovePeriodicEventPrivate(Type eventType, Delegate ngcDelegate)
        {
            try
            {
                _periodicEventRegistrationLock.EnterWriteLock();
                // Both the event type and the delegate must match. Dead records are dropped
                // whatever their type.
                _periodicEventRegistration.RemoveAll(o => o.WeakDelegate != null && (!o.WeakDelegate.IsAlive || (o.WeakDelegate.Equals(ngcDelegate) && o.NgcEventType == eventType)));
            }
            finally
            {
                _periodicEventRegistrationLock.ExitWriteLock();
            }
        }

        void UnregisterEventPrivate(Delegate ngcDelegate)
        {
            try
            {
                _eventRegistrationLock.EnterWriteLock();
                // Removes this delegate's registrations for all event types, plus any record whose
                // delegate is dead. The type list is refreshed only if something was removed.
                int count = _eventRegistration.RemoveAll(o => !o.WeakDelegate.IsAlive || o.WeakDelegate.Equals(ngcDelegate));
                if (count > 0)
                    UpdateEventTypesRegistered();
            }
            finally
            {
                _eventRegistrationLock.ExitWriteLock();
            }
        }

        void UnregisterEventPrivate(Type eventType, Delegate ngcDelegate)
        {
            try
            {
                _eventRegistrationLock.EnterWriteLock();
                // Removes only the registration for exactly this event type, not those for base or
                // derived types. Dead records of any type are removed as well.
                int count = _eventRegistration.RemoveAll(o => !o.WeakDelegate.IsAlive || (o.WeakDelegate.Equals(ngcDelegate) && o.NgcEventType == eventType));
                if (count > 0)
                    UpdateEventTypesRegistered();
            }
            finally
            {
                _eventRegistrationLock.ExitWriteLock();
            }
        }

        IList<Type> GetEventTypesRegisteredPrivate()
        {
            try
            {
                _eventRegistrationLock.EnterReadLock();
                // UpdateEventTypesRegistered replaces the array instead of changing it, so the
                // returned view keeps the list as it was at this call.
                return new System.Collections.ObjectModel.ReadOnlyCollection<Type>(_eventTypesRegistered);
            }
            finally
            {
                _eventRegistrationLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Holds the sorted, distinct event types currently registered. It starts empty, so the
        /// first registration always differs from it and raises the change event.
        /// </summary>
        Type[] _eventTypesRegistered = new Type[]{};
        /// <summary>
        /// Callers hold the _eventRegistrationLock write lock. Example: registering a second
        /// handler for a type already listed yields an equal array, so no event is raised; removing
        /// the last handler of a type shrinks the array and raises one. EventTypesRegisteredChanged
        /// handlers run while that write lock is still held, and they receive null as the sender.
        /// </summary>
        void UpdateEventTypesRegistered()
        {
            var newTypes = _eventRegistration.Select(o => o.NgcEventType).Distinct().OrderBy(o => o.FullName).ToArray();
            if (!_eventTypesRegistered.SequenceEqual(newTypes))
            {
                _eventTypesRegistered = newTypes;
                var handler = EventTypesRegisteredChanged;
                if (handler != null)
                    handler(null, new EventTypesRegisteredChangedArgs {EventTypesRegistered = new System.Collections.ObjectModel.ReadOnlyCollection<Type>(newTypes)});
            }

        }

        #endregion
    }
}
