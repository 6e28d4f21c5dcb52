using System;
using sydeTix.Constants;

namespace sydeTix.NetworkStructs {
	public class MBNetwork : Network, ICloneable {

		public MBNetwork() : base(EnumMediaType.MobileData) {
			
		}

		public bool IsCurrentNetwork { get; set; }
		public string NetworkAbbrevName{ get; set; }
        public string NetworkNumber { get; set; }
        public string FriendlyNetworkType { get; set; }
        public string BearerType { get; set; }
        public EnumMBNetworkRoamingType RoamingStatus { get; set; }

		public string APN { get; set; }
		public bool IsPrivateAPN { get; set; }

		// We're interested in various stats about current connection
        public int RSCP { get; set; }       //For UMTS
		public int RSSI { get; set; }
        public int EcIO { get; set; }       //For UMTS
        public int RSRP { get; set; }       //For LTE
        public int RSRQ { get; set; }       //For LTE

		/// <summary>
		/// ICloneable interface member
		/// </summary>
		public override object Clone() {
			// Shallow copy, so reference members are shared; every field here is a value type or
			// string apart from inherited ones.
			return this.MemberwiseClone();
		}
	}
}
