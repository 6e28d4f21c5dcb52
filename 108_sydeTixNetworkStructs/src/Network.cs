using System;
using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.BasicStructs;

namespace sydeTix.NetworkStructs {
	/// <summary>
	/// A base class to represent a network.
	/// At minimum a network must contain its name and the media type it supports
	/// </summary>
	public abstract class Network : ICloneable {

		/// <summary>
		/// ICloneable interface member
		/// </summary>
		public abstract object Clone();

		/// <summary>
		/// Media type is fixed here and has no public setter, so every subclass passes its own
		/// type.
		/// </summary>
		public Network(EnumMediaType mediaType) {
			MediaType = mediaType;
		}

		public EnumMediaType MediaType { get; private set; }
		public string NetworkName { get; set; }

		public AdapterId DeviceID { get; set; }
		public string DeviceName { get; set; }

		public string MacAddress { get; set; }

		public int SignalStrength { get; set; }

		public int ConnectStatus { get; set; }
		public ConnectionState ConnectionState { get; set; }

		public bool AllowConnect { get; set; }

		/// <summary>
		/// Identity for duplicate checks is media type plus name, so two adapters seeing the same
		/// network name share one key.
		/// </summary>
		public string Key { 
			get { return MediaType.ToString() + NetworkName; }
		}

		public override string ToString() {
			return Key;
		}
	}
}
