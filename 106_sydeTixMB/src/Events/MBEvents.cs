using System;
using sydeTix.BasicStructs;
using System.ServiceProcess;
using sydeTix.AdapterCommon.Events;
using sydeTix.EventDispatchAndSink;


namespace sydeTix.MB.Events
{
    /// <summary>
    /// Raised when the mobile broadband link is up.
    /// </summary>
    public class MBConnectedEvent : AbstractLinkConnectedEvent
    {
        public MBConnectedEvent(string name, AdapterId adapterId, string adapterName, string networkName)
			: base(name, adapterId, adapterName, networkName)
		{
		}        
    }

    /// <summary>
    /// Derives from the link-sensed event, so listeners treat "connecting" as link detection.
    /// </summary>
    public class MBConnectingEvent : AbstractLinkSensedEvent
    {
        public MBConnectingEvent(string name, AdapterId adapterId, string adapterName, string networkName)
			: base(name, adapterId, adapterName, networkName)
		{
		}        
    }

    /// <summary>
    /// Shares the disconnected base type, so handlers for that base also receive the disconnecting
    /// stage.
    /// </summary>
    public class MBDisconnectingEvent : AbstractLinkDisconnectedEvent
    {
        public MBDisconnectingEvent(string name, AdapterId adapterId, string adapterName, string networkName)
			: base(name, adapterId, adapterName, networkName)
		{
        }            
    }

    public class MBDisconnectedEvent : AbstractLinkDisconnectedEvent
    {
        public MBDisconnectedEvent(string name, AdapterId adapterId, string adapterName, string networkName)
			: base(name, adapterId, adapterName, networkName)
		{
		}        
    }
}

namespace sydeTix.MB
{
    /// <summary>
    /// Adapter-level events carry no network name, unlike the link events.
    /// </summary>
    public class MBDevicePluggedEvent : AbstractAdapterEvent
    {
        public MBDevicePluggedEvent(string name, AdapterId adapterId, string adapterName)
			: base(name, adapterId, adapterName)
		{
		}        
    }

    public class MBDeviceUnpluggedEvent : AbstractAdapterEvent
    {
        public MBDeviceUnpluggedEvent(string name, AdapterId adapterId, string adapterName)
			: base(name, adapterId, adapterName)
		{
		}        
    }

    /// <summary>
    /// Raised when a network scan finishes, through the network-discovery base.
    /// </summary>
    public class MBScanNetworkComplete : AbstractNetworkDiscoveryEvent
    {
        public MBScanNetworkComplete(string name, AdapterId adapterId, string adapterName)
			: base(name, adapterId, adapterName)
		{
		}        
    }
}

namespace sydeTix.MB.Events
{
    /// <summary>
    /// The two SMS events carry no data of their own; listeners tell them apart only by type.
    /// </summary>
    public class MBSMSRecieved : SMSNotificationEvent
    {
        public MBSMSRecieved()
        {}        
    }

    public class MBSIMFull : SMSNotificationEvent
    {
        public MBSIMFull()
        {}        
    }

    /// <summary>
    /// The cause code and category are plain strings, exactly as the callback supplies them.
    /// </summary>
    public class MBSSCauseCodes : MBSSCallbackEvent
    {
        public MBSSCauseCodes()
        {}

        public string CauseCode
        {
            get;
            set;
        }

        public string Category
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Same as MBSSCauseCodes, plus a numeric Error for profile operations.
    /// </summary>
    public class MBSSProfileCauseCodes : MBSSCallbackEvent
    {
        public MBSSProfileCauseCodes()
        {}

        public Int32 Error
        {
            get;
            set;
        }

        public string CauseCode
        {
            get;
            set;
        }

        public string Category
        {
            get;
            set;
        }

    }
}
