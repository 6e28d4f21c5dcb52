using System.Collections.Generic;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.MobilityService.Events;
using sydeTix.SQM.SQMRecorder;

namespace sydeTix.ConnectivityAPI
{
    /// <summary>
    /// Handler signature for connectivity events built from engine state changes.
    /// </summary>
    public delegate void EngineConnectionDelegate(ConnectivityEventArg args);

    /// <summary>
    /// Client-facing surface of the connectivity engine; the CookieInfo arguments scope calls to
    /// the caller's credentials.
    /// </summary>
    public interface IConnectivityUtility
    {
        #region Connection utility methods

        /// <summary>
        /// This method handles all the connect action i.e WiFi Connect, PortConnect, LaunchDial connect etc
        /// It routes the connect action based on the network it connects to
        /// </summary>

        void Connect( OpenMobileNetwork oNetwork, UserInfo userInfo, CookieInfo cookieInfo, AuthenticationMethod authMethod);
        
        /// <summary>
        /// This method handles all the disconnect action i.e WiFi Disconnect, PortDisconnect, LegacyNAI Disconnect etc
        /// It routes the disconnect action based on the network it disconnects to
        /// </summary> 
        void Disconnect(OpenMobileNetwork  oNetwork, CookieInfo cookieInfo);
        /// <summary>
        /// This method handles for cancel api calls during the connection
        /// </summary>
        void Cancel(OpenMobileNetwork oNetwork, CookieInfo cookieInfo);

        /// <summary>
        /// Cancels interactive logon request (to override prohibited method or prompt for a new method) for the specified OSDN server
        /// </summary>
        void CancelNewAuthenticationMethodRequest(OpenMobileNetwork oNetwork, CookieInfo cookieInfo);

        /// <summary>
        /// Attempts to automatically connect to the most optimal internet connection
        /// </summary>
        void AutoConnect();

        /// <summary>
        /// Forces AutoConnect. This method should ONLY be called by the SDK when using Sydetix.Connect() API.
        /// DO NOT call this method in regular situations.
        /// </summary>
        void ForceAutoConnect();

        /// <summary>
        /// Pause AutoConnect
        /// </summary>
        void PauseAutoConnect(OpenMobileNetwork network);
        /// <summary>
        /// Resume AutoConnect
        /// </summary>
        void ResumeAutoConnect();

        /// <summary>
        /// Disconnects automatically, disables Wi-Fi, deactivates dial etc.
        /// </summary>
        void AutoDisconnect();
        

        /// <summary>
        /// Asynchronous method, Engine will raise an Engine state change event when the state changes. 
        /// The list of the networks will be received as part of the engine event.
        /// </summary>
        void RequestEngineState();

        /// <summary>
        /// This method returns the list of networks that are List and Connect enabled.
        /// </summary>
        /// <param name="connList">Populated by the engine with all networks being listed. 
        /// The network can be anything those are List and Connect enabled.</param>
        bool GetAvailableNetworks(ref List<OpenMobileNetwork> connList);

        /// <summary>
        /// Force probe of network
        /// </summary>
        bool ReprobeNetwork(string networkName, EnumMediaType mediaType);

        /// <summary>
        /// This method returns the list of networks that are currently connected.
        /// </summary>
        /// <param name="connList">Populated by the engine with all networks being connected. 
        /// The network can be anything ,eg wifi, dial, dsl, isdn, lan, openmobile network etc.</param>
        bool GetConnectedNetworkList(ref List<OpenMobileNetwork> connList);
        /// <summary>
        /// This is a synchronous call, it returns connection event that are reportable
        /// </summary>
        /// <param name="conEvt">Populated by the API, contains the engine state of active/available networks</param>
        void GetReportableNetworks(out ConnectivityEventArg conEvt);

        /// <summary>
        /// This method sets user's credentials
        /// </summary>
        void SetCredential(OpenMobileNetwork oNetwork, UserInfo oCred);

