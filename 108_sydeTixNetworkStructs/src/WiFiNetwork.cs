using System;
using sydeTix.Constants;

namespace sydeTix.NetworkStructs {
	public class WiFiNetwork : Network, ICloneable {
		public WiFiNetwork() : base(EnumMediaType.WiFi) {
			
		}

		public string ProfileName { get; set; }

		public bool SecurityEnabled { get; set; }
		public long SecurityType { get; set; }
		public string PresharedKey { get; set; }

		public bool Is8021x { get; set; }

		/// <summary>
		/// Indicates if this network is flagged as non-broadcast.
		/// 
		/// This flag is overloaded as it is used for non-broadcast networks and
		/// open networks that have been selected for connection by the user
		/// </summary>
		public bool IsNonBroadcast() {
			bool result = false;
			if (!String.IsNullOrEmpty(NetworkName))
				result = NetworkName.StartsWith("Unknown Network");
			return result;
		}

		public string DirectorySource { get; set; }

		public bool BroadCast { get; set; }

		public string AuthProcedureName { get; set; }
		public string AccessProcedureName { get; set; }

		public uint Frequency { get; set; }

		public EnumNetworkMode NetworkMode { get; set; }

		public int SignalRSSI {
			get {
				int rssi = 0;
				if (this.SignalStrength <= 0) {
					rssi = -100;
				} else if (this.SignalStrength >= 100) {
					rssi = -50;
				} else {
					// Maps 1..99 linearly onto -100..-50 dBm with integer division, e.g. 50 gives
					// -75 and 99 gives -51.
					rssi = ((this.SignalStrength / 2) - 100);
				}

				return rssi;
			}
		}

		/// <summary>
		/// ICloneable interface member
		/// </summary>
		public override object Clone() {
			// Shallow copy; inherited reference members are shared with the original.
			return this.MemberwiseClone();
		}
	}
}
