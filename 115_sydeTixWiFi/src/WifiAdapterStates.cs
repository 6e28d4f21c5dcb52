/*
 * Defines event objects for Wi-Fi adapter state changes, all derived from
 * AbstractAdapterStateEvent through one abstract base that records which adapter the event belongs
 * to. Most subclasses add nothing beyond that id, so the event's type alone tells what happened.
 * The link-local, acquire-IP and ad hoc network events also carry the WLAN event data passed in at
 * construction.
 */
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.Logger;

namespace sydeTix.WiFi
{
    /// <summary>
    /// Abstract, so only the concrete subclasses below can be created, and each one passes its
    /// adapter id up through this constructor.
    /// </summary>
    public abstract class _WifiAdapterStateEvent : AbstractAdapterStateEvent
    {
	/// <summary>
	/// Readonly and set once in the constructor, so the adapter an event belongs to cannot change
	/// after the event is created.
	/// </summary>
	public readonly AdapterId AdapterID;
        public _WifiAdapterStateEvent(AdapterId deviceId)
            : base()
        {
		AdapterID = deviceId;
        }
    }
    /// <summary>
    /// This and the following subclasses carry no fields of their own; code that handles them can
    /// only tell them apart by their type and adapter id.
    /// </summary>
    public class _WifiAdapterStartupRequestEvent : _WifiAdapterStateEvent
    {
        public _WifiAdapterStartupRequestEvent(AdapterId deviceId) : base(deviceId){}
    }

    public class _WifiAdapterShutdownRequestEvent : _WifiAdapterStateEvent
    {
        public _WifiAdapterShutdownRequestEvent(AdapterId deviceId) : base(deviceId) { }
    }

    public class _WifiAdapterScanRequestEvent : _WifiAdapterStateEvent
    {
        public _WifiAdapterScanRequestEvent(AdapterId deviceId) : base(deviceId) { }
    }
    
    public class _WifiAdapterResumeIdleEvent : _WifiAdapterStateEvent
    {
        public _WifiAdapterResumeIdleEvent(AdapterId deviceId) : base(deviceId){}
    }
    
    public class _WifiAdapterScanOnHoldRequestEvent : _WifiAdapterStateEvent
    {
        public _WifiAdapterScanOnHoldRequestEvent(AdapterId deviceId) : base(deviceId){}
    }
    
    public class _WifiAdapterScanCompletedEvent : _WifiAdapterStateEvent
    {
        public _WifiAdapterScanCompletedEvent(AdapterId deviceId) : base(deviceId) { }
    }
    
    public class _WifiAdapterReportNetworksEvent : _WifiAdapterStateEvent
    {
        public _WifiAdapterReportNetworksEvent(AdapterId deviceId) : base(deviceId){}
    }
    
    public class _WifiAdapterScanResumeEvent : _WifiAdapterStateEvent
    {
        public _WifiAdapterScanResumeEvent(AdapterId deviceId) : base(deviceId){}
    }

    public class _WifiAdapterLinkConnectingEvent : _WifiAdapterStateEvent
    {
        public _WifiAdapterLinkConnectingEvent(AdapterId deviceId) : base(deviceId) { }
    }

    public class _WifiAdapterLinkLocalEvent : _WifiAdapterStateEvent
    {
        /// <summary>
        /// Stored exactly as given, with no null check, so readers of this field must cope with
        /// whatever the caller passed.
        /// </summary>
        public readonly WLANBaseEventData wlanEventData;
        public _WifiAdapterLinkLocalEvent (AdapterId deviceId, WLANBaseEventData wlanData):base(deviceId){
            wlanEventData = wlanData;
        }
    }

    public class _WifiAdapterAcquireIPEvent : _WifiAdapterStateEvent
    {
        public readonly WLANBaseEventData wlanEventData;
        public _WifiAdapterAcquireIPEvent(AdapterId deviceId,WLANBaseEventData wlanData) : base(deviceId)
        {
            wlanEventData = wlanData;
        }
    }

    public class _WifiAdapterLinkConnectedEvent : _WifiAdapterStateEvent
    {
        public _WifiAdapterLinkConnectedEvent(AdapterId deviceId) : base(deviceId) { }
    }

    public class _WifiAdapterConnectionFailureEvent : _WifiAdapterStateEvent
    {
        public _WifiAdapterConnectionFailureEvent(AdapterId deviceId) : base(deviceId) { }
    }

    public class _WifiAdapterLinkDisconnectingEvent : _WifiAdapterStateEvent
    {
        public _WifiAdapterLinkDisconnectingEvent(AdapterId deviceId) : base(deviceId) { }
    }

    public class _WifiAdapterLinkDisconnectedEvent : _WifiAdapterStateEvent
    {
        public _WifiAdapterLinkDisconnectedEvent(AdapterId deviceId) : base(deviceId) { }
    }

    public class _WifiAdapterRadioSwitchOffEvent : _WifiAdapterStateEvent
    {
        public _WifiAdapterRadioSwitchOffEvent(AdapterId deviceId) : base(deviceId) { }
    }

    public class _WifiAdapterRadioSwitchOnEvent : _WifiAdapterStateEvent
    {
        public _WifiAdapterRadioSwitchOnEvent(AdapterId deviceId) : base(deviceId) { }
    }

    /// <summary>
    /// Its name lacks the Event suffix the other subclasses use, but like the link-local and
    /// acquire-IP events it carries WLAN event data next to the adapter id.
    /// </summary>
    public class _WifiAdapterAdhocNetworkFormed : _WifiAdapterStateEvent
    {
        public readonly WLANBaseEventData wlanEventData;
        public _WifiAdapterAdhocNetworkFormed(AdapterId deviceId, WLANBaseEventData wlanData)
            : base(deviceId)
        {
            wlanEventData = wlanData;
        }
    }
}