        /// <summary>
        /// This method sets user's PreSharedkey
        /// </summary>
        void SetPresharedkey(string key, int index);

        /// <summary>
        /// This method uses CPC strings to determnine if the current user is authorized to setup
        /// campus WiFi networks, as well as what campus networks are allowed to be safe.
        /// </summary>
        void SetUserConsent(bool userConsent);
        
        /// <summary>
        /// Returns a list of configured account data's.
        /// </summary>
        List<AccountData> GetAdminAccounts(CookieInfo cookie);

        /// <summary>
        /// Returns the account information for the named account
        /// </summary>
        /// <param name="acctName">The name of the account that you want more information about</param>
        /// <returns> an AccountData object with the named account's information or null if the named accountid doesn't exist </returns>
        AccountData GetAccount(string acctName, CookieInfo cookie);

        /// <summary>
        /// This method will save the given account information to the registry
        /// </summary>
        /// <param name="acctInfo">The account that you would like the client to use (I.e. Subzero, GMSE, etc)</param>
        /// <returns>True if the operation was a success, false otherwise</returns>
        bool SaveAccount(AccountData acctInfo, CookieInfo cookie);

        /// <summary>
        /// This method will return the username for the Directory account 
        /// </summary>
        /// <param name="directoryID">DirectoryID for a Directory account</param>
        /// <param name="cookie">cookie to use the wifi credentials</param>
        string GetDirectoryAccount(string directoryID, CookieInfo cookie);

        /// <summary>
        /// Used to get the master account name
        /// </summary>
        /// <param name="checkForACA">Used to indicate whether or not to check and see if we should use 
        /// the ACA account</param>
        /// <returns>The name of the master account if no default account, otherwise will return the default account name</returns>
        string GetMasterAccountName(bool checkForACA, CookieInfo cookie);

        /// <summary>
        /// Used to get the account name to be used when connecting to the given campus network
        /// </summary>
        /// <param name="networkID">identifier of the campus network</param>
        /// <param name="bIsUsernameDomainRequired">used for returning whether or not username@domain is required</param>
        /// <returns>Returns the account name being used to connect to a given campus network</returns>
        string GetCampusNetworkAccount(UniqueNetworkId networkID, ref bool bIsUsernameDomainRequired);

        /// <summary>
        /// Returns true if personal WiFi networks are allowed
        /// </summary>
        bool AllowPersonalWiFiNetworks();

        /// <summary>
        /// Returns true if ad-hoc WiFi networks are allowed
        /// </summary>
        bool AllowAdhocWiFiNetworks();

        /// <summary>
        /// Returns true if user is allowed to accept enterpriseless network recommendations
        /// </summary>
        bool AllowNetworkRecommendation();

        /// <summary>
        /// Returns the user's permission level for campus networks.
        /// </summary>
        EnumCampusNetworksPermissionLevel GetCampusNetworksPermissionLevel();

        /// <summary>
        /// This method  able to connect to ACN and ANY and able to request a list of ACN once the customer is logged into ACN's 
        /// Can be called on a periodic manner or on demand based on the customers wishes of refreshing the list of ACN
        /// </summary>
        bool KeepAlive();

        /// <summary>
        /// We call this API when we get to know that the user is not interacting with the GUI for 60 seconds.
        /// </summary>
        void BrowserLoginTimeout(OpenMobileNetwork network);

      
        /// <summary>
        /// Fills authInfo in place with credentials formatted for the given POP; the result reports
        /// whether formatting succeeded, and authInfo should only be read when it is true.
        /// </summary>
        bool GetFormattedCredentials(ref AuthenticationInfo authInfo, PopInfo popInfo);
        /// <summary>
        /// Returns the user name and password for the named account in encrypted form for the given
        /// POP.
        /// </summary>
        AuthenticationInfo GetEncryptedUserNamePassword(string AccName, PopInfo popInfo);
        /// <summary>
        /// Bumps the dialer counter by one.
        /// </summary>
        void IncrementDialerCounter();

