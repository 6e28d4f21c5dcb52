/*
 * Translates network data in both directions between the sydeTix client model (CNetwork,
 * EnumMediaType, ConnectionState) and the Pulse model (JunoNetwork, PulseNetworkType,
 * PulseNetworkState, PulseNetworkStatus) through static switch mappings. A single ConnectionState
 * is split into a coarse state and a finer status. Going back, the coarse state wins, and the
 * status is consulted only when the state is not connected, disconnected or disconnecting. The two
 * Convert methods build a whole network object in each direction on top of these helpers. The
 * mappings are not exact inverses, so a round trip can change a connection state or media type.
 */
using System;
using sydeTix.Constants;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using iMobilityPulse;
using static iMobilityPulse.iPulseWrapper;

namespace iMobilityPulse
{
    class NetworkTranslator
    {
        /// <summary>
        /// Maps the five listed media types one to one. Any other value falls through to wireless,
        /// so an unrecognised media type is reported to Pulse as wireless.
        /// </summary>
        public static PulseNetworkType GetPulseNetworkType(sydeTix.Constants.EnumMediaType mediaType)
        {
            switch (mediaType)
            {
                case EnumMediaType.WiFi: return PulseNetworkType.PulseNetworkTypeWireless;
                case EnumMediaType.MobileData: return PulseNetworkType.PulseNetworkTypeMobileData;
                case EnumMediaType.WiMax: return PulseNetworkType.PulseNetworkTypeWiMax;
                case EnumMediaType.Dial: return PulseNetworkType.PulseNetworkTypeDialup;
                case EnumMediaType.Ethernet: return PulseNetworkType.PulseNetworkTypeWired;
            }

            return PulseNetworkType.PulseNetworkTypeWireless;
        }

        /// <summary>
        /// Reverses GetPulseNetworkType for the five listed types, and unlisted Pulse types fall
        /// back to WiFi. Example: Dial goes to PulseNetworkTypeDialup and comes back as Dial, while
        /// a media type outside the five goes to wireless and comes back as WiFi.
        /// </summary>
        public static EnumMediaType GetiPassMediaType(PulseNetworkType networkType)
        {
            switch (networkType)
            {
                case PulseNetworkType.PulseNetworkTypeWireless: return EnumMediaType.WiFi;
                case PulseNetworkType.PulseNetworkTypeMobileData: return EnumMediaType.MobileData;
                case PulseNetworkType.PulseNetworkTypeWiMax: return EnumMediaType.WiMax;
                case PulseNetworkType.PulseNetworkTypeDialup: return EnumMediaType.Dial;
                case PulseNetworkType.PulseNetworkTypeWired: return EnumMediaType.Ethernet;
            }

            return EnumMediaType.WiFi;
        }

        /// <summary>
        /// Collapses the detailed ConnectionState into a coarse state. Connected stays connected;
        /// Disconnected and LoggedOff become disconnected; Disconnecting, LinkDisconnecting and
        /// LoggingOff become disconnecting. Every other value, such as Authenticating or
        /// LinkSensed, reaches the default case and becomes connecting.
        /// </summary>
        public static PulseNetworkState GetPulseNetworkState(ConnectionState connectionState)
        {
            PulseNetworkState networkState=PulseNetworkState.PulseNetworkStateError;
            switch (connectionState)
            {
                case ConnectionState.Connected:
                    networkState = PulseNetworkState.PulseNetworkStateConnected;
                    break;

                case ConnectionState.Disconnected:
                    networkState = PulseNetworkState.PulseNetworkStateDisconnected;
                    break;

                case ConnectionState.Disconnecting:
                    networkState = PulseNetworkState.PulseNetworkStateDisconnecting;
                    break;

                case ConnectionState.LinkDisconnecting:
                    networkState = PulseNetworkState.PulseNetworkStateDisconnecting;
                    break;

                case ConnectionState.LoggingOff:
                    networkState = PulseNetworkState.PulseNetworkStateDisconnecting;
                    break;

                case ConnectionState.LoggedOff:
                    networkState = PulseNetworkState.PulseNetworkStateDisconnected;
                    break;

                default:
                    networkState = PulseNetworkState.PulseNetworkStateConnecting;
                    break;
            }

            return networkState;
        }

