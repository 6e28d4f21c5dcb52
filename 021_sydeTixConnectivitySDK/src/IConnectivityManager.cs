/*
 * Declares the public face of the connectivity SDK: subscription to connection and
 * connection-quality events through Action callbacks, plus operations for connecting, auto-connect
 * control, accounts and credentials, diagnostics, tokens, mobile broadband and connection sharing.
 * Most members share a name with an operation on ConnectivityServiceClient, but several change the
 * shape of the call. Many return bool where the service operation is void, some use out where the
 * service uses ref, and SetClientInitializedState drops the process id.
 */
using System;
using System.Collections.Generic;

using sydeTix.ClientDefinitions;
using sydeTix.BasicStructs;
using sydeTix.Constants;

namespace sydeTix.ConnectivitySDK
{

    /// <summary>
    /// Public, unlike ConnectivityServiceClient and NetworkConnectionFactory, which are internal,
    /// so code outside the SDK works against this interface.
    /// </summary>
    public interface IConnectivityManager
    {
        /// <summary>
        /// To subscribe the connection updates
        /// </summary>
        void SubscribeConnectionUpdates(Action<CConnectivityEventArg> handler);

        /// <summary>
        /// To unsubscribe the connection updates
        /// </summary>
        void UnsubscribeConnectionUpdates(Action<CConnectivityEventArg> handler);

        /// <summary>
        /// A separate registration from connection updates, with its own argument type. Pair it
        /// with UnsubscribeConnectionQualityEvent, passing the same delegate.
        /// </summary>
        void SubscribeConnectionQualityEvent(Action<CConnectionQualityEventArg> handler);

        void UnsubscribeConnectionQualityEvent(Action<CConnectionQualityEventArg> handler);

        /// <summary>
        /// Returns bool, while the service client's Connect is void, so this value is produced by
        /// the implementing class and not by the service's Connect.
        /// </summary>
        bool Connect(CNetwork network, CUserInfo userInfo, CCookieInfo cookie, AuthenticationMethod authMethod);

        bool Disconnect(CNetwork network, CCookieInfo cookie);

        /// <summary>
        /// Cancels the connection in progress
        /// </summary>
        bool Cancel(CNetwork network, CCookieInfo cookie);

        bool CancelNewAuthenticationMethodRequest(CNetwork network, CCookieInfo cookie);

        /// <summary>
        /// Performs the Auto connect
        /// </summary>
        bool AutoConnect();

        bool ForceAutoConnect();

        /// <summary>
        /// Like Connect, the auto-connect controls here, and Disconnect and Cancel above, return
        /// bool over service operations that return void.
        /// </summary>
        bool PauseAutoConnect(CNetwork network);

        bool ResumeAutoConnect();

        bool AutoDisconnect();

        bool RequestEngineState();

        /// <summary>
        /// Uses out, whereas the service call uses ref, so callers need not create a list first; an
        /// implementation must assign networks before returning.
        /// </summary>
        bool GetAvailableNetworks(out List<CNetwork> networks);

        bool ReprobeNetwork(string networkName, EnumMediaType mediaType);

        bool SetCredential(CNetwork network, CUserInfo userInfo);

        bool SetPresharedkey(string key, int index);

        bool SetUserConsent(bool userConsent);

        bool AllowPersonalWiFiNetworks();

        bool AllowAdhocWiFiNetworks();

        bool AllowNetworkRecommendation();

        /// <summary>
        /// Gets the admin accounts
        /// </summary>
        List<CAccountData> GetAdminAccounts(CCookieInfo cookie);

        /// <summary>
        /// Gets a particular account
        /// </summary>
        CAccountData GetAccount(string acctName, CCookieInfo cookie);

        /// <summary>
        /// Saves an account
        /// </summary>
        bool SaveAccount(CAccountData acctInfo, CCookieInfo cookie);

        string GetDirectoryAccount(string directoryID, CCookieInfo cookie);

        string GetMasterAccountName(bool checkForACA, CCookieInfo cookie);

        /// <summary>
        /// Keeps ref, matching the service, so authInfo is both input and output.
        /// </summary>
        bool GetFormattedCredentials(ref CAuthenticationInfo authInfo, CPopInfo popInfo);

        CAuthenticationInfo GetEncryptedUserNamePassword(string acctName, CPopInfo popInfo);

        void IncrementDialerCounter();

        string GetUSID(bool isPOPiSeelEnabled);

        string GetProfileId();

