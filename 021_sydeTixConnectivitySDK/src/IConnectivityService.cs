/*
 * Declares the WCF service contract through which a client asks a connectivity service to list,
 * connect, disconnect and configure networks, manage accounts and credentials, share connections
 * and run diagnostics. Operations marked IsOneWay = true are sent without waiting for any reply,
 * so the call itself tells the caller nothing about their outcome. All other operations are
 * request-reply: the caller blocks until the service answers, and any out or ref arguments travel
 * back in that reply. The interface has no access modifier, so it is internal and only this
 * assembly can build proxies or hosts from it.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using sydeTix.Constants;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;

namespace sydeTix.ConnectivitySDK
{
    /// <summary>
    /// Namespace sets the XML namespace used in this contract's messages and metadata, and
    /// ConfigurationName is the name that client or service configuration must use for the
    /// contract; changing either breaks peers that still use the old value.
    /// </summary>
    [ServiceContract(Namespace = "http://sydeTix.WCFConnectivityService", ConfigurationName="sydeTix.ConnectivitySDK.IConnectivityService")]
    interface IConnectivityService
    {
        /// <summary>
        /// This is request-reply even though it returns void, because WCF carries the out argument
        /// back in the reply message; the caller blocks until the service has filled conEvt.
        /// </summary>
        [OperationContract]        
        void GetReportableNetworks(out CConnectivityEventArg conEvt);

        /// <summary>
        /// The caller sends the network, user, cookie and authentication method and continues at
        /// once; exceptions thrown by the service inside this operation do not come back to the
        /// caller.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void Connect(CNetwork oNetwork, CUserInfo userInfo, CCookieInfo cookieInfo, AuthenticationMethod authMethod);
        
        [OperationContract(IsOneWay = true)]
        void PauseAutoConnect(CNetwork oNetwork);

        [OperationContract(IsOneWay = true)]
        void ResumeAutoConnect();

        [OperationContract(IsOneWay = true)]
        void AutoConnect();

        [OperationContract(IsOneWay = true)]
        void ForceAutoConnect();

        [OperationContract(IsOneWay = true)]
        void Disconnect(CNetwork oNetwork, CCookieInfo cookieInfo);

        [OperationContract(IsOneWay = true)]
        void Cancel(CNetwork oNetwork, CCookieInfo cookieInfo);
        [OperationContract(IsOneWay = true)]
        void CancelNewAuthenticationMethodRequest(CNetwork oNetwork, CCookieInfo cookieInfo);

        [OperationContract(IsOneWay = true)]
        void AutoDisconnect();

        [OperationContract(IsOneWay = true)]
        void RequestEngineState();

        /// <summary>
        /// WCF sends the ref list to the service and assigns the list from the reply back to the
        /// caller's variable; the bool result is returned separately from the list's contents.
        /// </summary>
        [OperationContract]
        bool GetAvailableNetworks(ref List<CNetwork> availableNetworks);

        [OperationContract]
        bool ReprobeNetwork(string networkName, EnumMediaType mediaType);

        [OperationContract]
        bool GetConnectedNetworkList(ref List<CNetwork> connList);

        /// <summary>
        /// Because this call is one-way, it cannot report whether the credential was accepted;
        /// SetCampusNetworkCredential, by contrast, is request-reply and returns a bool.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SetCredential(CNetwork oNetwork, CUserInfo oCred);

        [OperationContract(IsOneWay = true)]
        void SetPresharedkey(string key, int index);

        [OperationContract(IsOneWay = true)]
        void SetUserConsent(bool userConsent);

        [OperationContract()]
        bool AllowPersonalWiFiNetworks();

        [OperationContract()]
        bool AllowAdhocWiFiNetworks();

        [OperationContract()]
        bool AllowNetworkRecommendation();

        /// <summary>
        /// This call is request-reply, so receiving any reply at all shows that the channel reached
        /// the service, whatever the returned value is.
        /// </summary>
        [OperationContract]
        bool KeepAlive();

        [OperationContract(IsOneWay = true)]
        void BrowserLoginTimeout(CNetwork oNetwork);

        [OperationContract]
        List<CAccountData> GetAdminAccounts(CCookieInfo cookie);

        [OperationContract]
        CAccountData GetAccount(string acctName, CCookieInfo cookie);

        [OperationContract]
        bool SaveAccount(CAccountData acctInfo, CCookieInfo cookie);

        [OperationContract]
        string GetDirectoryAccount(string directoryID, CCookieInfo  cookie);

        [OperationContract]
        string GetMasterAccountName(bool checkForACA,CCookieInfo  cookie);

        [OperationContract]
        bool GetFormattedCredentials(ref CAuthenticationInfo authInfo, CPopInfo popInfo);

        [OperationContract]
        CAuthenticationInfo GetEncryptedUserNamePassword(string AccName, CPopInfo popInfo);

        [OperationContract(IsOneWay = true)]
        void IncrementDialerCounter();

        [OperationContract]
        string GetUSID(bool bPOPiSeelEnabled);

        [OperationContract]
        string GetProfileId();

        [OperationContract]
        bool IsDialSupported();

        [OperationContract]
        bool IsDSLSupported();

        [OperationContract]
        bool IsMobileBroadbandSupported();

        [OperationContract(IsOneWay = true)]
        void ObtainDialerId();

        [OperationContract]
        bool IsDialerIdAvailable();

        /// <summary>
        /// The result comes back only through the ref argument, so the call blocks until the reply
        /// arrives even though it returns void.
        /// </summary>
        [OperationContract]
        void GetVenueDescription(ref string venueDescription);

        [OperationContract]
        bool ContinuePausedCampusConnection(EnumCampusNetworkConnectionPausedReason reason);

        /// <summary>
        /// IsOneWay = false is WCF's default, and writing it out changes nothing; the caller waits
        /// for the bool.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool SetCampusNetworkCredential(CNetwork network, CUserInfo oCred);

        [OperationContract(IsOneWay = false)]
        List<CClientPreference> GetWirelessPreferences();
        
        [OperationContract(IsOneWay = false)]
        Dictionary<EnumMediaType, bool> GetUserControlledMedia();

        [OperationContract(IsOneWay = false)]
        bool SetWirelessPreferences(List<CClientPreference> dClientPreferences);

        [OperationContract(IsOneWay = false)]
        EnumCampusNetworksPermissionLevel GetCampusNetworksPermissionLevel();

        /// <summary>
        /// The flag is both sent and returned: the caller's value goes to the service, and the
        /// value in the reply overwrites it alongside the returned account string.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        string GetCampusNetworkAccount(UniqueNetworkId networkID, ref bool bIsUsernameDomainRequired);

        /// <summary>
        /// The caller passes its own process id, so the service can tell apart several clients
        /// reporting their initialized state; the call is one-way, so no acknowledgement comes
        /// back.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SetClientInitializedState(int processId, bool initialized);

        [OperationContract(IsOneWay = true)]
        void CreateApplicationRecord(string xmlAppRecordString);

        [OperationContract(IsOneWay = true)]
        void CreateEvenAuditRecord(string xmlEventAuditRecordString);

        [OperationContract(IsOneWay = false)]
        List<CConnectionHistory> GetConnectionHistory();

        [OperationContract(IsOneWay = false)]
        CConnectionHistory GetCurrentSessionStats();

        [OperationContract(IsOneWay = true)]
        void CreateUserAcceptanceRecord(EnumUserAcceptanceSource source, EnumUserAccepted acceptype);

        [OperationContract(IsOneWay = true)]
        void ConnectToNetwork(string networkName);

        [OperationContract(IsOneWay = false)]
        String GetAllNetworksStr();

        [OperationContract(IsOneWay = false)]
        String GetAvailableProvisionedNetworksStr();

        [OperationContract(IsOneWay = false)]
        String TestCND(String verboseMode);

        [OperationContract(IsOneWay = false)]
        String TestServers(string parameters);

        [OperationContract(IsOneWay = false)]
        String TestAmIOn(String verboseMode);

        /// <summary>
        /// The bool and both out strings arrive in a single reply, so the caller gets the account
        /// name and the overridden format in one round trip.
        /// </summary>
        [OperationContract]
        bool GetAuthInfoByMedia(EnumMediaType mediaType, out string accountName, out string overriddenAuthFormat);

        [OperationContract]
        string GetSQMIdentity();

        [OperationContract(IsOneWay = false)]
        bool CreateSQMDialConnectionRecord(CSQMDialSessionParams sqmDialParams);

        [OperationContract]
        bool GetUsidflagByMedia(EnumMediaType mediaType, out bool usidReqd);

        [OperationContract(IsOneWay = true)]
        void SetUserResponse(string token, string serverMessage, EnumWlanInputRequestType InputRequestType);

        /// <summary>
        /// This is request-reply with no result, so the caller still blocks until the service has
        /// finished the operation or has faulted.
        /// </summary>
        [OperationContract]
        void DetectHotspotTetheredDevice();

        [OperationContract()]
        void CBLConnectionInit();

        [OperationContract]
        EnumSCError CreateSharedConnection(UniqueNetworkId targetNetwork);

        [OperationContract]
        EnumSCError StopSharedConnection();

        [OperationContract]
        void SaveSharedConnectionProfile(CSharedConnectionNetworkProfile profile);

        [OperationContract]
        CSharedConnectionNetworkProfile GetSharedConnectionProfile();

        [OperationContract]
        bool IsConnectionSharingEnabled();

        [OperationContract]
        bool IsInternetAvailable(bool useAmIOn);

        [OperationContract]
        CSoftTokenInfo GetInstalledSoftToken(string providerName, string tokenUserId);

        [OperationContract]
        List<string> GetConfigTokenProviderList();

        /// <summary>
        /// The account name comes back through the out argument, and the bool is the service's
        /// separate result.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool GetAccountNameForMBNetwork(String homeNetNumber, out String accountName);

        [OperationContract(IsOneWay = false)]
        EnumMBReturnCodes SetMBConnectionProfile(CApnInfo apnInfo);

        [OperationContract(IsOneWay = false)]
        bool IsTokenAuthenticationEnabled();

        /// <summary>
        /// The passcode is returned through the out argument, while the EnumTokenError value
        /// carries the outcome of the generation.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        EnumTokenError GeneratePasscode(string tokenId, string providerName, out string passcode);

        /// <summary>
        /// The test is one-way, so its results are not returned by this call, and
        /// CancelConnectionQualityTest is likewise sent without waiting for a reply.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void TestConnectionQuality();

        [OperationContract(IsOneWay = true)]
        void CancelConnectionQualityTest();

        /// <summary>
        /// Both this query and IsManualConnectionQualityTestEnabled wait for a bool from the
        /// service, so a caller can check each setting before starting a test.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool IsAutoConnectionQualityTestEnabled();

        [OperationContract(IsOneWay = false)]
        bool IsManualConnectionQualityTestEnabled();
    }
}