        /// <summary>
        /// Supplies the detail that GetPulseNetworkState drops. States with no case here, such as
        /// Connected, Disconnected and Disconnecting, keep PulseNetworkStatusNone. LoggingOff,
        /// LinkDisconnecting and LoggedOff get both a coarse state and a status of their own.
        /// </summary>
        public static PulseNetworkStatus GetPulseNetworkStatus(ConnectionState connectionState)
        {
            PulseNetworkStatus networkStatus =PulseNetworkStatus.PulseNetworkStatusNone;
            
            switch (connectionState)
            {
                case ConnectionState.LinkConnecting:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusLinkConnecting;
                    break;

                case ConnectionState.WaitingForUserConsent:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusWaitingForUserConsent;
                    break;

                case ConnectionState.WaitingForNetworkKey:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusWaitingForKey;
                    break;

                case ConnectionState.LinkSensed:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusLinkSensed;
                    break;

                case ConnectionState.CheckingAmIOn:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusDetectingInternet;
                    break;

                case ConnectionState.LinkConnected:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusLinkConnected;
                    break;

                case ConnectionState.Authenticating:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusAuthenticating;
                    break;

                case ConnectionState.Reauthenticating:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusReauthenticating;
                    break;

                case ConnectionState.WaitingForCredentials:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusWaitingForCredentials;
                    break;

                case ConnectionState.DetectingVenue:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusDetectingVenue;
                    break;

                case ConnectionState.LoggingOff:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusLoggingOff;
                    break;

                case ConnectionState.LinkDisconnecting:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusLinkDisconnecting;
                    break;

                case ConnectionState.LoggedOff:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusLoggedOff;
                    break;

                // Blocked is reported to Pulse as suppressed, and the private
                // GetiPassConnectionState maps suppressed back to Blocked.
                case ConnectionState.Blocked:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusSuppressed;
                    break;
            }

            return networkStatus;
        }

        /// <summary>
        /// Fills both out values from the same ConnectionState by calling the two single mappings.
        /// Convert(CNetwork) calls those two helpers separately and gets the same pair.
        /// </summary>
        public static void GetPulseNetworkCompleteState(ConnectionState connectionState, out PulseNetworkState networkState, out PulseNetworkStatus networkStatus)
        {
            networkState = GetPulseNetworkState(connectionState);
            networkStatus = GetPulseNetworkStatus(connectionState);
        }

        /// <summary>
        /// Rebuilds a ConnectionState by giving the coarse state priority: connected, disconnected
        /// and disconnecting map straight across, and every other state falls through to the
        /// status. Example: Authenticating becomes connecting plus authenticating and comes back as
        /// Authenticating. LoggingOff becomes disconnecting plus logging off and comes back as
        /// Disconnecting, because the status is ignored once the state is disconnecting.
        /// </summary>
        public static ConnectionState GetiPassConnectionState(PulseNetworkState networkState, PulseNetworkStatus networkStatus)
        {
            ConnectionState state = ConnectionState.Disconnected;
            switch (networkState)
            {
                case PulseNetworkState.PulseNetworkStateConnected: 
                    state = ConnectionState.Connected; 
                    break;
                case PulseNetworkState.PulseNetworkStateDisconnected: 
                    state = ConnectionState.Disconnected;
                    break;
                case PulseNetworkState.PulseNetworkStateDisconnecting:
                    state = ConnectionState.Disconnecting; 
                    break;
                default:
                    state = GetiPassConnectionState(networkStatus);
                    break;
            }
            return state;
        }

        /// <summary>
        /// Maps each status back to the ConnectionState that produces it in GetPulseNetworkStatus.
        /// PulseNetworkStatusNone and any unlisted status give Disconnected, so a connecting state
        /// with no status is reported as Disconnected. The logging-off and link-disconnecting cases
        /// are reached only when the coarse state is something other than the three handled
        /// directly.
        /// </summary>
        private static ConnectionState GetiPassConnectionState(PulseNetworkStatus networkStatus)
        {
            ConnectionState state = ConnectionState.Disconnected;
            switch (networkStatus)
            {
                case PulseNetworkStatus.PulseNetworkStatusLinkConnecting: 
                    state = ConnectionState.LinkConnecting; 
                    break;
                case PulseNetworkStatus.PulseNetworkStatusWaitingForUserConsent: 
                    state = ConnectionState.WaitingForUserConsent;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusWaitingForKey: 
                    state = ConnectionState.WaitingForNetworkKey;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusLinkSensed:
                    state = ConnectionState.LinkSensed;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusDetectingInternet: 
                    state = ConnectionState.CheckingAmIOn; 
                    break;
                case PulseNetworkStatus.PulseNetworkStatusLinkConnected: 
                    state = ConnectionState.LinkConnected;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusAuthenticating:
                    state = ConnectionState.Authenticating;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusReauthenticating:
                    state = ConnectionState.Reauthenticating;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusWaitingForCredentials:
                    state = ConnectionState.WaitingForCredentials;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusDetectingVenue:
                    state = ConnectionState.DetectingVenue;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusLoggingOff:
                    state = ConnectionState.LoggingOff;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusLinkDisconnecting:
                    state = ConnectionState.LinkDisconnecting;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusLoggedOff:
                    state = ConnectionState.LoggedOff;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusSuppressed:
                    state=ConnectionState.Blocked  ;
                    break;
            }

            return state;
        }

