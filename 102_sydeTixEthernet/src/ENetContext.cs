/*
 * Tracks one Ethernet adapter's physical link and turns link changes into device events for
 * registered listeners. Attach creates a link notifier whose callback runs
 * OnEthernetLinkUpDownEvent, which passes the change to SendDeviceLinkEvent; SendDeviceEvent lets
 * a caller push a change down the same path. SendDeviceLinkEvent drops a repeat of the previous
 * state, records whether a link was sensed and hands a DeviceEventArg to the listeners. Listeners
 * are accepted only while attached, and Detach clears them and disposes the notifier. The file
 * also declares the adapter state event classes, which carry only the adapter id.
 */
using sydeTix.AdapterCommon;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.StateMachine;
using sydeTix.BasicStructs;
using sydeTix.NetworkStructs;
using sydeTix.galroLor;
using sydeTix.Constants;
using sydeTix.Ethernet.Events;

namespace sydeTix.Ethernet
{
    internal class ENetContext : IENetContext
    {
        ///<summary>
        ///Event for listening
        ///</summary>
        private event ENetNotificationDelegate _notifyEvents;

        /// <summary>
        /// Guards the device lookup in AdapterAddressProperties, listener registration and removal,
        /// and notifier creation and disposal in Attach and Detach.
        /// </summary>
        private readonly object _thisLock = new object();
        /// <summary>
        /// Set by SendDeviceLinkEvent from the last forwarded change. GetNetworkList accepts it as
        /// an alternative to LinkedUp, so a reported connect counts even when the live query says
        /// the link is down.
        /// </summary>
        private bool _linkSensed = false;
        /// <summary>
        /// True between Attach and Detach. RegisterENetNotification silently drops callbacks while
        /// it is false, so listeners must register after Attach.
        /// </summary>
        private bool _attached = false;
        private static readonly IAppLog _log = new AppLog("", true);
        private GenericDeviceInfo _device;
        private NETAdapterLinkNotifier _ethernetLinkNotifier;
        /// <summary>
        /// Starts at the enum's zero value, so a first event equal to that value counts as no
        /// change and is not forwarded.
        /// </summary>
        private EnumNETAdapterLinkChangeType _previousLinkState;

        ///<summary>
        ///Constructor
        ///</summary>
        public ENetContext(GenericDeviceInfo device)
        {
            _device = device;
            // Later code such as GetNetworkList and SendDeviceLinkEvent reads _device members
            // without a null check, so a device is required here.
            Logic.Assert(_device != null, "Invalid device info in ENetContext");

            return;
        }

        /// <summary>
        /// Disposes the notifier when the object is collected without Detach having run.
        /// </summary>
        ~ENetContext()
        {
            if (_ethernetLinkNotifier != null)
            {
                _ethernetLinkNotifier.Dispose();
                _ethernetLinkNotifier = null;
            }
        }

        #region Properties

        /// <summary>
        /// Each read builds a new properties object, so LinkedUp, LinkState and GetNetworkList see
        /// current adapter values rather than a cached copy.
        /// </summary>
        public INETAdapterAddressProperties AdapterAddressProperties
        {
            get
            {
                INETAdapterAddressProperties adapterProperties = null;

                lock (_thisLock)
                {
                    LANDeviceInfo lanDevice = _device as LANDeviceInfo;
                    System.Net.NetworkInformation.NetworkInterface networkInterface = lanDevice == null ? null : lanDevice.NetworkInterface;
                                        
                    // A LANDeviceInfo that holds a NetworkInterface is wrapped directly; any other
                    // device, or one without an interface, is looked up by its adapter id.
                    adapterProperties = networkInterface != null ? new NETAdapterAddressProperties(networkInterface) : new NETAdapterAddressProperties(DeviceGuid);
                }

                Logic.Assert(adapterProperties != null, "Adapter properties are null");

                return adapterProperties;
            }
        }

