using System;
using System.Collections.Generic;
using System.ServiceModel;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using sydeTix.ConnectivityAPI;
using sydeTix.ConnectivitySDK;
using sydeTix.ConnectivityTranslation;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.TranslationBase;

namespace sydeTix.WCFConnectivityService
{
    /// <summary>
    /// The engine's connectivity service: the connectivity SDK's contract answered by the
    /// connectivity API (020), its data translated by 022 in both directions. One instance per
    /// client session.
    /// </summary>
    [ServiceBehavior(Name = "ConnectivityService", Namespace = "http://sydeTix.WCFConnectivityService",
        ConcurrencyMode = ConcurrencyMode.Reentrant, InstanceContextMode = InstanceContextMode.PerSession,
        UseSynchronizationContext = false)]
    public class ConnectivityService : IConnectivityService
    {
        private static readonly EventTranslator _eventTranslator = new EventTranslator();
        private readonly ConnectivityUtility _connectivityAPI = new ConnectivityUtility();

        static ConnectivityService()
        {
            EventTranslatorTask.Instance.RegisterTranslator(_eventTranslator);
        }

        public void GetReportableNetworks(out CConnectivityEventArg conEvt)
        {
            ConnectivityEventArg engineEvent;
            _connectivityAPI.GetReportableNetworks(out engineEvent);
            conEvt = engineEvent == null ? null : _eventTranslator.Convert(engineEvent);
        }

        public void Connect(CNetwork oNetwork, CUserInfo userInfo, CCookieInfo cookieInfo, AuthenticationMethod authMethod)
        {
            _connectivityAPI.Connect(Translate2EngineData.Convert(oNetwork), Translate2EngineData.Convert(userInfo), Translate2EngineData.Convert(cookieInfo), authMethod);
        }

        public void PauseAutoConnect(CNetwork oNetwork)
        {
            _connectivityAPI.PauseAutoConnect(Translate2EngineData.Convert(oNetwork));
        }

        public void ResumeAutoConnect()
        {
            _connectivityAPI.ResumeAutoConnect();
        }

        public void AutoConnect()
        {
            _connectivityAPI.AutoConnect();
        }

        public void ForceAutoConnect()
        {
            _connectivityAPI.ForceAutoConnect();
        }

        public void Disconnect(CNetwork oNetwork, CCookieInfo cookieInfo)
        {
            _connectivityAPI.Disconnect(Translate2EngineData.Convert(oNetwork), Translate2EngineData.Convert(cookieInfo));
        }

        public void Cancel(CNetwork oNetwork, CCookieInfo cookieInfo)
        {
            _connectivityAPI.Cancel(Translate2EngineData.Convert(oNetwork), Translate2EngineData.Convert(cookieInfo));
        }

        public void CancelNewAuthenticationMethodRequest(CNetwork oNetwork, CCookieInfo cookieInfo)
        {
            _connectivityAPI.CancelNewAuthenticationMethodRequest(Translate2EngineData.Convert(oNetwork), Translate2EngineData.Convert(cookieInfo));
        }

        public void AutoDisconnect()
        {
            _connectivityAPI.AutoDisconnect();
        }

        public void RequestEngineState()
        {
            _connectivityAPI.RequestEngineState();
        }

        public bool GetAvailableNetworks(ref List<CNetwork> availableNetworks)
        {
            var engineNetworks = new List<OpenMobileNetwork>();
            bool found = _connectivityAPI.GetAvailableNetworks(ref engineNetworks);
            availableNetworks = Translate2ClientContract.Convert(engineNetworks);
            return found;
        }

        public bool ReprobeNetwork(string networkName, EnumMediaType mediaType)
        {
            return _connectivityAPI.ReprobeNetwork(networkName, mediaType);
        }

        public bool GetConnectedNetworkList(ref List<CNetwork> connList)
        {
            var engineNetworks = new List<OpenMobileNetwork>();
            bool found = _connectivityAPI.GetConnectedNetworkList(ref engineNetworks);
            connList = Translate2ClientContract.Convert(engineNetworks);
            return found;
        }

        public void SetCredential(CNetwork oNetwork, CUserInfo oCred)
        {
            _connectivityAPI.SetCredential(Translate2EngineData.Convert(oNetwork), Translate2EngineData.Convert(oCred));
        }

        public void SetPresharedkey(string key, int index)
        {
            _connectivityAPI.SetPresharedkey(key, index);
        }

        public void SetUserConsent(bool userConsent)
        {
            _connectivityAPI.SetUserConsent(userConsent);
        }

        public bool AllowPersonalWiFiNetworks()
        {
            return _connectivityAPI.AllowPersonalWiFiNetworks();
        }

        public bool AllowAdhocWiFiNetworks()
        {
            return _connectivityAPI.AllowAdhocWiFiNetworks();
        }

        public bool AllowNetworkRecommendation()
        {
            return _connectivityAPI.AllowNetworkRecommendation();
        }

        public bool KeepAlive()
        {
            return _connectivityAPI.KeepAlive();
        }

        public void BrowserLoginTimeout(CNetwork oNetwork)
        {
            _connectivityAPI.BrowserLoginTimeout(Translate2EngineData.Convert(oNetwork));
        }

