namespace sydeTix.AdapterCommon
{
    using System.Net;
    using sydeTix.BasicStructs;
    using sydeTix.Constants;
    using sydeTix.EngineDefinitions;

    /// <summary>
    /// The contract every connection adapter (WiFi, Ethernet, mobile broadband, DSL) offers to the
    /// media handlers and the engine.
    /// </summary>
    public interface IGenericAdapter
    {
        GenericDeviceInfo DeviceInfo { get; }

        EnumErrorCode Attach();

        EnumErrorCode Detach();

        EnumAdapterLinkState LinkState { get; }

        string NetworkName { get; }

        void Notify(DeviceEventArg notify);
    }

    /// <summary>
    /// Base of the adapters. An adapter wraps one physical device; the media handler's adapter
    /// manager creates it for an enumerated device, attaches it and keeps it in its
    /// <see cref="AdapterCollection"/>. IsPreferred marks the one adapter of its media the engine
    /// works with.
    /// </summary>
    public abstract class GenericAdapter : IGenericAdapter
    {
        protected GenericAdapter(GenericDeviceInfo deviceInfo)
        {
            DeviceInfo = deviceInfo;
        }

        /// Physical device this adapter works on
        public GenericDeviceInfo DeviceInfo { get; private set; }

        /// Set by the device selector on the one adapter of its media that is in use
        public bool IsPreferred { get; set; }

        /// Whether policy allows the adapter to be used
        public bool IsSupported { get; set; }

        /// Hooks the adapter to the system notifications of its device and starts it.
        public abstract EnumErrorCode Attach();

        /// Unhooks the adapter from its device.
        public abstract EnumErrorCode Detach();

        public abstract bool StopScanning();

        public abstract EnumAdapterLinkState LinkState { get; }

        /// Name of the network the adapter is linked to, empty when it is not linked.
        public abstract string NetworkName { get; }

        public abstract bool GetCurrentIPAddress(ref IPAddress address);

        /// Device change notification for this adapter's device
        public abstract void Notify(DeviceEventArg notify);

        public abstract IAdapterStatistics GetStatistics();

        /// <summary>
        /// State of the adapter's state machine. Adapters without one report the state their link
        /// state stands for.
        /// </summary>
        public virtual AdapterState CurrentState
        {
            get
            {
                switch (LinkState)
                {
                    case EnumAdapterLinkState.LinkingUp:
                        return AdapterState.LinkConnecting;
                    case EnumAdapterLinkState.LinkUp:
                        return AdapterState.LinkConnected;
                    case EnumAdapterLinkState.LinkingDown:
                        return AdapterState.LinkDisconnecting;
                    case EnumAdapterLinkState.LinkDown:
                        return AdapterState.LinkDisconnected;
                    default:
                        return AdapterState.Idle;
                }
            }
        }

        public override string ToString()
        {
            return DeviceInfo == null ? base.ToString() : string.Format("{0} ({1})", DeviceInfo.FriendlyName, DeviceInfo.Id);
        }
    }

    /// <summary>
    /// States of the adapter state machines. The first is the state a machine starts in and the
    /// last the final one (see <see cref="sydeTix.StateMachine.FiniteStateMachine"/>).
    /// </summary>
    public enum AdapterState
    {
        Initialized,
        Idle,
        Scanning,
        ScanOnHold,
        LinkSensed,
        LinkConnecting,
        AcquiringIP,
        LinkLocal,
        LinkConnected,
        AdhocNetworkFormed,
        LinkDisconnecting,
        LinkDisconnected,
        NotFound,
        Shutdown
    }

    /// <summary>
    /// Device and link changes reported for an adapter's device.
    /// </summary>
    public enum EnumDeviceEvent
    {
        NoopEvent,
        DeviceArrived,
        DeviceRemoved,
        DeviceStateChanged,
        DeviceDisabled,
        EnumDeviceUpdated,
        LinkConnected,
        LinkDisconnected
    }

    /// Receives the link changes of the adapters of a media handler
    public delegate void LinkChangeNotificationDelegate(DeviceEventArg notify);

    /// Receives the radio (on/off) changes of an adapter
    public delegate void RadioChangeDelegate(DeviceEventArg notify);

    /// An adapter that reports its radio switching on and off
    public interface IDetectRadioChange
    {
        void RegisterRadioChangeNotification(RadioChangeDelegate radioChangeEvent);
    }

    /// An adapter whose radio can be switched
    public interface IRadioControl
    {
        bool SetRadioState(EnumRadioState newState);

        bool GetRadioState(ref EnumRadioState currentState);
    }

    /// An adapter that scans for networks and keeps the list it found
    public interface IScan
    {
        EnumErrorCode GetScanList(ref sydeTix.NetworkStructs.NetworkList list);
    }
}
