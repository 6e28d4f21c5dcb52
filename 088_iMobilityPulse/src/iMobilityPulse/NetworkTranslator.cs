using System;
using ConnectivitySDK;
using sydeTix.Base;
using sydeTix.Constants;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using iMobilityPulse;
using iPulseWrapper;

namespace iMobilityPulse
{
    class NetworkTranslator
    {
        public static PulseNetworkType GetPulseNetworkType(sydeTix.Constants.EnumMediaType mediaType)
        {
            switch (mediaType)
            {
                case EnumMediaType.enumMEDIATYPE_WIRELESS: return PulseNetworkType.PulseNetworkTypeWireless;
                case EnumMediaType.enumMEDIATYPE_CELLULAR: return PulseNetworkType.PulseNetworkTypeMobileData;
                case EnumMediaType.enumMEDIATYPE_WIMAX: return PulseNetworkType.PulseNetworkTypeWiMax;
                case EnumMediaType.enumMEDIATYPE_DIALUP: return PulseNetworkType.PulseNetworkTypeDialup;
                case EnumMediaType.enumMEDIATYPE_WIRED: return PulseNetworkType.PulseNetworkTypeWired;
            }

            // Any media type not listed above falls back to wireless rather than failing.
            return PulseNetworkType.PulseNetworkTypeWireless;
        }

        public static EnumMediaType GetiPassMediaType(PulseNetworkType networkType)
        {
            switch (networkType)
            {
                case PulseNetworkType.PulseNetworkTypeWireless: return EnumMediaType.enumMEDIATYPE_WIRELESS;
                case PulseNetworkType.PulseNetworkTypeMobileData: return EnumMediaType.enumMEDIATYPE_CELLULAR;
                case PulseNetworkType.PulseNetworkTypeWiMax: return EnumMediaType.enumMEDIATYPE_WIMAX;
                case PulseNetworkType.PulseNetworkTypeDialup: return EnumMediaType.enumMEDIATYPE_DIALUP;
                case PulseNetworkType.PulseNetworkTypeWired: return EnumMediaType.enumMEDIATYPE_WIRED;
            }

            // Unlisted plugin types fall back to wireless, mirroring the forward mapping.
            return EnumMediaType.enumMEDIATYPE_WIRELESS;
        }

        /// <summary>
        /// Coarse state: only the listed connected and disconnect-side states are named; every
        /// other client state, including ones added later, reads as Connecting. The Error initial
        /// value is always overwritten by the default branch.
        /// </summary>
        public static PulseNetworkState GetPulseNetworkState(ConnectionState connectionState)
        {
            PulseNetworkState networkState=PulseNetworkState.PulseNetworkStateError;
            switch (connectionState)
            {
                case ConnectionState.CONNECTSTATE_CONNECTED:
                    networkState = PulseNetworkState.PulseNetworkStateConnected;
                    break;

                case ConnectionState.CONNECTSTATE_DISCONNECTED:
                    networkState = PulseNetworkState.PulseNetworkStateDisconnected;
                    break;

                case ConnectionState.CONNECTSTATE_DISCONNECTING:
                    networkState = PulseNetworkState.PulseNetworkStateDisconnecting;
                    break;

                case ConnectionState.CONNECTSTATE_LINKDISCONNECTING:
                    networkState = PulseNetworkState.PulseNetworkStateDisconnecting;
                    break;

                case ConnectionState.CONNECTSTATE_LOGGINGOFF:
                    networkState = PulseNetworkState.PulseNetworkStateDisconnecting;
                    break;

                case ConnectionState.CONNECTSTATE_LOGGEDOFF:
                    networkState = PulseNetworkState.PulseNetworkStateDisconnected;
                    break;

                default:
                    networkState = PulseNetworkState.PulseNetworkStateConnecting;
                    break;
            }

            return networkState;
        }

