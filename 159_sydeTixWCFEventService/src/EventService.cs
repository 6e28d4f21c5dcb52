using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using sydeTix.ClientDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.galroLor;
using sydeTix.TranslationBase;
using sydeTix.Logger;

namespace sydeTix.WCFEventService {
    /// <summary>
    /// Base class for managing service subscribers/listeners.
    /// </summary>
    public abstract class SubscriptionConcierge<T, U>
        where T : class
        where U : class {

        /// <summary>
        /// The empty source name passed here is left as given; every generic closing of this class
        /// gets its own copy of these statics.
        /// </summary>
        private static readonly IAppLog _log = new AppLog("", true);
        /// <summary>
        /// Keyed by process id, so each process holds at most one entry; all reads and writes go
        /// through a lock on this dictionary.
        /// </summary>
        private static readonly Dictionary<int, SubscriberInfo<T, U>> _subscriberDictionary = new Dictionary<int, SubscriberInfo<T, U>>();

        internal static Dictionary<int, SubscriberInfo<T, U>> GetSubscriberList() {
            // Encapsulating subscribers this way prevents collection modified exception during each callback and guards against
            // multiple threads modifying the list while we're enumerating it.
            lock (_subscriberDictionary) {
                // A snapshot copy is returned so callbacks can enumerate while other threads
                // subscribe or remove entries.
                return new Dictionary<int, SubscriberInfo<T, U>>(_subscriberDictionary);
            }
        }

        /// <summary>
        /// Removing an id that is absent is a no-op, but the removal is still logged with the
        /// current count.
        /// </summary>
        internal static void RemoveFromSubscriberList(int processId, string reason, T subscriber = null) {
            lock (_subscriberDictionary) {
                // Given a subscriber, only that channel goes, not a newer one of the same process.
                SubscriberInfo<T, U> current;
                if (subscriber != null && _subscriberDictionary.TryGetValue(processId, out current) && current.Subscriber != subscriber)
                    return;
                _subscriberDictionary.Remove(processId);
                _log.Info(String.Format("{0} was removed. NumSubscribers={1}. Reason={2}", SubscriberCaption(processId), _subscriberDictionary.Count, reason));
            }
        }


        /// <summary>
        /// Registers a client (local Windows tray or a remote web server)
        ///  which implements IMobilityServiceEvent, to this service to be called back later, when there are events to notify.
        /// </summary>
        /// <param name="processId">Uniquely distinguishes subscribers from each other so that once a subscriber is recognized as stale,
        ///    we can find its previous footprints, and replace it and its subscriber metadata with the current one.</param>
        public void Subscribe(int processId) {
            // Plain subscribers carry null metadata, which the event filter treats as wanting
            // every event type.
            Subscribe(processId, default(U));
        }

        protected void Subscribe(int processId, U metadata) {
            lock (_subscriberDictionary) {
                // The callback channel is read inside the lock, so this must run on a WCF
                // operation thread where OperationContext.Current is set.
                var subscriber = OperationContext.Current.GetCallbackChannel<T>();
                SubscriberInfo<T, U> subscriberInfo;
                // A new process id adds an entry; a known id either replaces a stale channel or
                // only refreshes the metadata.
                if (!_subscriberDictionary.TryGetValue(processId, out subscriberInfo)) {
                    _subscriberDictionary.Add(processId, new SubscriberInfo<T, U> { Subscriber = subscriber, Metadata = metadata });
                    _log.Info(String.Format("{0} was added. NumSubscribers={1}", SubscriberCaption(processId), _subscriberDictionary.Count));
                } else {
                    // If the reference is different, then we assume the old subscriber has been closed and we need both processId
                    // and object reference to identify the subscriber!
                    if (subscriberInfo.Subscriber != subscriber) {

                        // The entry is replaced rather than mutated, so a snapshot already taken
                        // by a publisher keeps the old pair intact.
                        _subscriberDictionary[processId] = new SubscriberInfo<T, U> { Subscriber = subscriber, Metadata = metadata };

                        _log.Info(String.Format("{0} has replaced previous subscriber. NumSubscribers={1}", SubscriberCaption(processId), _subscriberDictionary.Count));
                        // Disposal failures are swallowed so a broken old channel cannot stop the
                        // new subscriber from registering.
                        try {
                            // Try to close the old one because it could be the main cause of either client tray or web controls not 
                            // being refreshed properly and being comfortably aware of subscription states.
                            var oldSubscriber = subscriberInfo.Subscriber as IDisposable;
                            if (oldSubscriber != null) {
                                oldSubscriber.Dispose();
                            }
                        } catch {            // in this case maybe MigrationProvisioningService.exe crashed and left a bad channel behind
                        }
                    } else  // refresh metadata
                        subscriberInfo.Metadata = metadata;
                }
            }
        }

        /// <summary>
        /// Remove a previously registered client (local Windows tray or a remote web server) from the subscribers list.
        /// </summary>
        /// <param name="processId"></param>
        public void Unsubscribe(int processId) {
            // The returned channel is not used; the call only requires a live operation context,
            // and removal goes by process id alone.
            OperationContext.Current.GetCallbackChannel<T>();
            RemoveFromSubscriberList(processId, "Normal Unsubscribe");
        }

        /// <summary>
        /// Builds a log caption; lookup failures, for example a process that has exited or a remote
        /// id, put the exception message in place of the module name.
        /// </summary>
        private static string SubscriberCaption(int processId) {
            var processName = "unknown";
            try {
                var proc = Process.GetProcessById(processId);
                var module = proc.MainModule;
                processName = module.ModuleName;
            } catch (Exception ex) {
                processName = ex.Message;
            }
            return String.Format(" **** `Subscriber ProcessId={0}({1}:{2})", processId, processName, typeof(T).Name);
        }

    }