        /// <summary>
        /// The flag selects the POP mode the USID is produced for.
        /// </summary>
        string GetUSID(bool bPOPiSeelEnabled);

        /// <summary>
        /// Used to get the profile id for WiFi and Mobile DSL network profiles
        /// </summary>
        /// <returns>Returns a profileId string</returns>
        string GetProfileId();

        /// <summary>
        /// IsDialSupported()
        /// </summary>
        bool IsDialSupported();

        /// <summary>
        /// IsDSLSupported()
        /// </summary>
        bool IsDSLSupported();

        /// <summary>
        /// Returns true if mobile broadband is supported, alongside the dial and DSL checks.
        /// </summary>
        bool IsMobileBroadbandSupported();
        

        /// <summary>
        /// ObtainDialerId()
        /// </summary>
        void ObtainDialerId();

        /// <summary>
        /// IsDialerIdAvailable()
        /// </summary>
        bool IsDialerIdAvailable();

        /// <summary>
        /// Used to get the venue information discovered by the engine
        /// </summary>
        void GetVenueDescription(ref string venueDescription);

        /// <summary>
        /// Indicate to the engine that the paused campus network connection can be continued. This can be called in 3 situations:
        /// 1) To continue the user authentication to the Terms And Conditions network for TC acceptance
        /// 2) To continue the user authentication to the External Captive Portal (ECP) network for ECP authentication
        /// 3) To continue the background connection to the campus network after the client is closed.
        /// </summary>
        void ContinuePausedCampusConnection(EnumCampusNetworkConnectionPausedReason reason);

        /// <summary>
        /// Used to get a list of defined wireless network preferences
        /// </summary>
        /// <returns>Returns a list of client preferences on success</returns>
        List<ClientPreference> GetWirelessPreferences();

        /// <summary>
        /// Used to save a list of wireless network preferences
        /// </summary>
        /// <param name="clientPreferences">The client preferences to save</param>
        /// <returns>Returns true on success</returns>
        bool SetWirelessPreferences(List<ClientPreference> clientPreferences);

        /// <summary>
        /// Used to get a list of user controlled wireless networking media  and the state
        /// </summary>
        /// <returns>Returns a list of media and their current deactivated state on success</returns>
        Dictionary<EnumMediaType, bool> GetUserControlledMedia();


        /// <summary>
        /// Reports whether the client process with this process id has finished initializing;
        /// callers pass the same processId when setting the state true and false.
        /// </summary>
        void SetClientInitializedState(int processId, bool initialized);

        /// <summary>
        /// Use the application record enum to cast to an integer
        /// </summary>
        void CreateApplicationRecord(string xmlAppRecordString);

        /// <summary>
        /// Use the event audit enum to cast to an integer
        /// </summary> 
        void CreateEvenAuditRecord(string xmlEventAuditRecordString);

        /// <summary>
        /// Returns the recorded connection history entries.
        /// </summary>
        List<ConnectionHistory> GetConnectionHistory();

        /// <summary>
        /// Returns statistics for the current connection session only, not the full history.
        /// </summary>
        ConnectionHistory GetCurrentSessionStats();

        /// <summary>
        /// Send an event audit record with at user acceptance event
        /// Calling this API to set the phone to string format link since if OSDN or BJ is clicked from SV Portal weblink sydeTixConnect.mobile.General.linkValue=@1PHONE@We   
        /// </summary>
        void CreateUserAcceptanceRecord(EnumUserAcceptanceSource source, EnumUserAccepted acceptype);

        /// <summary>
        /// Used to query for the account name and AuthFormat of a media account
        /// </summary>
        /// <param name="accountName">used for returning the account name</param>
        /// <param name="overriddenAuthFormat">used for returning the overridden auth format</param>
        /// <returns>returns true if media account is valid</returns>
        bool GetAuthInfoByMedia(EnumMediaType mediaType, out string accountName, out string overriddenAuthFormat);

