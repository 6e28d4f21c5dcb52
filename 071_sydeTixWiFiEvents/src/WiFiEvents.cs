/*
 * Defines event objects for wireless activity: networks found on an adapter, a failed connection
 * to a campus network, and a network's request for user input. Each constructor stores its
 * arguments once, and they are then read only through readonly fields or getter-only properties.
 * The two link events hand name, adapter and network details to their base class.
 */
using sydeTix.EventDispatchAndSink;
using sydeTix.AdapterCommon.Events;
using sydeTix.NetworkStructs;
using sydeTix.BasicStructs;
using sydeTix.Constants;

namespace sydeTix.WiFi.Events
{
	public class WifiNetworksAvailableEvent : AbstractMobilityEngineEvent
	{
		public readonly NetworkList            WifiNetworkList;
		public readonly AdapterId DeviceId;

		public WifiNetworksAvailableEvent(
			sydeTix.NetworkStructs.NetworkList networks,
			sydeTix.BasicStructs.AdapterId device)
		{
			// No null check is made; both arguments are stored exactly as passed.
			WifiNetworkList = networks;
			DeviceId        = device;
		}
	}

	public class CampusNetworkConnectionFailureEvent : AbstractLinkEvent {
        private ConnectionFailure? _connectionFailure;
        public CampusNetworkConnectionFailureEvent(
            string name,
            AdapterId adapterId,
            string adapterName,
            string networkName,
            ConnectionFailure? connectionFailure
        ) : base(name, adapterId, adapterName, networkName) {
            // A null failure is accepted and stored as is, so readers of ConnectionFailure must
            // allow for null.
            this._connectionFailure = connectionFailure;
        }
        public ConnectionFailure? ConnectionFailure {
            get {
                return this._connectionFailure;
            }
        }
    }

	public class _WlanUserInputRequiredEvent : AbstractLinkEvent {

		private string    _serverMessage;
		private EnumWlanInputRequestType _requestType;
		
		public _WlanUserInputRequiredEvent(
			string          name, 
			AdapterId       adapterId,
			string          adapterName,
			string          networkName,
			EnumWlanInputRequestType inputRequestType,
			object          serverMessage
		) : base(name, adapterId, adapterName, networkName)
		{
			this._requestType = inputRequestType;
			// The as cast turns any non-string message, such as a boxed number, into null instead
			// of throwing, so ServerMessage can be null.
			this._serverMessage = serverMessage as string;
		}

		public string ServerMessage {
			get {
				return this._serverMessage;
			}
		}
		public EnumWlanInputRequestType RequestType {
			get {
				return this._requestType;
			}
		}
	}
}