        public List<CAccountData> GetAdminAccounts(CCookieInfo cookie)
        {
            return Translate2ClientContract.Convert(_connectivityAPI.GetAdminAccounts(Translate2EngineData.Convert(cookie)));
        }

        public CAccountData GetAccount(string acctName, CCookieInfo cookie)
        {
            return Translate2ClientContract.Convert(_connectivityAPI.GetAccount(acctName, Translate2EngineData.Convert(cookie)));
        }

        public bool SaveAccount(CAccountData acctInfo, CCookieInfo cookie)
        {
            return _connectivityAPI.SaveAccount(Translate2EngineData.Convert(acctInfo), Translate2EngineData.Convert(cookie));
        }

        public string GetDirectoryAccount(string directoryID, CCookieInfo cookie)
        {
            return _connectivityAPI.GetDirectoryAccount(directoryID, Translate2EngineData.Convert(cookie));
        }

        public string GetMasterAccountName(bool checkForACA, CCookieInfo cookie)
        {
            return _connectivityAPI.GetMasterAccountName(checkForACA, Translate2EngineData.Convert(cookie));
        }

        public bool GetFormattedCredentials(ref CAuthenticationInfo authInfo, CPopInfo popInfo)
        {
            AuthenticationInfo engineAuthInfo = Translate2EngineData.Convert(authInfo);
            bool formatted = _connectivityAPI.GetFormattedCredentials(ref engineAuthInfo, Translate2EngineData.Convert(popInfo));
            authInfo = Translate2ClientContract.Convert(engineAuthInfo);
            return formatted;
        }

        public CAuthenticationInfo GetEncryptedUserNamePassword(string AccName, CPopInfo popInfo)
        {
            return Translate2ClientContract.Convert(_connectivityAPI.GetEncryptedUserNamePassword(AccName, Translate2EngineData.Convert(popInfo)));
        }

        public void IncrementDialerCounter()
        {
            _connectivityAPI.IncrementDialerCounter();
        }

        public string GetUSID(bool bPOPiSeelEnabled)
        {
            return _connectivityAPI.GetUSID(bPOPiSeelEnabled);
        }

        public string GetProfileId()
        {
            return _connectivityAPI.GetProfileId();
        }

        public bool IsDialSupported()
        {
            return _connectivityAPI.IsDialSupported();
        }

        public bool IsDSLSupported()
        {
            return _connectivityAPI.IsDSLSupported();
        }

        public bool IsMobileBroadbandSupported()
        {
            return _connectivityAPI.IsMobileBroadbandSupported();
        }

        public void ObtainDialerId()
        {
            _connectivityAPI.ObtainDialerId();
        }

        public bool IsDialerIdAvailable()
        {
            return _connectivityAPI.IsDialerIdAvailable();
        }

        public void GetVenueDescription(ref string venueDescription)
        {
            _connectivityAPI.GetVenueDescription(ref venueDescription);
        }

        public bool ContinuePausedCampusConnection(EnumCampusNetworkConnectionPausedReason reason)
        {
            _connectivityAPI.ContinuePausedCampusConnection(reason);
            return true;
        }

        /// <summary>
        /// The campus network's new credentials are handed to the connections manager as any
        /// network's are.
        /// </summary>
        public bool SetCampusNetworkCredential(CNetwork network, CUserInfo oCred)
        {
            SetCredential(network, oCred);
            return true;
        }

        public List<CClientPreference> GetWirelessPreferences()
        {
            List<ClientPreference> preferences = _connectivityAPI.GetWirelessPreferences();
            return preferences == null ? null : preferences.ConvertAll(Translate2ClientContract.Convert);
        }

        public Dictionary<EnumMediaType, bool> GetUserControlledMedia()
        {
            return _connectivityAPI.GetUserControlledMedia();
        }

        public bool SetWirelessPreferences(List<CClientPreference> dClientPreferences)
        {
            return _connectivityAPI.SetWirelessPreferences(dClientPreferences == null ? null : dClientPreferences.ConvertAll(Translate2EngineData.Convert));
        }

        public EnumCampusNetworksPermissionLevel GetCampusNetworksPermissionLevel()
        {
            return _connectivityAPI.GetCampusNetworksPermissionLevel();
        }

        public string GetCampusNetworkAccount(UniqueNetworkId networkID, ref bool bIsUsernameDomainRequired)
        {
            return _connectivityAPI.GetCampusNetworkAccount(networkID, ref bIsUsernameDomainRequired);
        }

        public void SetClientInitializedState(int processId, bool initialized)
        {
            _connectivityAPI.SetClientInitializedState(processId, initialized);
        }

        public void CreateApplicationRecord(string xmlAppRecordString)
        {
            _connectivityAPI.CreateApplicationRecord(xmlAppRecordString);
        }

        public void CreateEvenAuditRecord(string xmlEventAuditRecordString)
        {
            _connectivityAPI.CreateEvenAuditRecord(xmlEventAuditRecordString);
        }

