/*
 * Shared base for serializable network-state records. It holds a UniqueNetworkId and the time the
 * state was recorded, and reads the adapter, network name and media type through that id. Those
 * derived properties are excluded from the data contract, so only the id and the timestamp are
 * serialized.
 */
using System;
using System.Runtime.Serialization;
using sydeTix.Constants;

namespace sydeTix.BasicStructs
{
	[Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public abstract class AbstractActiveNetwork
	{
        public AbstractActiveNetwork () { }
		
		public AbstractActiveNetwork(UniqueNetworkId uniqueNetworkId, DateTime stateTimeStamp)
		{
			UniqueNetworkId = uniqueNetworkId;
			StateTimeStamp = stateTimeStamp;
		}

        [IgnoreDataMember]
        public AdapterId AdapterId
        {
            get { return UniqueNetworkId == null ? null : UniqueNetworkId.AdapterId; }
        }

        [IgnoreDataMember]
        public string NetworkName
        {
            get { return UniqueNetworkId == null ? null : UniqueNetworkId.NetworkName; }
        }

        [IgnoreDataMember]
        public EnumMediaType MediaType
        {
            // With no id set, the media type falls back to the enum's zero value instead of
            // throwing.
            get { return UniqueNetworkId == null ? 0 : UniqueNetworkId.MediaType; }
        }

        public override string ToString ()
        {
            return UniqueNetworkId == null ? null : UniqueNetworkId.ToString ();
        }

        [DataMember]
		public UniqueNetworkId UniqueNetworkId { get; set; }

        [DataMember]
        public DateTime StateTimeStamp { get; set; }
    }
}
