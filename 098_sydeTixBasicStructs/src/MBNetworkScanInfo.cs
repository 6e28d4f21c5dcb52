/*
 * One mobile-broadband network found by a scan, with its name, number and roaming type,
 * serializable and cloneable.
 */
using System;
using System.Runtime.Serialization;

using sydeTix.Constants;

namespace sydeTix.BasicStructs
{
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class MBNetworkScanInfo : ICloneable
    {
		public MBNetworkScanInfo () {}

        public MBNetworkScanInfo(string networkName, string networkNumber, EnumMBNetworkRoamingType roamingStatus)
        {
            NetworkName = networkName;
            NetworkNumber = networkNumber;
            RoamingStatus = roamingStatus;
        }

        [DataMember]
        public string NetworkName { get; set; }

        [DataMember]
        public string NetworkNumber { get; set; }

        [DataMember]
        public EnumMBNetworkRoamingType RoamingStatus { get; set; }

        /// <summary>
        /// Only the name is returned, so logs and list displays show the network name alone.
        /// </summary>
        public override string ToString ()
        {
            return NetworkName;
        }

		// ICloneable
		public object Clone()
		{
			// A memberwise copy is enough because the members are two strings and an enum, none of
			// which can change in place.
			return MemberwiseClone ();
		}
	}
}
