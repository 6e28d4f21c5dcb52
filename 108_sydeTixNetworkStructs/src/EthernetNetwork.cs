using System;
using sydeTix.Constants;

namespace sydeTix.NetworkStructs {
	public class EthernetNetwork : Network, ICloneable {

		public EthernetNetwork() : base(EnumMediaType.Ethernet) {

		}

		/// <summary>
		/// Kept separately from the base class, as WiFiNetwork also declares its own flag.
		/// </summary>
		public bool Is8021x { get; set; }

		/// <summary>
		/// Determines if an ethernet network is an open (unencrypted/unauthenticated) network.
		/// 
		/// An ethernet network can transition to a restricted network requiring
		/// authentication at a captive portal.
		/// </summary>
		public bool IsRestrictedNetwork { get; set; }

		public string DNSSuffix { get; set; }

		/// <summary>
		/// ICloneable interface member
		/// </summary>
		public override object Clone() {
			// Shallow copy: DeviceID and other reference members are shared with the source
			// network.
			return this.MemberwiseClone();
		}
	}
}
