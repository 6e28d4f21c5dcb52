/*
 * Record for a network other than the hot one. To the base id and timestamp it adds a notification
 * flag about Ethernet enforcement, a connection state and a cancel flag.
 */
using System;
using System.Runtime.Serialization;

using sydeTix.Constants;

namespace sydeTix.BasicStructs
{
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class WarmNetworkNotifications : AbstractActiveNetwork
    {
        [Serializable]
	    [DataContract(Namespace = "http://sydeTix.MobilityService")]
        public class Notifications
        {
		    [DataMember]
		    public bool IsDisconnectedDueToEthernetEnforcement { get; set; }
        }
		
        public WarmNetworkNotifications () {}

        public WarmNetworkNotifications(UniqueNetworkId uniqueNetworkId, uint stateId, DateTime stateTimeStamp, Notifications notifications)
            : base(uniqueNetworkId, stateTimeStamp)
        {
            // ConnectionState and AllowCancel are left at Disconnected and false here, and callers
            // set them through their properties.
            WarmNotifications = notifications;
        }
		
        [DataMember]
		public Notifications WarmNotifications { get; set; }

        [DataMember]
		public ConnectionState ConnectionState { get; set; }

        [DataMember]
        public bool AllowCancel { get; set; }
    }
}
