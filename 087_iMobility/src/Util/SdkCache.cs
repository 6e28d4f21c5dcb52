using System;
using System.Diagnostics;
using sydeTix.DeviceSDK;

namespace iMobility.Util
{
    /// <summary>
    /// Singleton class to instantiate and cache SDK interface instances
    /// </summary>
    /// <remarks>
    /// The singleton pattern ensures that only one instance of each SDK library is loaded.
    /// Doubling-up the SDK libraries serves no purpose as App only ever wants to deal accurately with a single device,
    /// and we already have a problem with the proxy services conflicting.
    /// 
    /// This class also provides event subscriber methods to allow App to subscribe to unmanaged/imported SDK events
    /// without the need for those subscriptions to be disposed/unsubscribed manually.
    /// </remarks>
    internal static class SdkCache
    {
        /// <summary>
        /// One manager of each kind is created when the class is first touched and kept for the
        /// life of the process; the public properties hand these out unless the simulator is
        /// running.
        /// </summary>
        private static readonly IDeviceManager _deviceMgr = new DeviceManager();
        private static readonly ISIMManager _simMgr = new SIMManager();
        private static readonly ISMSManager _smsMgr = new SMSManager();
        private static readonly IMobileDataManager _mobileDataMgr = new MobileDataManager();

        /// <summary>
        /// Device API interface
        /// </summary>
        public static IDeviceManager Device { get { return (IDeviceManager)_simulator ?? _deviceMgr; } }

        /// <summary>
        /// SIM Card API interface
        /// </summary>
        public static ISIMManager SIM { get { return (ISIMManager)_simulator ?? _simMgr; } }

        /// <summary>
        /// SMS API interface
        /// </summary>
        public static ISMSManager SMS { get { return (ISMSManager)_simulator ?? _smsMgr; } }

        /// <summary>
        /// Mobile data module API interface
        /// </summary>
        public static IMobileDataManager MobileData { get { return (IMobileDataManager)_simulator ?? _mobileDataMgr; } }

        /// <summary>
        /// Reference-counts local handlers for one SDK event so that the SDK holds at most one
        /// callback (OnEvent) per event, subscribed while any local handler exists and unsubscribed
        /// when the last one goes.
        /// </summary>
        private class SubscriptionInfo<T> : ISubscriptionInfo
        {
            /// <summary>
            /// Both callbacks receive OnEvent, never a caller's handler, so the SDK always sees the
            /// same delegate and the unsubscribe call can match the earlier subscribe.
            /// </summary>
            private readonly Action<Action<T>> _subscribeCallback;
            private readonly Action<Action<T>> _unsubscribeCallback;

            /// <summary>
            /// Multicast delegate of local handlers; null means no local subscriber remains.
            /// </summary>
            private Action<T> _handler;
            /// <summary>
            /// Tracks whether OnEvent is currently registered with the SDK, so subscribe and
            /// unsubscribe callbacks always alternate.
            /// </summary>
            private bool _isSubscribed;

            public SubscriptionInfo(Action<Action<T>> subscribeCallback, Action<Action<T>> unsubscribeCallback)
            {
                _subscribeCallback = subscribeCallback;
                _unsubscribeCallback = unsubscribeCallback;
            }

            public event Action<T> Handler
            {
                add { _handler += value; }
                remove { _handler -= value; }
            }

            /// <summary>
            /// Adding the same handler twice adds it twice to the delegate, and it must then be
            /// removed twice before the SDK subscription is dropped.
            /// </summary>
            public void Subscribe(Action<T> handler)
            {
                Handler += handler;

                UpdateSubscription();
            }

            public void Unsubscribe(Action<T> handler)
            {
                Handler -= handler;

                UpdateSubscription();
            }

            /// <summary>
            /// Drops the SDK registration but keeps the local handlers, so a later
            /// UpdateSubscription can register again against whichever manager is current.
            /// </summary>
            public void UnsubscribeAll()
            {
                UpdateSubscription(false);
            }

            public void UpdateSubscription()
            {
                UpdateSubscription(_handler != null);
            }

            /// <summary>
            /// The flag is set after the callback returns; if the callback throws, the state stays
            /// unchanged and the next update retries.
            /// </summary>
            private void UpdateSubscription(bool shouldSubscribe)
            {
                if (shouldSubscribe != _isSubscribed)
                {
                    (shouldSubscribe ? _subscribeCallback : _unsubscribeCallback).Invoke(OnEvent);

                    _isSubscribed = shouldSubscribe;
                }
            }

            /// <summary>
            /// Reads the field on each event, so handlers added or removed after subscribing are
            /// honoured without re-registering with the SDK.
            /// </summary>
            private void OnEvent(T arg)
            {
                if (_handler != null)
                {
                    _handler(arg);
                }
            }
        }