        public List<CConnectionHistory> GetConnectionHistory()
        {
            List<ConnectionHistory> history = _connectivityAPI.GetConnectionHistory();
            return history == null ? null : history.ConvertAll(Translate2ClientContract.Convert);
        }

        public CConnectionHistory GetCurrentSessionStats()
        {
            return Translate2ClientContract.Convert(_connectivityAPI.GetCurrentSessionStats());
        }

        public void CreateUserAcceptanceRecord(EnumUserAcceptanceSource source, EnumUserAccepted acceptype)
        {
            _connectivityAPI.CreateUserAcceptanceRecord(source, acceptype);
        }

        public void ConnectToNetwork(string networkName)
        {
            _connectivityAPI.ConnectToNetwork(networkName);
        }

        public string GetAllNetworksStr()
        {
            return _connectivityAPI.GetAllNetworksStr();
        }

        public string GetAvailableProvisionedNetworksStr()
        {
            return _connectivityAPI.GetAvailableProvisionedNetworksStr();
        }

        public string TestCND(string verboseMode)
        {
            return _connectivityAPI.TestCND(verboseMode);
        }

        public string TestServers(string parameters)
        {
            return _connectivityAPI.TestServers(parameters);
        }

        public string TestAmIOn(string verboseMode)
        {
            return _connectivityAPI.TestAmIOn(verboseMode);
        }

        public bool GetAuthInfoByMedia(EnumMediaType mediaType, out string accountName, out string overriddenAuthFormat)
        {
            return _connectivityAPI.GetAuthInfoByMedia(mediaType, out accountName, out overriddenAuthFormat);
        }

        public string GetSQMIdentity()
        {
            return _connectivityAPI.GetSQMIdentity();
        }

        public bool CreateSQMDialConnectionRecord(CSQMDialSessionParams sqmDialParams)
        {
            return _connectivityAPI.CreateSQMDialConnectionRecord(Translate2EngineData.Convert(sqmDialParams));
        }

        public bool GetUsidflagByMedia(EnumMediaType mediaType, out bool usidReqd)
        {
            return _connectivityAPI.GetUsidflagByMedia(mediaType, out usidReqd);
        }

        public void SetUserResponse(string token, string serverMessage, EnumWlanInputRequestType InputRequestType)
        {
            _connectivityAPI.SetUserResponse(token, serverMessage, InputRequestType);
        }

        public void DetectHotspotTetheredDevice()
        {
            _connectivityAPI.DetectHotspotTetheredDevice();
        }

        public void CBLConnectionInit()
        {
            _connectivityAPI.CBLConnectionInit();
        }

        public EnumSCError CreateSharedConnection(UniqueNetworkId targetNetwork)
        {
            return _connectivityAPI.CreateSharedConnection(targetNetwork);
        }

        public EnumSCError StopSharedConnection()
        {
            return _connectivityAPI.StopSharedConnection();
        }

        public void SaveSharedConnectionProfile(CSharedConnectionNetworkProfile profile)
        {
            _connectivityAPI.SaveSharedConnectionProfile(Translate2EngineData.Convert(profile));
        }

        public CSharedConnectionNetworkProfile GetSharedConnectionProfile()
        {
            return Translate2ClientContract.Convert(_connectivityAPI.GetSharedConnectionProfile());
        }

        public bool IsConnectionSharingEnabled()
        {
            return _connectivityAPI.IsConnectionSharingEnabled();
        }

        public bool IsInternetAvailable(bool useAmIOn)
        {
            return _connectivityAPI.IsInternetAvailable(useAmIOn);
        }

        public CSoftTokenInfo GetInstalledSoftToken(string providerName, string tokenUserId)
        {
            return Translate2ClientContract.Convert(_connectivityAPI.GetInstalledSoftToken(providerName, tokenUserId));
        }

        public List<string> GetConfigTokenProviderList()
        {
            return _connectivityAPI.GetConfigTokenProviderList();
        }

        public bool GetAccountNameForMBNetwork(String homeNetNumber, out String accountName)
        {
            return _connectivityAPI.GetAccountNameForMBNetwork(homeNetNumber, out accountName);
        }

        public EnumMBReturnCodes SetMBConnectionProfile(CApnInfo apnInfo)
        {
            return _connectivityAPI.SetMBConnectionProfile(Translate2EngineData.Convert(apnInfo));
        }

        public bool IsTokenAuthenticationEnabled()
        {
            return _connectivityAPI.IsTokenAuthenticationEnabled();
        }

        public EnumTokenError GeneratePasscode(string tokenId, string providerName, out string passcode)
        {
            return _connectivityAPI.GeneratePasscode(tokenId, providerName, out passcode);
        }

        public void TestConnectionQuality()
        {
            _connectivityAPI.TestConnectionQuality();
        }

        public void CancelConnectionQualityTest()
        {
            _connectivityAPI.CancelConnectionQualityTest();
        }

        public bool IsAutoConnectionQualityTestEnabled()
        {
            return _connectivityAPI.IsAutoConnectionQualityTestEnabled();
        }

        public bool IsManualConnectionQualityTestEnabled()
        {
            return _connectivityAPI.IsManualConnectionQualityTestEnabled();
        }
    }
}