        /// <summary>
        /// Returns the identity attached to SQM records.
        /// </summary>
        string GetSQMIdentity();

        /// <summary>
        /// Writes an SQM record for a dial session; the result reports whether the record was
        /// created.
        /// </summary>
        bool CreateSQMDialConnectionRecord(SQMDialSessionParams sqmDialParams);

        /// <summary>
        /// usidReqd is only meaningful when the call returns true.
        /// </summary>
        bool GetUsidflagByMedia(EnumMediaType mediaType, out bool usidReqd);

        /// <summary>
        /// Passes the user's answer back to a pending WLAN input request; InputRequestType must
        /// match the request being answered.
        /// </summary>
        void SetUserResponse(string userResponse, string serverMessage, EnumWlanInputRequestType InputRequestType);

        /// <summary>
        /// Detects if the device is a tethered hotspot
        /// </summary>
        void DetectHotspotTetheredDevice();
        /// <summary>
        /// useAmIOn selects whether the AmIOn probe is used to decide if the internet is reachable.
        /// </summary>
        bool IsInternetAvailable(bool useAmIOn);

        /// <summary>
        /// Searches the installed token application list for the matching token provider name and 
        /// retrieves the token application information: If found, returns the slot # and 
        /// the state of the token application.
        /// This SoftToken API is not implemented in sydeTix Connect for BlackBerry
        /// </summary>
        /// <param name="providerName">The token application provider name</param>
        /// <param name="tokenUserId">The user id of the token</param>
        /// <returns>SoftTokenInfo containing the slot # and state and error code</returns>
        SoftTokenInfo GetInstalledSoftToken(string providerName, string tokenUserId);

        /// <summary>
        /// Gets the list of allowed token providers configured.
        /// </summary>
        List<string> GetConfigTokenProviderList();

        /// <summary>
        /// This method gets the tokencode tokenId/providerName using the default engine token implementation
        /// </summary>
        /// <param name="tokenId">The input token id</param>
        /// <param name="passcode">output - tokencode </param>
        /// <returns>error code</returns>
        EnumTokenError GeneratePasscode(string tokenId, string providerName, out string passcode);

        /// <summary>
        /// This method checks if OTP(one time password) authentication is enabled via Configserver
        /// </summary>
        /// <returns>true or false</returns>
        bool IsTokenAuthenticationEnabled();

        /// <summary>
        /// This method is a utility method to connect to the non-favorite default network when on a Open network with Ext Portal 
        /// This method first checks if there is an existing connection Profile for the given ssid and connects to it else it uses the configured enterpriseless credentials to connect to it .
        /// </summary>
        void ConnectToNetwork(string networkName);

        /// <summary>
        /// Gets all the networks from the given packages list
        /// </summary>
        string GetAllNetworksStr();

        /// <summary>
        /// Gets the packages list without the InstallRequired Media(Application type="IPC" cmmaction="retrieve" RetrieveID="MediaAvailabilityList"
        /// </summary>
        string GetAvailableProvisionedNetworksStr();

        /// <summary>
        /// Used to probe via WinInet/BJCP and captive portal detection.
        /// </summary>
        /// <param name="verboseMode">parameters to control the full or snaphot or list of urls</param>
        /// <returns>returns json String of the bjcp end results</returns>
        string TestCND(string verboseMode);

        /// <summary>
        /// Attempt to connect to Online Signup server.
        /// </summary>
        /// <param name="parameters">Type of server: OLS2 or AcnCapabilities or AcnHsp</param>
        /// <returns>The json String to indicate results of what happened when the client attempts to connect to OLS2 or other servers</returns>
        string TestServers(string parameters);

