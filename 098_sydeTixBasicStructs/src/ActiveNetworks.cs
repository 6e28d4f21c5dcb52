/*
 * Snapshot of the overall network picture: one hot network, a list of warm-network notifications
 * and an overall state.
 */
using System;
using System.Runtime.Serialization;

using sydeTix.Constants;

namespace sydeTix.BasicStructs
{
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class ActiveNetworks
    {
        public ActiveNetworks ()
        {
            // Starts with an empty array so a freshly constructed instance can be iterated without
            // a null check.
            WarmNetworksNotifications = new WarmNetworkNotifications [0];
        }

        [DataMember]
        public HotNetwork HotNetwork { get; set; }

        [DataMember]
        public WarmNetworkNotifications[] WarmNetworksNotifications { get; set; }

        [DataMember]
        public EnumNetworkState NetworkState { get; set; }
    }
}