        /// <summary>
        /// Returns null only when no device is held, which the constructor's assert rules out.
        /// </summary>
        public AdapterId DeviceGuid
        {
            get
            {
                AdapterId deviceGuid = null;
                if (_device != null)
                    deviceGuid = _device.Id;

                return deviceGuid;
            }
        }

        ///<summary>
        ///Returns whether physical link is up
        ///</summary>
        public bool LinkedUp
        {
            get { return AdapterAddressProperties.IsLinkedUp; }
        }

        public EnumAdapterLinkState LinkState
        {
            get
            {
                return LinkedUp ? EnumAdapterLinkState.LinkUp : EnumAdapterLinkState.LinkDown;
            }
        }

        #endregion

        #region Interface Implementation

        ///<summary>
        ///Function to hook the event listener
        ///</summary>
        public void RegisterENetNotification(ENetNotificationDelegate callback)
        {
            lock (_thisLock)
            {
                if (true == _attached)
                {
                    _notifyEvents += callback;

                    _log.Info("Callback Registration is completed for device: {0}", DeviceGuid);
                    Logic.Track(false, "RegisterENetNotification");
                }
            }
        }

        ///<summary>
        ///Function to unhook the event listener
        ///</summary>
        public void UnRegisterENetNotification(ENetNotificationDelegate callback)
        {
            lock (_thisLock)
            {
                // Nothing to remove when no callback was ever added or Detach has already cleared
                // the list.
                if (_notifyEvents == null)
                {
                    return;
                }

                _notifyEvents -= callback;
            }
        }

        private void SendDeviceLinkEvent(EnumNETAdapterLinkChangeType type)
        {
            // Logged before the duplicate check, so repeated states still appear in the log.
            _log.Info("Ethernet port: PreviousLinkState {0}, CurrentLinkState {1}", _previousLinkState, type);

            // If not a link status change -- ignore this event
            if (type != _previousLinkState)
            {
                // Save state for next event
                _previousLinkState = type;

                // Kept for values that are neither connect nor disconnect: after the assert such a
                // value is still forwarded as LinkDisconnected while _linkSensed keeps its old
                // value. For example, with a previous state of LinkDisconnected, a LinkConnected
                // sets _linkSensed and raises LinkConnected, and a second LinkConnected is
                // dropped.
                EnumDeviceEvent deviceEvent = EnumDeviceEvent.LinkDisconnected;

                switch (type)
                {
                    case EnumNETAdapterLinkChangeType.LinkDisconnected:
                        _linkSensed = false;
                        deviceEvent = EnumDeviceEvent.LinkDisconnected;
                        break;

                    case EnumNETAdapterLinkChangeType.LinkConnected:
                        _linkSensed = true;
                        deviceEvent = EnumDeviceEvent.LinkConnected;
                        break;

                    default:
                        Logic.Assert(false, "SendDeviceLinkEvent: Unhandled enum");
                        break;
                }

                // Notify engine in any case.
                if (_notifyEvents != null)
                {
                    // Callbacks run synchronously on the calling thread in registration order, and
                    // an exception in one skips those after it.
                    DeviceEventArg notify = new DeviceEventArg();
                    notify.DeviceEvent = deviceEvent;
                    notify.DeviceInfo = _device;
                    notify.DeviceGUID = _device.Id;

                    _notifyEvents(notify);

                    return;
                }
            }
        }

        ///<summary>
        ///Notification callback for enet link event. Please note that this does not guarantee IP functionality.
        ///</summary>
        private void OnEthernetLinkUpDownEvent(EnumNETAdapterLinkChangeType changeType)
        {
            _log.Info("Ethernet port: OnEthernetLinkUpDownEvent: {0}", changeType);

            SendDeviceLinkEvent(changeType);
        }

