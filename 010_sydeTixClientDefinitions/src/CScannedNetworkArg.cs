using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    /// <summary>
    /// A network scan result event.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    [KnownType(typeof(CNetwork))]
    public class CScannedNetworkArg : CBaseEventArgs
    {
        public CScannedNetworkArg()
        {
            // The list is empty at construction, but it can be null after deserialization.
            this.AvailableNetwork = new List<CNetwork>();
        }

        [DataMember]
        public List<CNetwork> AvailableNetwork
        {
            get;
            set;
        }

        /// <summary>
        /// override the name so it doesn't interfere
        /// with the connectivity NetworkEvent. This is mainly
        /// for UI display purposes only.
        /// </summary>
        [DataMember]
        public override string Name
        {
            get
            {
                // returns: "CScannedNetworkArg":
                // used by UI to distinguish between events
                return GetType().Name;
            }
        }

        /// <summary>
        /// Set by the sender. It is not computed from the list.
        /// </summary>
        [DataMember]
        public int NewNetworkCount
        {
            get;
            set;
        }
    }
}