        /// <summary>
        /// Fine-grained status for the same state; CONNECTED, DISCONNECTED and unlisted states give
        /// None, so callers should read it together with the coarse state.
        /// </summary>
        public static PulseNetworkStatus GetPulseNetworkStatus(ConnectionState connectionState)
        {
            PulseNetworkStatus networkStatus =PulseNetworkStatus.PulseNetworkStatusNone;
            
            switch (connectionState)
            {
                case ConnectionState.CONNECTSTATE_LINKCONNECTING:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusLinkConnecting;
                    break;

                case ConnectionState.CONNECTSTATE_WAITINGFORUSERPERMISSION:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusWaitingForUserConsent;
                    break;

                case ConnectionState.CONNECTSTATE_WAITINGFORUSERKEY:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusWaitingForKey;
                    break;

                case ConnectionState.CONNECTSTATE_LINKSENSED:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusLinkSensed;
                    break;

                case ConnectionState.CONNECTSTATE_DETECTINGINTERNET:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusDetectingInternet;
                    break;

                case ConnectionState.CONNECTSTATE_LINKCONNECTED:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusLinkConnected;
                    break;

                case ConnectionState.CONNECTSTATE_AUTHENTICATING:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusAuthenticating;
                    break;

                case ConnectionState.CONNECTSTATE_REAUTHENTICATING:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusReauthenticating;
                    break;

                case ConnectionState.CONNECTSTATE_WAITINGFORCREDENTIALS:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusWaitingForCredentials;
                    break;

                case ConnectionState.CONNECTSTATE_DETECTINGVENUE:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusDetectingVenue;
                    break;

                case ConnectionState.CONNECTSTATE_LOGGINGOFF:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusLoggingOff;
                    break;

                case ConnectionState.CONNECTSTATE_LINKDISCONNECTING:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusLinkDisconnecting;
                    break;

                case ConnectionState.CONNECTSTATE_LOGGEDOFF:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusLoggedOff;
                    break;

                case ConnectionState.CONNECTSTATE_SUPPRESSED:
                    networkStatus = PulseNetworkStatus.PulseNetworkStatusSuppressed;
                    break;
            }

            return networkStatus;
        }

        /// <summary>
        /// Fills both halves from one input so the pair passed to GetiPassConnectionState stays
        /// consistent.
        /// </summary>
        public static void GetPulseNetworkCompleteState(ConnectionState connectionState, out PulseNetworkState networkState, out PulseNetworkStatus networkStatus)
        {
            networkState = GetPulseNetworkState(connectionState);
            networkStatus = GetPulseNetworkStatus(connectionState);
        }

        /// <summary>
        /// Rebuilds one client state from the plugin's state and status pair. Lossy:
        /// linkdisconnecting, loggingoff and loggedoff all map to a Disconnecting or Disconnected
        /// state, so they come back as DISCONNECTING or DISCONNECTED, not as the original value.
        /// </summary>
        public static ConnectionState GetiPassConnectionState(PulseNetworkState networkState, PulseNetworkStatus networkStatus)
        {
            ConnectionState state = ConnectionState.CONNECTSTATE_DISCONNECTED;
            switch (networkState)
            {
                case PulseNetworkState.PulseNetworkStateConnected: 
                    state = ConnectionState.CONNECTSTATE_CONNECTED; 
                    break;
                case PulseNetworkState.PulseNetworkStateDisconnected: 
                    state = ConnectionState.CONNECTSTATE_DISCONNECTED;
                    break;
                case PulseNetworkState.PulseNetworkStateDisconnecting:
                    state = ConnectionState.CONNECTSTATE_DISCONNECTING; 
                    break;
                default:
                    // Only when the state is neither connected, disconnected nor disconnecting
                    // does the finer status decide the result, which is how connecting-phase
                    // detail survives the round trip.
                    state = GetiPassConnectionState(networkStatus);
                    break;
            }
            return state;
        }