    /// <summary>
    /// Since this event service is migrated from MigrationProvisioning service, we still want to make it a singleton instance.
    /// </summary>
    ///<remarks>
    /// This is the actual service that implements the signature in the exposed service contract, and 
    /// this service will access the Event Dispatch & Sink service for consistent formats of the signals being sent. 
    /// In addition, the source of signal for this service is slightly more complicated than the monitor service: we have
    ///    1. high level operational events (such as provisioning, order, credits, etc.) from the old migration service that is 
    ///         being avoided, 
    ///    2. low level OS events to be listened for and forwarded from MigrationWatchService, and 
    ///    3. other local network, wifi, cellular, GPS events to be detected and relayed by MigrationTrayUI.
    /// (2) and (3) will have to be routed back through this event service to be consistently dispatched or relayed further.
    /// <p>category=WCF</p>
    ///</remarks>
    [ServiceBehavior(
     Name = "MobilityEventService"                      // "... name of the service as it appears in any metadata, including WSDL documents"
    , Namespace = "http://sydeTix.WCFEventService"        // "... namespace is used for the entries when the service is described in metadata."  but not xsl from web.config
    , ConcurrencyMode = ConcurrencyMode.Multiple
    , InstanceContextMode = InstanceContextMode.Single  // this CLR service instance is also a singleton - only one per AppDomain.
    , UseSynchronizationContext = false
    )]
    public class EventService : SubscriptionConcierge<IMobilityServiceEvent, List<Type>>, IMobilityEventService, IEventConciergeService {
        /// <summary>
        /// This logger is separate from the base class logger and hides it within this class.
        /// </summary>
        private static readonly IAppLog _log = new AppLog("", true);
        static readonly MobilityEventDispatchService _dispatchService = new MobilityEventDispatchService();
        private static readonly Dictionary<string, Type> _clientEventTypes = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Temporary.  Later should go to connected services and consumers of event service.
        /// </summary>
        static EventService() {
            // Compile a set of event types from client side to be passed across the WCF channel to subscribers
            // *** IMPORTANT ***
            // Clients of event service will be interested only in CBaseEventArgs derived types!
            // Each child of CBaseEventArgs defines all acceptable types for serialization across WCF service boundary!
            foreach (KnownTypeAttribute attr in typeof(CBaseEventArgs).GetCustomAttributes(typeof(KnownTypeAttribute), false)) {
                var type = attr.Type;
                // Each known type is stored under both its short and full name, so subscribers may
                // use either, case-insensitively.
                _clientEventTypes[type.Name] = type;
                _clientEventTypes[type.FullName] = type;    // search will match by full type name as well
            }

            // Registering here ties event forwarding to the first use of this type; every
            // translated event then goes through OnEvent.
            EventTranslatorTask.Instance.RegisterListener(OnEvent);
        }

        /// <summary>
        /// Registers a client (local Windows tray or a remote web server) along with a list of event types it subscribes to.
        /// </summary>
        /// <param name="processId">Uniquely distinguishes subscribers from each other so that once a subscriber is recognized as stale,
        ///    we can find its previous footprints, and replace it and its subscriber metadata with the current one.</param>
        /// <param name="eventTypes">A semi-colon separated list of event types to subscribe to.  For event type to be supported, it has to be
        ///      registered as a known type to CBaseEventArgs.</param>
        public void SubscribeSpecificEvents(int processId, string eventTypes) {
            // Unknown names are dropped, so a list with no recognised names yields an empty
            // filter, which receives nothing.
            Subscribe(processId, Convert(eventTypes));
        }

        /// <summary>
        /// When subscriber and service channel is estabilished, just need to keep the connection alive.  All communication should be ONE WAY!
        /// </summary>
        /// <param name="processId"></param>
        /// <returns></returns>
        private static int _logCount = 0;
        public bool KeepAlive(int processId) {
            SubscriberInfo<IMobilityServiceEvent, List<Type>> subscriber;
            // KeepAlive re-subscribes with the existing metadata, so a reconnected channel
            // replaces the stale one without losing its filter; an unknown id becomes a subscriber
            // with no filter.
            Subscribe(processId, GetSubscriberList().TryGetValue(processId, out subscriber) ? subscriber.Metadata : null);

            // Logs the first call and then every 120th; the counter is not synchronised, so under
            // concurrent calls the spacing is approximate.
            if (_logCount++ % 120 == 0) _log.Info("Am I alive -> Event Channel");
            
            return true;
        }

        public int GetRefreshMode() {
            return SharedRegkeyHelper.GetRefreshMode();
        }

        #region Private Methods

        private static List<Type> Convert(string eventTypeNames) {
            var evTypes = new List<Type>();
            // Names are split on ';' without trimming, so " Foo" with a space does not match
            // "Foo"; empty segments never match.
            if (!string.IsNullOrEmpty(eventTypeNames)) foreach (var specificType in eventTypeNames.Split(';')) {
                    Type type;
                    if (_clientEventTypes.TryGetValue(specificType, out type)) {
                        evTypes.Add(type);
                    }
                }
            return evTypes;
        }

        /// <summary>
        /// Wraps delegate signature into a form digestible by the event translator/listener interface.
        /// </summary>
        /// <param name="args"></param>
        private static void OnEvent(AbstractTransactionEvent args) {
            // Skip a subscriber only when it has a filter list and the event is an instance of
            // none of its types; a null list receives everything.
            _dispatchService.OnEvent(args, (o) => o != null && !o.Any(t => t.IsInstanceOfType(args)));
        }
        #endregion

    }

}