        /// <summary>
        /// Builds a JunoNetwork keyed by the same UniqueNetworkId. It copies fields across,
        /// translates the media type, and splits the connection state into a Pulse state and
        /// status.
        /// </summary>
        public static JunoNetwork Convert(CNetwork netInfo)
        {
            JunoNetwork pulseNetwork = new JunoNetwork(netInfo.UniqueNetworkId);

            pulseNetwork.Account = netInfo.Account;
            pulseNetwork.NetworkType = GetPulseNetworkType(netInfo.MediaType);
            pulseNetwork.NetworkState = GetPulseNetworkState(netInfo.ConnectionState);
            pulseNetwork.NetworkStatus = GetPulseNetworkStatus(netInfo.ConnectionState);
            pulseNetwork.Is8021x = netInfo.Is8021x;
            pulseNetwork.IsRestrictedNetwork = netInfo.IsRestrictedNetwork;
            // Signal strength values are cast from int to uint here and back from uint to int in
            // the reverse Convert.
            pulseNetwork.SignalStrength = (uint)netInfo.SignalStrength;
            pulseNetwork.SignalStrengthBars = (uint)netInfo.SignalStrengthBars;
            pulseNetwork.SecurityType = netInfo.SecurityType;
            // The secure flag is 1 only when SecurityType is greater than 1: SecurityType 0 or 1
            // gives 0, and SecurityType 2 gives 1.
            pulseNetwork.NetworkSecure = (uint)(netInfo.SecurityType > 1 ? 1 : 0);
            // The preferred flag is 1 only for networks whose provider is PERSONAL, and 0 for
            // every other provider.
            pulseNetwork.NetworkPreferred = (uint)(netInfo.NetworkProvider == EnumProviderType.PERSONAL ? 1 : 0);
            pulseNetwork.NetworkProvider = netInfo.NetworkProvider;
            pulseNetwork.NetworkNumber = netInfo.NetworkNumber;
            // The raw ConnectionState is stored next to the derived NetworkState and
            // NetworkStatus, and UpdateConnectionState is then called with that same value.
            pulseNetwork.ConnectionState = netInfo.ConnectionState;
            pulseNetwork.UpdateConnectionState(netInfo.ConnectionState);
            // Falls back to NetworkName when DisplayName is null or empty, so a network without a
            // display name still has a name to show.
            pulseNetwork.DisplayName = String.IsNullOrEmpty(netInfo.DisplayName) ? netInfo.NetworkName : netInfo.DisplayName;

            return pulseNetwork;
        }

        /// <summary>
        /// Builds a CNetwork with the same UniqueNetworkId. The connection state is rebuilt from
        /// the Pulse state and status rather than from the stored ConnectionState. Media type,
        /// display name, NetworkSecure and NetworkPreferred are not assigned in this method.
        /// </summary>
        public static CNetwork Convert(JunoNetwork netInfo)
        {
            CNetwork network = new CNetwork(netInfo.UniqueNetworkId);
            network.ConnectionState = GetiPassConnectionState(netInfo.NetworkState, netInfo.NetworkStatus);
            network.Account = netInfo.Account;
            network.Is8021x = netInfo.Is8021x;
            network.IsRestrictedNetwork = netInfo.IsRestrictedNetwork;
            network.SignalStrength = (int)netInfo.SignalStrength;
            network.SignalStrengthBars = (int)netInfo.SignalStrengthBars;
            network.SecurityType = netInfo.SecurityType;
            network.NetworkProvider = netInfo.NetworkProvider;
            network.NetworkNumber = netInfo.NetworkNumber;

            return network;
    }
    }
}