        /// <summary>
        /// Status None and any unlisted status give DISCONNECTED.
        /// </summary>
        private static ConnectionState GetiPassConnectionState(PulseNetworkStatus networkStatus)
        {
            ConnectionState state = ConnectionState.CONNECTSTATE_DISCONNECTED;
            switch (networkStatus)
            {
                case PulseNetworkStatus.PulseNetworkStatusLinkConnecting: 
                    state = ConnectionState.CONNECTSTATE_LINKCONNECTING; 
                    break;
                case PulseNetworkStatus.PulseNetworkStatusWaitingForUserConsent: 
                    state = ConnectionState.CONNECTSTATE_WAITINGFORUSERPERMISSION;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusWaitingForKey: 
                    state = ConnectionState.CONNECTSTATE_WAITINGFORUSERKEY;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusLinkSensed:
                    state = ConnectionState.CONNECTSTATE_LINKSENSED;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusDetectingInternet: 
                    state = ConnectionState.CONNECTSTATE_DETECTINGINTERNET; 
                    break;
                case PulseNetworkStatus.PulseNetworkStatusLinkConnected: 
                    state = ConnectionState.CONNECTSTATE_LINKCONNECTED;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusAuthenticating:
                    state = ConnectionState.CONNECTSTATE_AUTHENTICATING;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusReauthenticating:
                    state = ConnectionState.CONNECTSTATE_REAUTHENTICATING;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusWaitingForCredentials:
                    state = ConnectionState.CONNECTSTATE_WAITINGFORCREDENTIALS;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusDetectingVenue:
                    state = ConnectionState.CONNECTSTATE_DETECTINGVENUE;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusLoggingOff:
                    state = ConnectionState.CONNECTSTATE_LOGGINGOFF;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusLinkDisconnecting:
                    state = ConnectionState.CONNECTSTATE_LINKDISCONNECTING;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusLoggedOff:
                    state = ConnectionState.CONNECTSTATE_LOGGEDOFF;
                    break;
                case PulseNetworkStatus.PulseNetworkStatusSuppressed:
                    state=ConnectionState.CONNECTSTATE_SUPPRESSED  ;
                    break;
            }

            return state;
        }

        /// <summary>
        /// Builds the plugin's view of a client network. State and status both come from the single
        /// ConnectionState, and the raw value is kept as well.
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
            pulseNetwork.SignalStrength = netInfo.SignalStrength;
            pulseNetwork.SignalStrengthBars = netInfo.SignalStrengthBars;
            pulseNetwork.SecurityType = netInfo.SecurityType;
            // SecurityType values above 1 count as secure, so 0 and 1 both give NetworkSecure 0;
            // this flag is derived here and not copied back by the reverse Convert.
            pulseNetwork.NetworkSecure = (uint)(netInfo.SecurityType > 1 ? 1 : 0);
            // Only networks whose provider is the WiFi provider type are flagged preferred (1);
            // every other provider gives 0.
            pulseNetwork.NetworkPreferred = (uint)(netInfo.NetworkProvider == EnumProviderType.enumPROVIDERTYPE_WIFI ? 1 : 0);
            pulseNetwork.NetworkProvider = netInfo.NetworkProvider;
            pulseNetwork.NetworkNumber = netInfo.NetworkNumber;
            pulseNetwork.ConnectionState = netInfo.ConnectionState;
            // Called after ConnectionState is assigned on the line above, so the update sees the
            // same raw state that the state and status were derived from.
            pulseNetwork.UpdateConnectionState(netInfo.ConnectionState);
            // An empty or null DisplayName falls back to NetworkName, so the plugin always sees
            // some label when either is set.
            pulseNetwork.DisplayName = String.IsNullOrEmpty(netInfo.DisplayName) ? netInfo.NetworkName : netInfo.DisplayName;

            return pulseNetwork;
        }

        /// <summary>
        /// Reverse copy carries fewer fields: display name, media type, secure and preferred flags
        /// are not written to the client network.
        /// </summary>
        public static CNetwork Convert(JunoNetwork netInfo)
        {
            CNetwork network = new CNetwork(netInfo.UniqueNetworkId);
            // State is recomputed from NetworkState and NetworkStatus, not copied from the
            // plugin's stored ConnectionState.
            network.ConnectionState = GetiPassConnectionState(netInfo.NetworkState, netInfo.NetworkStatus);
            network.Account = netInfo.Account;
            network.Is8021x = netInfo.Is8021x;
            network.IsRestrictedNetwork = netInfo.IsRestrictedNetwork;
            network.SignalStrength = netInfo.SignalStrength;
            network.SignalStrengthBars = netInfo.SignalStrengthBars;
            network.SecurityType = netInfo.SecurityType;
            network.NetworkProvider = netInfo.NetworkProvider;
            network.NetworkNumber = netInfo.NetworkNumber;

            return network;
    }
    }
}
