using System.Collections.Generic;
using sydeTix.Logger;
using sydeTix.AdapterCommon;
using sydeTix.EngineDefinitions;
using sydeTix.Constants;
using sydeTix.BasicStructs;
using sydeTix.Utils;
using sydeTix.NetworkServices;
using sydeTix.NetworkStructs;
using sydeTix.ConfigMgr;
using sydeTix.Authentication;
using sydeTix.MB;
using sydeTix.WiFi;
using sydeTix.RasAdapter;

namespace sydeTix.ConnectionsManager
{
    /// <summary>
    /// Client-facing request surface. Each method is forwarded to the engine asynchronously, so a
    /// return means the request was queued, not that it completed.
    /// </summary>
    public partial interface IConnectionsManager {
        /// <summary>
        /// Get available networks
        /// </summary>
        List<OpenMobileNetwork> GetAvailableNetworks();

        /// <summary>
        /// Start auto connect
        /// </summary>
        void AutoConnect();

        /// <summary>
        /// Start auto connect
        /// </summary>
        void ForceAutoConnect();

        /// <summary>
        /// Stop auto connect
        /// </summary>
        void AutoDisconnect();

        /// <summary>
        /// Connect
        /// </summary>
        void Connect(OpenMobileNetwork netInfo, AuthenticationMethod authMethod);
        
        /// <summary>
        /// EmptyCredentialsAutoconnect
        /// </summary>
        void EmptyCredentialsAutoconnect(OpenMobileNetwork network, string accountName,
                             AuthenticationMethod authMethod, ConnectionFailure emptyCredentialsFailure);

        /// <summary>
        /// Pause auto connect
        /// </summary>
        void PauseAutoConnect(OpenMobileNetwork network);

        /// <summary>
        /// Resume auto connect
        /// </summary>
        void ResumeAutoConnect();

        /// <summary>
        /// Connect
        /// </summary>
        void Connect(UniqueNetworkId uniqueNetworkId, AuthenticationMethod authMethod);

        /// <summary>
        /// Disconnect
        /// </summary>
        void Disconnect(UniqueNetworkId uniqueNetworkId);

        /// <summary>
        /// Cancel connect
        /// </summary>
        void CancelConnect(UniqueNetworkId uniqueNetworkId);

        /// <summary>
        /// CancelNewAuthenticationMethodRequest
        /// </summary>
        void CancelNewAuthenticationMethodRequest(UniqueNetworkId uniqueNetworkId);

        /// <summary>
        /// Remove hot network
        /// </summary>
        void RemoveHotNetwork(UniqueNetworkId uniqueNetworkId);

        /// <summary>
        /// NewCredentialsProvided
        /// </summary>	
        void NewCredentialsProvided(UniqueNetworkId uniqueNetworkId);

        /// <summary>
        /// WiFiNetworkKeyProvided
        /// </summary>		
        void WiFiNetworkKeyProvided(string key, int keyIndex);

        /// <summary>
        /// UserConsentProvided
        /// </summary>	 	
        void UserConsentProvided(bool userConsent);

        /// <summary>
        /// NetworkProfileProvided
        /// </summary>		
        void NetworkProfileProvided();

        /// <summary>
        /// UserInputProvided
        /// </summary>		
        void UserInputProvided(string response, string serverMessage, bool IsUserResponse,
                               EnumWlanInputRequestType InputRequestType);

        /// <summary>
        /// TestConnectionQuality
        /// </summary>		
        void TestConnectionQuality();

        void CancelConnectionQualityTest();

    }
}