        private interface ISubscriptionInfo
        {
            void UnsubscribeAll();
            void UpdateSubscription();
        }

        /// <summary>
        /// Subscribes are posted asynchronously to the device dispatcher, while unsubscribes run on
        /// the calling thread; a subscribe queued just before an unsubscribe may therefore still
        /// arrive after it.
        /// </summary>
        private static readonly SubscriptionInfo<sydeTix.ClientDefinitions.CDeviceEventArg> _deviceHandler = new SubscriptionInfo<sydeTix.ClientDefinitions.CDeviceEventArg>(
                o => App.DeviceDispatcher.BeginInvoke(new Action(() => Device.SubscribeDeviceUpdates(o))),
                o => Device.UnsubscribeDeviceUpdates(o)
            );

        private static readonly SubscriptionInfo<sydeTix.ClientDefinitions.CNetworkStatisticsEventArg> _networkStatsHandler = new SubscriptionInfo<sydeTix.ClientDefinitions.CNetworkStatisticsEventArg>(
                o => App.DeviceDispatcher.BeginInvoke(new Action(() => Device.SubscribeNetworkStatisticsUpdates(o))),
                o => Device.UnsubscribeNetworkStatisticsUpdates(o)
            );

        /// <summary>
        /// SIM, SMS and mobile-data subscriptions go through the mobile-broadband dispatcher
        /// instead of the device dispatcher.
        /// </summary>
        private static readonly SubscriptionInfo<sydeTix.ClientDefinitions.CSIMEventArg> _simHandler = new SubscriptionInfo<sydeTix.ClientDefinitions.CSIMEventArg>(
                o => App.MbDispatcher.BeginInvoke(new Action(() => SIM.SubscribeSIMStateUpdates(o))),
                o => SIM.UnsubscribeSIMStateUpdates(o)
            );

        private static readonly SubscriptionInfo<sydeTix.ClientDefinitions.CSMSEventArg> _smsHandler = new SubscriptionInfo<sydeTix.ClientDefinitions.CSMSEventArg>(
                o => App.MbDispatcher.BeginInvoke(new Action(() => SMS.SubscribeSMSNotifications(o))),
                o => SMS.UnsubscribeSMSNotifications(o)
            );

        private static readonly SubscriptionInfo<sydeTix.ClientDefinitions.CMBRadioEventArg> _radioHandler = new SubscriptionInfo<sydeTix.ClientDefinitions.CMBRadioEventArg>(
                o => App.MbDispatcher.BeginInvoke(new Action(() => MobileData.SubscribeRadioStatusUpdates(o))),
                o => MobileData.UnsubscribeRadioStatusUpdates(o)
            );

        private static readonly SubscriptionInfo<sydeTix.ClientDefinitions.CMBSSCallbackEventArg> _mbssHandler = new SubscriptionInfo<sydeTix.ClientDefinitions.CMBSSCallbackEventArg>(
                o => App.MbDispatcher.BeginInvoke(new Action(() => MobileData.SubscribeToMBSSCallbackUpdates(o))),
                o => MobileData.UnsubscribeToMBSSCallbackUpdates(o)
            );

        private static readonly SubscriptionInfo<sydeTix.ClientDefinitions.CMBSSProfileCallBackArg> _mbssProfileHandler = new SubscriptionInfo<sydeTix.ClientDefinitions.CMBSSProfileCallBackArg>(
                o => App.MbDispatcher.BeginInvoke(new Action(() => MobileData.SubscribeToMBSSProfileCallbackUpdates(o))),
                o => MobileData.UnsubscribeToMBSSProfileCallbackUpdates(o)
            );

        /// <summary>
        /// Every handler must be listed here so that switching to or from the simulator moves its
        /// SDK registration along.
        /// </summary>
        private static readonly ISubscriptionInfo[] _allHandlers =
            new ISubscriptionInfo[] {
                    _deviceHandler, _networkStatsHandler, _simHandler, _smsHandler, _radioHandler, _mbssHandler, _mbssProfileHandler,
                };

        /// <summary>
        /// Subscribe to device events
        /// </summary>
        public static void SubscribeDeviceUpdates(Action<sydeTix.ClientDefinitions.CDeviceEventArg> handler) { _deviceHandler.Subscribe(handler); }

        /// <summary>
        /// Unsubscribe from device events
        /// </summary>
        public static void UnsubscribeDeviceUpdates(Action<sydeTix.ClientDefinitions.CDeviceEventArg> handler) { _deviceHandler.Unsubscribe(handler); }

        /// <summary>
        /// Subscribe to network statistics updates
        /// </summary>
        public static void SubscribeNetworkStatisticsUpdates(Action<sydeTix.ClientDefinitions.CNetworkStatisticsEventArg> handler) { _networkStatsHandler.Subscribe(handler); }