        /// <summary>
        /// Used to probe via WinInet/BJCP and captive portal detection, and println to file.
        /// </summary>
        /// <param name = "verboseMode">parameters to control the full or snaphot or list of urls</param>
        /// <returns>returns json String of the bjcp end results</returns>
        string TestAmIOn(string verboseMode);

        /// <summary>
        /// This method will determine the account name that will be used for the WAN network being targeted.
        /// This will basically determine where credentials are to come from.  Either from the BlueJeans or from the WAN
        /// settings.
        /// </summary>
        /// <param name="homeNetNumber">The WAN home network number for the targeted WAN network.</param>
        /// <param name="accountName">The readable account name</param>
        /// <returns>true if in BlueJeans</returns>
        bool GetAccountNameForMBNetwork(string homeNetNumber, out string accountName);

        /// <summary>
        /// Used to create a CM connection profile (Microsoft Connection Manager APN) for the selected APN for MNO in MB 4.0
        /// </summary>
        EnumMBReturnCodes SetMBConnectionProfile(ApnInfo apnInfo);

        /// <summary>
        /// Perform a connection quality test on the active connection if the last test was
        /// performed more than 5 mintues (configurable) before
        /// </summary>
        void TestConnectionQuality();

        /// <summary>
        /// Cancel the in-progress connection quality test. Calling this method when there is no 
        /// connection quality test in progress will be a no-op.
        /// </summary>
        void CancelConnectionQualityTest();

        /// <summary>
        /// Determine if the connection quality test is enabled for auto-connections
        /// </summary>
        bool IsAutoConnectionQualityTestEnabled();

        /// <summary>
        /// Determine if the connection quality test is enabled for manual connection quality test - test using mobility client UI and 
        /// not Web Consumer's native button.
        /// </summary>
        bool IsManualConnectionQualityTestEnabled();


        /// <summary>
        /// Used to Create a Shared Connection (Hosting or Tethering)
        /// This picks up the Shared Connection Profile from the profile database. 
        /// Create SoftAP object.  
        /// </summary>
        /// <returns>
        /// Enums.sc_error.wifi_shutdown if engine has received wifi_shutdown, or softAP is disabled.
        /// Enums.sc_error.torn_down if engine has received network torn_down event
        /// Enums.sc_error.bad_mode_feature if the profile has uninitialized features or status that the engine cannot understand
        /// Enums.sc_error.invalid_profile if a problem is encountered in the profile, like it is empty
        /// Enums.sc_error.api_call_error if the API call is made not, but the Shared Connection feature is not ON.
        /// Enums.sc_error.permission_denied if neither the SoftAP Class does not have permission to perform this feature
        /// Enums.sc_error.network_error if SoftAP object has encountered a network error when executing this API
        /// SharedConnectErrors.Success if when the feature has been enabled and the profile successfully sent
        /// Enums.sc_error.operation_refused if there is already an instance of the SoftAP Object running
        /// </returns>
        EnumSCError CreateSharedConnection(UniqueNetworkId targetNetwork);

        /// <summary>
        /// Used to Stop a Shared Connection (Hosting or Tethering)
        /// </summary>
        /// <returns>Enums.sc_error.api_call_error if the API call is made not, but the 
        /// instance of shared connection is not started
        /// </returns>
        EnumSCError StopSharedConnection();

        /// <summary>
        /// Saves the profile for SharedConnection 
        /// </summary>
        void SaveSharedConnectionProfile(SharedConnectionNetworkProfile profile);

        /// <summary>
        /// Gets the profile for SharedConnection 
        /// </summary>
        SharedConnectionNetworkProfile GetSharedConnectionProfile();

        /// <summary>
        /// To find out whether the tethering is enabled from server profile and not from local device settings.
        /// </summary>
        /// <returns>false if feature is disabled.</returns>
        bool IsConnectionSharingEnabled();
        #endregion
        /// <summary>
        /// Sets up the CBL connection.
        /// </summary>
        void CBLConnectionInit();
    }
}
