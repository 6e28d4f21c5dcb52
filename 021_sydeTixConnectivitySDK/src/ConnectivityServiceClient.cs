/*
 * Implements the IConnectivityService contract on the client side by deriving from WCF's
 * ClientBase and forwarding each method, one to one, to the typed channel that ClientBase exposes.
 * No method adds logic. Arguments go to the service as given, and return values and ref or out
 * results come back unchanged. Any transport or service fault reaches the caller uncaught.
 * NetworkConnectionFactory builds instances of this class, using either the default configuration
 * or an explicit binding and address, and its KeepAlive is the one place shown that catches a
 * failure raised through this class.
 */
using System.Collections.Generic;
using System.ServiceModel;

using sydeTix.Constants;
using sydeTix.ClientDefinitions;
using sydeTix.BasicStructs;

namespace sydeTix.ConnectivitySDK
{
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these one-line forwarding methods instead
    /// of into them, so stepping from calling code goes straight past each wrapper.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    internal class ConnectivityServiceClient : ClientBase<IConnectivityService>, IConnectivityService
    {
        /// <summary>
        /// Uses the endpoint configured for IConnectivityService in the application configuration;
        /// WCF throws InvalidOperationException if there is none, or more than one, to choose from.
        /// NetworkConnectionFactory's parameterless CreateProxyObject calls this overload.
        /// </summary>
        public ConnectivityServiceClient() : base()
        {
        }

        /// <summary>
        /// Picks a named endpoint element from configuration; the next two overloads also take an
        /// address that replaces the configured one.
        /// </summary>
        public ConnectivityServiceClient(string endpointConfigurationName) : base(endpointConfigurationName)
        {
        }

        /// <summary>
        /// Same as the overload below, but with the address given as a string instead of an
        /// EndpointAddress.
        /// </summary>
        public ConnectivityServiceClient(string endpointConfigurationName, string remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        public ConnectivityServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// Needs no configuration file at all. NetworkConnectionFactory's two-argument
        /// CreateProxyObject calls this overload.
        /// </summary>
        public ConnectivityServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public void Connect(CNetwork oNetwork, CUserInfo userInfo, CCookieInfo cookieInfo, AuthenticationMethod authMethod)
        {
            // Channel is ClientBase's typed proxy. Like every wrapper here, this call adds no
            // handling, so a fault raised by the service or the transport surfaces as an exception
            // in the caller.
            this.Channel.Connect(oNetwork, userInfo, cookieInfo, authMethod);
        }

        public void PauseAutoConnect(CNetwork oNetwork)
        {
            // Takes the network to pause for, while ResumeAutoConnect takes no argument. This
            // client keeps no state between the two calls, so any pairing between them is not
            // tracked here.
            this.Channel.PauseAutoConnect(oNetwork);
        }

        public void ResumeAutoConnect()
        {
            this.Channel.ResumeAutoConnect();
        }

        public void AutoConnect()
        {
            this.Channel.AutoConnect();
        }

        public void ForceAutoConnect()
        {
            this.Channel.ForceAutoConnect();
        }

        public void Disconnect(CNetwork oNetwork, CCookieInfo cookieInfo)
        {
            // Disconnect, Cancel and CancelNewAuthenticationMethodRequest all take the same
            // network and cookie pair and pass both through unchanged.
            this.Channel.Disconnect(oNetwork, cookieInfo);
        }

        public void Cancel(CNetwork oNetwork, CCookieInfo cookieInfo)
        {
            this.Channel.Cancel(oNetwork, cookieInfo);
        }

        public void CancelNewAuthenticationMethodRequest(CNetwork oNetwork, CCookieInfo cookieInfo)
        {
            this.Channel.CancelNewAuthenticationMethodRequest(oNetwork, cookieInfo);
        }

        public void AutoDisconnect()
        {
            this.Channel.AutoDisconnect();
        }

        public void RequestEngineState()
        {
            this.Channel.RequestEngineState();
        }

        public bool GetAvailableNetworks(ref List<CNetwork> availableNetworks)
        {
            // With ref, WCF serializes the list passed in and replaces the caller's variable with
            // the list in the reply. After the call, the caller's reference can therefore point to
            // a different object. The bool is the service's own result.
            return this.Channel.GetAvailableNetworks(ref availableNetworks);
        }

        public void GetReportableNetworks(out CConnectivityEventArg conEvt)
        {
            // Nothing is sent for an out parameter. conEvt is assigned from the reply, and the
            // caller cannot use it if the call throws.
            this.Channel.GetReportableNetworks(out conEvt);
        }

        public bool GetConnectedNetworkList(ref List<CNetwork> connList)
        {
            // Same ref round trip as GetAvailableNetworks: the list sent in is replaced by the one
            // the service returns.
            return this.Channel.GetConnectedNetworkList(ref connList);
        }

        public void SetCredential(CNetwork oNetwork, CUserInfo oCred)
        {
            this.Channel.SetCredential(oNetwork, oCred);
        }

        public void SetPresharedkey(string key, int index)
        {
            // Key and index go to the service as given; nothing here checks the index range or the
            // key.
            this.Channel.SetPresharedkey(key, index);
        }

        public void SetUserConsent(bool userConsent)
        {
            this.Channel.SetUserConsent(userConsent);
        }

        public bool AllowPersonalWiFiNetworks()
        {
            return this.Channel.AllowPersonalWiFiNetworks();
        }

        public bool AllowAdhocWiFiNetworks()
        {
            return this.Channel.AllowAdhocWiFiNetworks();
        }

        public bool AllowNetworkRecommendation()
        {
            return this.Channel.AllowNetworkRecommendation();
        }

        public bool KeepAlive()
        {
            // NetworkConnectionFactory.KeepAlive invokes KeepAlive on its ServiceProxy. It resets
            // the proxy only when the call throws; a false answer is passed on without a reset.
            return this.Channel.KeepAlive();
        }

        public void BrowserLoginTimeout(CNetwork oNetwork)
        {
            this.Channel.BrowserLoginTimeout(oNetwork);
        }

        public List<CAccountData> GetAdminAccounts(CCookieInfo cookie)
        {
            // Cookie parameters on the account methods are forwarded untouched; this layer neither
            // reads nor refreshes them.
            return this.Channel.GetAdminAccounts(cookie);
        }

        public CAccountData GetAccount(string acctName, CCookieInfo cookie)
        {
            return this.Channel.GetAccount(acctName, cookie);
        }

        public bool SaveAccount(CAccountData acctInfo, CCookieInfo cookie)
        {
            return this.Channel.SaveAccount(acctInfo, cookie);
        }

        public string GetDirectoryAccount(string directoryID, CCookieInfo cookie)
        {
            return this.Channel.GetDirectoryAccount(directoryID, cookie);
        }

        public string GetMasterAccountName(bool checkForACA, CCookieInfo cookie)
        {
            return this.Channel.GetMasterAccountName(checkForACA, cookie);
        }

        public CAuthenticationInfo GetEncryptedUserNamePassword(string AccName, CPopInfo popInfo)
        {
            // Returns a new authentication object from the service, whereas
            // GetFormattedCredentials below sends authInfo by ref and replaces it with the
            // service's version.
            return this.Channel.GetEncryptedUserNamePassword(AccName, popInfo);
        }

        public bool GetFormattedCredentials(ref CAuthenticationInfo authInfo, CPopInfo popInfo)
        {
            return this.Channel.GetFormattedCredentials(ref authInfo, popInfo);
        }

        public void IncrementDialerCounter()
        {
            this.Channel.IncrementDialerCounter();
        }

        public string GetUSID(bool bPOPiSeelEnabled)
        {
            return this.Channel.GetUSID(bPOPiSeelEnabled);
        }

        public string GetProfileId()
        {
            return this.Channel.GetProfileId();
        }

        public bool IsDialSupported()
        {
            return this.Channel.IsDialSupported();
        }

        public bool IsDSLSupported()
        {
            return this.Channel.IsDSLSupported();
        }

        public bool IsMobileBroadbandSupported()
        {
            return this.Channel.IsMobileBroadbandSupported();
        }

        public void ObtainDialerId()
        {
            this.Channel.ObtainDialerId();
        }

        public bool IsDialerIdAvailable()
        {
            return this.Channel.IsDialerIdAvailable();
        }

        public void GetVenueDescription(ref string venueDescription)
        {
            // Void with a ref string: the result arrives only through venueDescription, which is
            // overwritten by the value in the reply.
            this.Channel.GetVenueDescription(ref venueDescription);
        }

        public bool ContinuePausedCampusConnection(EnumCampusNetworkConnectionPausedReason reason)
        {
            return this.Channel.ContinuePausedCampusConnection(reason);
        }

        public bool SetCampusNetworkCredential(CNetwork network, CUserInfo oCred)
        {
            return this.Channel.SetCampusNetworkCredential(network, oCred);
        }

        public Dictionary<EnumMediaType, bool> GetUserControlledMedia()
        {
            return this.Channel.GetUserControlledMedia();
        }

        public List<CClientPreference> GetWirelessPreferences()
        {
            return this.Channel.GetWirelessPreferences();
        }

        public bool SetWirelessPreferences(List<CClientPreference> dClientPreferences)
        {
            return this.Channel.SetWirelessPreferences(dClientPreferences);
        }

        public EnumCampusNetworksPermissionLevel GetCampusNetworksPermissionLevel()
        {
            return this.Channel.GetCampusNetworksPermissionLevel();
        }

        public string GetCampusNetworkAccount(UniqueNetworkId networkID, ref bool bIsUsernameDomainRequired)
        {
            // Returns the account name and also overwrites bIsUsernameDomainRequired, because ref
            // sends the flag out and brings back the service's value.
            return this.Channel.GetCampusNetworkAccount(networkID, ref bIsUsernameDomainRequired);
        }

        public void SetClientInitializedState(int processId, bool initialized)
        {
            // Takes an explicit processId. IConnectivityManager's SetClientInitializedState has no
            // such parameter, so an implementation of that interface has to supply one before
            // calling here.
            this.Channel.SetClientInitializedState(processId, initialized);
        }

        public void CreateApplicationRecord(string xmlAppRecordString)
        {
            // This method and CreateEvenAuditRecord take XML as plain text; no parsing or
            // validation happens in this class.
            this.Channel.CreateApplicationRecord(xmlAppRecordString);
        }

        public void CreateEvenAuditRecord(string xmlEventAuditRecordString)
        {
            this.Channel.CreateEvenAuditRecord(xmlEventAuditRecordString);
        }

        public List<CConnectionHistory> GetConnectionHistory()
        {
            return this.Channel.GetConnectionHistory();
        }

        public CConnectionHistory GetCurrentSessionStats()
        {
            return this.Channel.GetCurrentSessionStats();
        }

        public void ConnectToNetwork(string networkName)
        {
            this.Channel.ConnectToNetwork(networkName);
        }

        public string GetAllNetworksStr()
        {
            return this.Channel.GetAllNetworksStr();
        }

        public string GetAvailableProvisionedNetworksStr()
        {
            return this.Channel.GetAvailableProvisionedNetworksStr();
        }

        /// <summary>
        /// The diagnostic methods TestCND, TestServers and TestAmIOn take and return strings.
        /// verboseMode and parameters are forwarded as text without being parsed here.
        /// </summary>
        public string TestCND(string verboseMode)
        {
            return this.Channel.TestCND(verboseMode);
        }

        public string TestServers(string parameters)
        {
            return this.Channel.TestServers(parameters);
        }

        public string TestAmIOn(string verboseMode)
        {
            return this.Channel.TestAmIOn(verboseMode);
        }

        public void CreateUserAcceptanceRecord(EnumUserAcceptanceSource source, EnumUserAccepted acceptype)
        {
            this.Channel.CreateUserAcceptanceRecord(source, acceptype);
        }

        public bool GetAuthInfoByMedia(EnumMediaType mediaType, out string accountName, out string overriddenAuthFormat)
        {
            // Both out strings are filled from the reply, alongside the bool the service returns.
            return this.Channel.GetAuthInfoByMedia(mediaType, out accountName, out overriddenAuthFormat);
        }

        public string GetSQMIdentity()
        {
            return this.Channel.GetSQMIdentity();
        }

        public bool CreateSQMDialConnectionRecord(CSQMDialSessionParams sqmDialParams)
        {
            return this.Channel.CreateSQMDialConnectionRecord(sqmDialParams);
        }

        public bool GetUsidflagByMedia(EnumMediaType mediaType, out bool usidReqd)
        {
            return this.Channel.GetUsidflagByMedia(mediaType, out usidReqd);
        }

        public void SetUserResponse(string token, string serverMessage, EnumWlanInputRequestType InputRequestType)
        {
            // Void here. IConnectivityManager declares SetUserResponse as returning bool, so that
            // bool cannot come from this call.
            this.Channel.SetUserResponse(token, serverMessage, InputRequestType);
        }

        public void DetectHotspotTetheredDevice()
        {
            this.Channel.DetectHotspotTetheredDevice();
        }

        public void CBLConnectionInit()
        {
            this.Channel.CBLConnectionInit();
        }

        public EnumSCError CreateSharedConnection(UniqueNetworkId targetNetwork)
        {
            // The EnumSCError code is returned without being inspected. StopSharedConnection takes
            // no target network because it acts on whatever sharing the service has running.
            return this.Channel.CreateSharedConnection(targetNetwork);
        }

        public EnumSCError StopSharedConnection()
        {
            return this.Channel.StopSharedConnection();
        }

        public void SaveSharedConnectionProfile(CSharedConnectionNetworkProfile profile)
        {
            this.Channel.SaveSharedConnectionProfile(profile);
        }

        public CSharedConnectionNetworkProfile GetSharedConnectionProfile()
        {
            return this.Channel.GetSharedConnectionProfile();
        }

        public bool IsConnectionSharingEnabled()
        {
            return this.Channel.IsConnectionSharingEnabled();
        }

        public bool IsInternetAvailable(bool useAmIOn)
        {
            return this.Channel.IsInternetAvailable(useAmIOn);
        }

        public CSoftTokenInfo GetInstalledSoftToken(string providerName, string tokenUserId)
        {
            return this.Channel.GetInstalledSoftToken(providerName, tokenUserId);
        }

        public List<string> GetConfigTokenProviderList()
        {
            return this.Channel.GetConfigTokenProviderList();
        }

        public EnumTokenError GeneratePasscode(string tokenId, string providerName, out string passcode)
        {
            // passcode is filled from the reply. The EnumTokenError result is returned unchecked,
            // so handling an error code is left to the caller.
            return this.Channel.GeneratePasscode(tokenId, providerName, out passcode);
        }

        public bool GetAccountNameForMBNetwork(string homeNetNumber, out string accountName)
        {
            return this.Channel.GetAccountNameForMBNetwork(homeNetNumber, out accountName);
        }

        public EnumMBReturnCodes SetMBConnectionProfile(CApnInfo apnInfo)
        {
            // The EnumMBReturnCodes value is passed back as the service sent it; nothing here maps
            // it to success or failure.
            return this.Channel.SetMBConnectionProfile(apnInfo);
        }

        public bool IsTokenAuthenticationEnabled()
        {
            return this.Channel.IsTokenAuthenticationEnabled();
        }

        public bool ReprobeNetwork(string networkName, EnumMediaType mediaType)
        {
            // Identifies the network by name plus media type rather than by a CNetwork object,
            // unlike most network operations here.
            return this.Channel.ReprobeNetwork(networkName, mediaType);
        }

        public void TestConnectionQuality()
        {
            // TestConnectionQuality and CancelConnectionQualityTest return nothing, so any test
            // outcome must reach callers some other way. IConnectivityManager offers
            // SubscribeConnectionQualityEvent for CConnectionQualityEventArg callbacks.
            this.Channel.TestConnectionQuality();
        }

        public void CancelConnectionQualityTest()
        {
            this.Channel.CancelConnectionQualityTest();
        }

        public bool IsAutoConnectionQualityTestEnabled()
        {
            return this.Channel.IsAutoConnectionQualityTestEnabled();
        }

        public bool IsManualConnectionQualityTestEnabled()
        {
            return this.Channel.IsManualConnectionQualityTestEnabled();
        }
    }
}