        /// <summary>
        /// Unsubscribe from network statistics updates
        /// </summary>
        public static void UnsubscribeNetworkStatisticsUpdates(Action<sydeTix.ClientDefinitions.CNetworkStatisticsEventArg> handler) { _networkStatsHandler.Unsubscribe(handler); }

        /// <summary>
        /// Subscribe to SIM state events
        /// </summary>
        public static void SubscribeSIMStateUpdates(Action<sydeTix.ClientDefinitions.CSIMEventArg> handler) { _simHandler.Subscribe(handler); }

        /// <summary>
        /// Unsubscribe from SIM state events
        /// </summary>
        public static void UnsubscribeSIMStateUpdates(Action<sydeTix.ClientDefinitions.CSIMEventArg> handler) { _simHandler.Unsubscribe(handler); }

        /// <summary>
        /// Subscribe to SMS notification events
        /// </summary>
        public static void SubscribeSMSNotifications(Action<sydeTix.ClientDefinitions.CSMSEventArg> handler) { _smsHandler.Subscribe(handler); }

        /// <summary>
        /// Unsubscribe from SMS notification events
        /// </summary>
        public static void UnsubscribeSMSNotifications(Action<sydeTix.ClientDefinitions.CSMSEventArg> handler) { _smsHandler.Unsubscribe(handler); }

        /// <summary>
        /// Subscribe to radio status events
        /// </summary>
        public static void SubscribeRadioStatusUpdates(Action<sydeTix.ClientDefinitions.CMBRadioEventArg> handler) { _radioHandler.Subscribe(handler); }

        /// <summary>
        /// Unsubscribe from radio status events
        /// </summary>
        public static void UnsubscribeRadioStatusUpdates(Action<sydeTix.ClientDefinitions.CMBRadioEventArg> handler) { _radioHandler.Unsubscribe(handler); }

        /// <summary>
        /// Subscribe to Mobile Broadband Call State callback events
        /// </summary>
        public static void SubscribeToMBSSCallbackUpdates(Action<sydeTix.ClientDefinitions.CMBSSCallbackEventArg> handler) { _mbssHandler.Subscribe(handler); }

        /// <summary>
        /// Unsubscribe from Mobile Broadband Call State callback events
        /// </summary>
        public static void UnsubscribeToMBSSCallbackUpdates(Action<sydeTix.ClientDefinitions.CMBSSCallbackEventArg> handler) { _mbssHandler.Unsubscribe(handler); }

        /// <summary>
        /// Subscribe to Mobile Broadband Profile Call State callback events
        /// </summary>
        public static void SubscribeToMBSSProfileCallbackUpdates(Action<sydeTix.ClientDefinitions.CMBSSProfileCallBackArg> handler) { _mbssProfileHandler.Subscribe(handler); }

        /// <summary>
        /// Unsubscribe from Mobile Broadband Profile Call State callback events
        /// </summary>
        public static void UnsubscribeToMBSSProfileCallbackUpdates(Action<sydeTix.ClientDefinitions.CMBSSProfileCallBackArg> handler) { _mbssProfileHandler.Unsubscribe(handler); }

        /// <summary>
        /// When set, every manager property returns this object instead of the real SDK managers.
        /// </summary>
        private static MBSimulator _simulator;

        /// <summary>
        /// The Conditional attribute drops calls to this method from builds without DEBUG defined.
        /// </summary>
        [Conditional("DEBUG")]
        public static void StartSimulator()
        {
            // Must be called on the UI thread, because the simulator is a window that is shown
            // here.
            App.UiDispatcher.VerifyAccess();

            if (_simulator == null)
            {
                // Unregister from the real managers before the properties switch to the simulator;
                // otherwise the unsubscribe would be sent to the simulator and the real
                // registration would remain.
                foreach (var subInfo_ in _allHandlers)
                {
                    subInfo_.UnsubscribeAll();
                }

                _simulator = new MBSimulator();

                // On close, the same three steps run in reverse: unregister from the simulator,
                // clear it, then re-register with the real managers.
                _simulator.Closed += (sender, e) => App.DeviceDispatcher.BeginInvoke(new Action(() =>
                {
                    foreach (var subInfo_ in _allHandlers)
                    {
                        subInfo_.UnsubscribeAll();
                    }

                    _simulator = null;

                    foreach (var subInfo_ in _allHandlers)
                    {
                        subInfo_.UpdateSubscription();
                    }
                }));

                _simulator.Show();

                // Re-registers only the events that still have local handlers, now against the
                // simulator.
                foreach (var subInfo_ in _allHandlers)
                {
                    subInfo_.UpdateSubscription();
                }
            }
        }
    }
}