        ///<summary>
        ///Attaches to the system event notifications
        ///</summary>
        public EnumErrorCode Attach()
        {
            lock (_thisLock)
            {
                // From here the notifier reports this adapter's link changes into
                // OnEthernetLinkUpDownEvent.
                _ethernetLinkNotifier = new NETAdapterLinkNotifier(OnEthernetLinkUpDownEvent, DeviceGuid);

                _attached = true;
            }

            return EnumErrorCode.ERROR_SUCCESS;
        }

        ///<summary>
        ///Detaches the system event notifications
        ///</summary>
        public EnumErrorCode Detach()
        {
            // Never changed, so Detach reports success whether or not it was attached.
            EnumErrorCode retValue = EnumErrorCode.ERROR_SUCCESS;

            // Cleared before the lock and even when not attached, so after a later Attach the
            // listeners must register again.
            _notifyEvents = null;

            lock (_thisLock)
            {
                if (true == _attached)
                {
                    _attached = false;
                   _ethernetLinkNotifier.Dispose();
                   _ethernetLinkNotifier = null;
                }
            }

            return (retValue);
        }

        ///<summary>
        ///Link sensed api list contexts
        ///</summary>
        public EnumErrorCode GetNetworkList(ref NetworkList netList)
        {
            // Returned unchanged when neither the sensed flag nor the live query shows a link.
            EnumErrorCode retValue = EnumErrorCode.ERROR_ADAPTER_NOT_LINKEDUP;

            if (true == _linkSensed || true == LinkedUp)
            {
                // A null list is created and handed back through the ref parameter; an existing
                // list gets the entry appended.
                if (null == netList)
                    netList = new NetworkList();

                EthernetNetwork networkEth = new EthernetNetwork();
                {
                    networkEth.DeviceID =  DeviceGuid;
                    networkEth.DeviceName = _device.Description;
                    // Each AdapterAddressProperties read builds a fresh properties object, so this
                    // and the DNS suffix below query the adapter separately.
                    networkEth.MacAddress = AdapterAddressProperties.AdapterMACAddress.ToString();
                    networkEth.NetworkName = _device.FriendlyName;
                    networkEth.ConnectStatus = 1; // Identifies that the device is connected, useful in determining the reason of disconnect
                    networkEth.Is8021x = false;
                    networkEth.IsRestrictedNetwork = false;
                    networkEth.DNSSuffix = AdapterAddressProperties.Domain;
                    // These values are fixed for the wired entry rather than read from the
                    // adapter.
                    networkEth.SignalStrength = 100;
                }

                netList.Add(networkEth);

                retValue = EnumErrorCode.ERROR_SUCCESS;
            }

            return retValue;
        }

        ///<summary>
        ///No scanning in ethernet
        ///</summary>
        public EnumErrorCode Scan()
        {
            // Nothing is scanned; the result only reflects the live link query.
            if (!LinkedUp)
                return EnumErrorCode.ERROR_ADAPTER_NOT_LINKEDUP;
            else
                return EnumErrorCode.ERROR_SUCCESS;
        }

        public EnumErrorCode ReleaseIP()
        {
            NetUtilities _netUtilities = new NetUtilities();
            // The flag pair (false, true) asks for a release; RenewIP passes (true, false). Any
            // result other than NETUTIL_ERROR_NONE becomes ERROR_FAIL.
            NETUTIL_ERROR_CODES result = _netUtilities.ReleaseOrRenewDHCP(DeviceGuid, false, true);
            return result != NETUTIL_ERROR_CODES.NETUTIL_ERROR_NONE ? EnumErrorCode.ERROR_FAIL : EnumErrorCode.ERROR_SUCCESS;
        }

        public EnumErrorCode RenewIP()
        {
            NetUtilities _netUtilities = new NetUtilities();
            NETUTIL_ERROR_CODES result = _netUtilities.ReleaseOrRenewDHCP(DeviceGuid, true, false);
            return result != NETUTIL_ERROR_CODES.NETUTIL_ERROR_NONE ? EnumErrorCode.ERROR_FAIL : EnumErrorCode.ERROR_SUCCESS;
        }