        bool IsDSLSupported();

        bool IsMobileBroadbandSupported();

        void ObtainDialerId();

        bool IsDialerIdAvailable();

        /// <summary>
        /// Uses out where the service passes the string by ref; the caller's initial value is not
        /// available to the implementation.
        /// </summary>
        void GetVenueDescription(out string venueDescription);

        /// <summary>
        /// Continues the paused campus network connection.
        /// </summary>
        bool ContinuePausedCampusConnection(EnumCampusNetworkConnectionPausedReason reason);

        /// <summary>
        /// Provides the credentials of the campus network
        /// </summary>
        bool SetCampusNetworkCredential(CNetwork network, CUserInfo userInfo);

        bool GetMediaManagementEnabled(EnumMediaType mediaType, out bool isEnabled, out bool allowModify);

        bool SetMediaManagementEnabled(EnumMediaType mediaType, bool isEnabled);

        EnumCampusNetworksPermissionLevel GetCampusNetworksPermissionLevel();

        /// <summary>
        /// The flag is out here but ref on the service, so callers get it back without supplying a
        /// starting value.
        /// </summary>
        string GetCampusNetworkAccount(UniqueNetworkId networkID, out bool isUsernameDomainRequired);

        /// <summary>
        /// Has no process id parameter, unlike the service operation, which requires one.
        /// </summary>
        void SetClientInitializedState(bool isInitialized);

        void CreateApplicationRecord(string xmlAppRecordString);

        void CreateEvenAuditRecord(string xmlEventAuditRecordString);

        List<CConnectionHistory> GetConnectionHistory();

        CConnectionHistory GetCurrentSessionStats();

        /// <summary>
        /// Returns bool, while the service's CreateUserAcceptanceRecord is void.
        /// </summary>
        bool CreateUserAcceptanceRecord(EnumUserAcceptanceSource source, EnumUserAccepted userAccepted);

        bool GetAuthInfoByMedia(EnumMediaType mediaType, out string accountName, out string overriddenAuthFormat);

        string GetSQMIdentity();

        bool CreateSQMDialConnectionRecord(CSQMDialSessionParams sqmdialparam);

        bool GetUsidflagByMedia(EnumMediaType mediaType, out bool usidReqd);

        void DetectHotspotTetheredDevice();

        bool IsInternetAvailable(bool useAmIOn);

        void ConnectToNetwork(string networkName);

        string GetAllNetworksStr();

        string GetAvailableProvisionedNetworksStr();

        string TestCND(string verboseMode);

        string TestAmIOn(string verboseMode);

        string TestServers(string parameters);

        /// <summary>
        /// Returns bool, while the service's SetUserResponse is void.
        /// </summary>
        bool SetUserResponse(string token, string serverMessage, EnumWlanInputRequestType inputRequestType);

        CSoftTokenInfo GetInstalledSoftToken(string providerName, string tokenUserId);

        List<string> GetConfigTokenProviderList();

        /// <summary>
        /// Same shape as the service call: the passcode comes back through out, and the error enum
        /// is the return value.
        /// </summary>
        EnumTokenError GeneratePasscode(string tokenId, string providerName, out string passcode);

        bool IsTokenAuthenticationEnabled();

        bool GetAccountNameForMBNetwork(string homeNetNumber, out string accountName);

        EnumMBReturnCodes SetMBConnectionProfile(CApnInfo apnInfo);

		bool IsDialSupported();

        /// <summary>
        /// Void, like the service operation; any quality result is not returned by this call.
        /// </summary>
        void TestConnectionQuality();

        void CancelConnectionQualityTest();

        bool IsAutoConnectionQualityTestEnabled();

        bool IsManualConnectionQualityTestEnabled();

        /// <summary>
        /// To stop the sharing 
        /// </summary>
        EnumSCError StopSharedConnection();

        /// <summary>
        /// To create a new sharing
        /// </summary>
        EnumSCError CreateSharedConnection(UniqueNetworkId targetNetwork);

        /// <summary>
        /// To save the Profile
        /// </summary>
        void SaveSharedConnectionProfile(CSharedConnectionNetworkProfile profile);

        /// <summary>
        /// To get the Profile
        /// </summary>
        CSharedConnectionNetworkProfile GetSharedConnectionProfile();

        /// <summary>
        /// To check if the sharing is enabled or not
        /// </summary>
        bool IsConnectionSharingEnabled();

        void CBLConnectionInit();
    }
}