        #endregion

        /// <summary>
        /// Lets a caller inject a link change; it goes through the same duplicate filter, so
        /// reporting the current state again raises nothing.
        /// </summary>
        public void SendDeviceEvent(EnumNETAdapterLinkChangeType type)
        {
            _log.Info("Ethernet port: SendDeviceEvent: {0}", type);
            SendDeviceLinkEvent(type);
        }
    }

    /// <summary>
    /// Base for the Ethernet adapter state events. The subclasses below add nothing beyond the id,
    /// so the event's type alone tells which request or state change occurred.
    /// </summary>
    public abstract class _EnetAdapterStateEvent : AbstractAdapterStateEvent
    {
        public readonly AdapterId AdapterID;
        public _EnetAdapterStateEvent(AdapterId deviceId)
        {
            this.AdapterID = deviceId;
        }
    }

    public class _EnetAdapterStartupRequestEvent : _EnetAdapterStateEvent {
        public _EnetAdapterStartupRequestEvent(AdapterId deviceId) : base(deviceId) { }
    }
    public class _EnetAdapterShutdownRequestEvent : _EnetAdapterStateEvent {
        public _EnetAdapterShutdownRequestEvent(AdapterId deviceId) : base(deviceId) { }
    }
    public class _EnetAdapterScanRequestEvent : _EnetAdapterStateEvent {
        public _EnetAdapterScanRequestEvent(AdapterId deviceId) : base(deviceId) { }
    }
    public class _EnetAdapterResumeIdleEvent : _EnetAdapterStateEvent {
        public _EnetAdapterResumeIdleEvent(AdapterId deviceId) : base(deviceId) { }
    }
    public class _EnetAdapterScanOnHoldRequestEvent : _EnetAdapterStateEvent {
        public _EnetAdapterScanOnHoldRequestEvent(AdapterId deviceId) : base(deviceId) { }
    }
    public class _EnetAdapterScanCompletedEvent : _EnetAdapterStateEvent {
        public _EnetAdapterScanCompletedEvent(AdapterId deviceId) : base(deviceId) { }
    }
    public class _EnetAdapterScanResumeEvent : _EnetAdapterStateEvent {
        public _EnetAdapterScanResumeEvent(AdapterId deviceId) : base(deviceId) { }
    }
    public class _EnetAdapterLinkSensedEvent : _EnetAdapterStateEvent {
        public _EnetAdapterLinkSensedEvent(AdapterId deviceId) : base(deviceId) { }
    }
    public class _EnetAdapterAcquiringIPEvent : _EnetAdapterStateEvent {
        public _EnetAdapterAcquiringIPEvent(AdapterId deviceId) : base(deviceId) { }
    }
    public class _EnetAdapterLinkLocalEvent : _EnetAdapterStateEvent {
        public _EnetAdapterLinkLocalEvent(AdapterId deviceId) : base(deviceId) { }
    }
    public class _EnetAdapterLinkConnectedEvent : _EnetAdapterStateEvent {
        public _EnetAdapterLinkConnectedEvent(AdapterId deviceId) : base(deviceId) { }
    }
    public class _EnetAdapterLinkConnectionFailureEvent : _EnetAdapterStateEvent {
        public _EnetAdapterLinkConnectionFailureEvent(AdapterId deviceId) : base(deviceId) { }
    }
    public class _EnetAdapterLinkDisconnectingEvent : _EnetAdapterStateEvent {
        public _EnetAdapterLinkDisconnectingEvent(AdapterId deviceId) : base(deviceId) { }
    }
    public class _EnetAdapterLinkDisconnectedEvent : _EnetAdapterStateEvent {
        public _EnetAdapterLinkDisconnectedEvent(AdapterId deviceId) : base(deviceId) { }
    }
}
