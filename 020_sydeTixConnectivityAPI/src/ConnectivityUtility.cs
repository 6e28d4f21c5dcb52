/*
 * Gives a client one facade over connection control, account editing, credential formatting, soft
 * tokens and mobile-data profiles, and hands most calls on to the ConnectionsManager,
 * ConfigManager, MultiAccountMgr and USID singletons. The constructor prepares SubConnectionEvents
 * and keeps the ConnectionsManager instance, which every connection-control method then calls
 * through _connectionsManager. Account data flows both ways: GetAccountData turns stored
 * AccountInfo attributes into AccountData for a client and runs secret values through
 * CDRManager.GetRemoteData with that client's public key. GetUpdatedAdminAccount reverses this
 * with GetLocalData before SaveAccount stores the result. The three token methods share
 * GetTokenSupportedAccounts, and the two mobile-data methods repeat the same home-network
 * directory lookup.
 */
using System;
using System.Collections.Generic;
using sydeTix.BasicStructs;
using sydeTix.ConfigMgr;
using sydeTix.ConnectionsManager;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.TroubleshootLogger;
using sydeTix.SQM.SQMRecorder;
using sydeTix.CDRLib;
using sydeTix.NetworkStructs;
using sydeTix.MB;
using sydeTix.TokenAuthProvider;
using System.Linq;
using sydeTix.SensitiveDataStore;

namespace sydeTix.ConnectivityAPI
{
	/// <summary>
	/// Keeps no connection state of its own beyond the four references in its fields, so each call
	/// reads current state from the shared singletons at the time of the call.
	/// </summary>
	public class ConnectivityUtility : IConnectivityUtility
	{
		/// <summary>
		/// Set once in the constructor, which overwrites the null initializer before any method can
		/// run. Every method below uses it without a null check and relies on the constructor's
		/// assertion.
		/// </summary>
		private readonly IConnectionsManager _connectionsManager = null;
		private readonly IAppLog _log = new AppLog(string.Empty, true);
        /// <summary>
        /// Only Disconnect writes to this instance. Connect creates its own TroubleshootLog objects
        /// and sets ClientName on those, so this instance never receives a client name from code in
        /// this class.
        /// </summary>
        private readonly ITroubleShootLog _troubleShootLog = new TroubleshootLog();
		/// <summary>
		/// The CDRManager singleton converts secret values in both directions: GetRemoteData with a
		/// client public key when values go out to a client, and GetLocalData when client-supplied
		/// values come back in.
		/// </summary>
		private readonly CDRManager _cdrMgr = CDRManager.CDRManagerInstance;
	  
		public ConnectivityUtility()
		{
			// SubConnectionEvents is initialized before the ConnectionsManager instance is read.
			// This order is kept here so the object is fully set up before its first connection
			// call.
			SubConnectionEvents.Instance.Init();
			_connectionsManager = ConnectionsManager.ConnectionsManager.Instance;
			Logic.Assert(_connectionsManager != null, "ConnectivityUtility: ConnectionsManager was not initialized");
		}

		/// <summary>
		/// Issues the connect request by the network's UniqueNetworkId and only afterwards opens a
		/// troubleshooting category chosen by MediaType. WiFi, MobileData and Ethernet each get a
		/// category and a start record, and any other media type gets neither.
		/// </summary>
		public void Connect(OpenMobileNetwork network, UserInfo userInfo, CookieInfo cookieInfo, AuthenticationMethod authMethod)
		{
			UniqueNetworkId uid = network.GetUniqueNetworkId();
		 	Logic.Assert(uid != null);
			// The shared USID dialer counter goes up on each connect request, before
			// ConnectionsManager is called. SetCredential and IncrementDialerCounter advance the
			// same counter.
			USID.Instance.IncrementDialerCounter();
			
			_connectionsManager.Connect(uid, authMethod);
            if (network.MediaType == EnumMediaType.WiFi)
            {
               // Precondition: a network whose MediaType is WiFi must carry a WiFiNetwork in
               // Network, because the cast is direct. Its SecurityType feeds the start record
               // below.
               WiFiNetwork wifi= ((WiFiNetwork)network.Network);
                //This will start the wifi connection troubleshooting category
                ITroubleShootLog log = new TroubleshootLog();
                // The client name is resolved from cookieInfo, so the troubleshooting records
                // written through this log carry the calling client's name.
                log.ClientName = sydeTix.ConfigMgr.ConfigManager.ConfigManagerInstance.ReadClientName(cookieInfo);
                log.startCategory("WIFI CONNECTION", network.NetworkName);
                // The WiFi start record is the most detailed of the three. It adds MAC address,
                // security type, signal bars, raw signal strength and OCN to the name and
                // provider.
                log.TroubleshootInfo("CONNECTION_START", network.NetworkName, network.NetworkProvider.ToString(), network.MacAdress, wifi.SecurityType, network.SignalStrengthBars, network.SignalStrength, network.OCN);
            }
            else
            {
                //This will start the Mobility troubleshooting category
                ITroubleShootLog mblog = new TroubleshootLog();
                mblog.ClientName = sydeTix.ConfigMgr.ConfigManager.ConfigManagerInstance.ReadClientName(cookieInfo);
                // For media types other than MobileData and Ethernet, a log object is created and
                // named, but no category or start record is written.
                if (network.MediaType == EnumMediaType.MobileData)
                {
                    mblog.startCategory("MobileData CONNECTION", network.NetworkName);
                    mblog.TroubleshootInfo("MB_CONNECTION_START", network.NetworkName, network.NetworkProvider.ToString());
                }
                else if (network.MediaType == EnumMediaType.Ethernet)
                {
                    // The Ethernet category is started without the network name, unlike the other
                    // two, although its start record still includes the name and provider.
                    mblog.startCategory("Ethernet CONNECTION");
                    mblog.TroubleshootInfo("ETHERNET_CONNECTION_START", network.NetworkName, network.NetworkProvider.ToString());
                }
            }
		}
	  
        /// <summary>
        /// AutoConnect, ForceAutoConnect and AutoDisconnect pass straight to ConnectionsManager and
        /// add no checks of their own.
        /// </summary>
        public void AutoConnect()
        {
            _connectionsManager.AutoConnect();
        }

		public void ForceAutoConnect()
		{
			_connectionsManager.ForceAutoConnect();
		}

        public void AutoDisconnect()
        {
            _connectionsManager.AutoDisconnect();
        }

		/// <summary>
		/// The disconnect request is made first, by unique id. The CONNECTION_STOP record then goes
		/// to the shared _troubleShootLog rather than to a fresh log, as Connect uses.
		/// </summary>
		public void Disconnect(OpenMobileNetwork network, CookieInfo cookieInfo)
		{
			UniqueNetworkId uid = network.GetUniqueNetworkId();
			_connectionsManager.Disconnect(uid);       
            _troubleShootLog.TroubleshootInfo("CONNECTION_STOP", network.NetworkName);
		}

		/// <summary>
		/// Cancels an in-progress connect by the network's unique id. Disconnect is the call that
		/// tears down an existing connection.
		/// </summary>
		public void Cancel(OpenMobileNetwork network, CookieInfo cookieInfo)
		{
			UniqueNetworkId uid = network.GetUniqueNetworkId();
			_connectionsManager.CancelConnect(uid);
		}

        /// <summary>
        /// Works like Cancel, but withdraws only the pending request for a new authentication
        /// method on that network id.
        /// </summary>
        public void CancelNewAuthenticationMethodRequest(OpenMobileNetwork network, CookieInfo cookieInfo)
        {
            UniqueNetworkId uid = network.GetUniqueNetworkId();
            _connectionsManager.CancelNewAuthenticationMethodRequest(uid);
        }

		/// <summary>
		/// Returns true whatever the state. It touches nothing, so a successful return only shows
		/// that the call reached this object.
		/// </summary>
		public bool KeepAlive()
		{
			return true;
		}

		public void BrowserLoginTimeout(OpenMobileNetwork network)
		{
			Logic.Assert(false, "Dana thinks that BrowserLoginTimeout is unused - remove it");
			_connectionsManager.Disconnect(network.GetUniqueNetworkId());
		}

	 	/// <summary>
	 	/// Asks ConnectionsManager to publish its engine state. No value comes back through this
	 	/// method.
	 	/// </summary>
	 	public void RequestEngineState()
		{
			_connectionsManager.RequestEngineState();
	  	}
		/// <summary>
		/// Replaces the caller's reference with the reporter's full network list. If an exception
		/// is thrown, it is logged, the caller's list is left as passed in, and the method returns
		/// false.
		/// </summary>
		public bool GetAvailableNetworks(ref List<OpenMobileNetwork> availableNetworks)
		{
			bool bResult = false;
			try
			{
				availableNetworks =  NetworkServices.NetworkService.NetworkReporter.GetAllNetworks();
				bResult = true;
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}
			return bResult;
		}

		/// <summary>
		/// Reprobes a network only when it is known and currently Disconnected and its adapter is a
		/// WifiAdapter. Any other case returns false and does nothing. The adapter is found through
		/// the AdapterId inside the network's UniqueNetworkId.
		/// </summary>
		public bool ReprobeNetwork(string networkName, EnumMediaType mediaType)
		{
			 bool bResult = false;
			 NetworkServices.INetworkReporter networkReporter = NetworkServices.NetworkService.NetworkReporter;
			 NetworkServices.INetworkService networkService = NetworkServices.NetworkService.Instance;
			 OpenMobileNetwork omn = networkReporter.GetNetwork(networkName,mediaType);
			 if (omn != null)
			 {
				 if (omn.Network.ConnectionState == ConnectionState.Disconnected)
				 {
					 AdapterId id = omn.GetUniqueNetworkId().AdapterId;
					 MobilityServiceMediaManager.IMSMediaManager mediaManager = MobilityServiceMediaManager.MSMediaManager.GetInstance;
					 AdapterCommon.GenericAdapter adapter = null;
					 // The boolean result of GetAdapterByID is ignored. When no adapter is found,
					 // adapter stays null, the WifiAdapter test below fails, and the method
					 // returns false.
					 mediaManager.GetAdapterByID(id, out adapter);
					 if (adapter is WiFi.WifiAdapter)
					 {
						 WiFi.WifiAdapter wifiAdapter = adapter as WiFi.WifiAdapter;
						 // The adapter is reprobed first. The reporter is told only afterwards, so
						 // the UI update follows the adapter's work.
						 wifiAdapter.ReprobeNetwork(omn.NetworkName);
						 //To update UI
						 networkReporter.ReprobeNetwork(omn);
						 bResult = true;
					 }
				 }
			 }
             
			 return bResult;
		}

		/// <summary>
		/// Appends the warm networks to connList rather than replacing it, so any entries the
		/// caller already put there stay. connList must be non-null. An exception is logged and
		/// gives false.
		/// </summary>
		public bool GetConnectedNetworkList(ref List<OpenMobileNetwork> connList)
		{
			try
			{
				List<OpenMobileNetwork> warmNetworklist = _connectionsManager.GetWarmNetworks();
				connList.AddRange(warmNetworklist);
			}
			catch (Exception ex)
			{
				_log.Error(ex);
                return false;
			}
            return true;
		}
		/// <summary>
		/// When the venue lookup throws, the error is logged and venueDescription keeps whatever
		/// value the caller passed in.
		/// </summary>
		public void GetVenueDescription(ref string venueDescription)
		{
			try
			{
				venueDescription = Shared.VenueDiscovery.VenueManager.VenueManagerInstance.GetVenueDescription();
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}
		}
		/// <summary>
		/// ConnectionsManager is told only that new credentials exist for this network's id. The
		/// dialer counter is advanced first, as it is in Connect.
		/// </summary>
		public void SetCredential(OpenMobileNetwork network, UserInfo oCred)
		{
			Logic.Assert(network != null, "SetCredential: null network");
			UniqueNetworkId uid = network.GetUniqueNetworkId();
			USID.Instance.IncrementDialerCounter();
			_connectionsManager.NewCredentialsProvided(uid);
			_log.Info("New Credentials Provided to ConnectionManager");
		}

		/// <summary>
		/// key arrives in its client-side form. GetLocalData turns it back into the local form
		/// before it goes to ConnectionsManager with its index.
		/// </summary>
		public void SetPresharedkey(string key, int index)
		{
			string pkey = _cdrMgr.GetLocalData(key);
			_connectionsManager.WiFiNetworkKeyProvided(pkey, index);
		}

        public void SetUserConsent(bool userConsent)
        {
            _connectionsManager.UserConsentProvided(userConsent);
        }

		/// <summary>
		/// This and the next three permission queries read ConfigManager on each call and cache
		/// nothing here.
		/// </summary>
		public bool AllowPersonalWiFiNetworks()
		{
			return ConfigManager.ConfigManagerInstance.AllowPersonalWiFiNetworks();
		}

		public bool AllowAdhocWiFiNetworks()
		{
			return ConfigManager.ConfigManagerInstance.AllowAdhocNetworks();
		}

		public bool AllowNetworkRecommendation()
		{
			return ConfigManager.ConfigManagerInstance.AllowNetworkRecommendation();
		}

		public EnumCampusNetworksPermissionLevel GetCampusNetworksPermissionLevel()
		{
			return ConfigManager.ConfigManagerInstance.GetCampusNetworks_PermissionLevel();
		}
	  
		/// <summary>
		/// Looks up the account configured for a directory. The special name InternetAccount, in
		/// any letter case, is replaced by the master account name with the ACA check off. Example:
		/// a stored "internetaccount" returns GetMasterAccountName(false), while a null lookup
		/// result is returned as null.
		/// </summary>
		public string GetDirectoryAccount(string directoryID, CookieInfo cookie)
		{
			string accountName = ConfigManager.ConfigManagerInstance.GetDirectoryAccount(directoryID);
		    if (accountName != null && accountName.ToLower() == "InternetAccount".ToLower())
		    {
		         accountName = MultiAccountMgr.Instance.GetMasterAccountName(false); 
		    }
			return accountName;
		}

		public string GetMasterAccountName(bool checkForACA, CookieInfo cookie)
		{
			MultiAccountMgr multiAcctMgr = MultiAccountMgr.Instance;
			return multiAcctMgr.GetMasterAccountName(checkForACA);
		}

		/// <summary>
		/// Returns false for null acctData. Otherwise it builds the merged AccountInfo and stores
		/// it. If the named account was not found, GetUpdatedAdminAccount returns an empty
		/// AccountInfo, which is still handed to UpdateAccount, and its result is returned.
		/// </summary>
		public bool SaveAccount(AccountData acctData, CookieInfo cookie)
		{
			bool result = false;
			if (acctData != null)
			{
			    var account = GetUpdatedAdminAccount(acctData);
				MultiAccountMgr multiAcctMgr = MultiAccountMgr.Instance;
				result = multiAcctMgr.UpdateAccount(account);
				_log.Info("Account updated ? : {0}", result);
			}
			return result;
		}

		/// <summary>
		/// Returns null when the account does not exist. Otherwise the account is converted using
		/// the public key of the client named by cookie, so secret fields are prepared for that
		/// client.
		/// </summary>
		public AccountData GetAccount(string acctName, CookieInfo cookie)
		{
		    var acctInfo = new AccountInfo();
			AccountData data = null;
			MultiAccountMgr multiAcctMgr = MultiAccountMgr.Instance;
			bool isSuccessful = multiAcctMgr.GetAccount(acctName, ref acctInfo);
			if (isSuccessful)
			{
				data = GetAccountData(acctInfo, ConfigManager.ConfigManagerInstance.GetClientPublicKey(cookie));
			}
			return data;
		}

		/// <summary>
		/// Returns null rather than an empty list when there are no admin accounts. The client
		/// public key is fetched once and reused for every account in the loop.
		/// </summary>
		public List<AccountData> GetAdminAccounts(CookieInfo cookie)
		{
			List<AccountData> dataList = null;
			var acctList = MultiAccountMgr.Instance.GetAccounts(ENUMACCOUNTOWNER.ADMIN);
			if (acctList != null && acctList.Count > 0)
			{
				dataList = new List<AccountData>();
			    var publicKey = ConfigManager.ConfigManagerInstance.GetClientPublicKey(cookie);
				foreach (AccountInfo info in acctList)
				{
					dataList.Add(GetAccountData(info, publicKey));
				}
			}
			return dataList;
		}

	    /// <summary>
	    /// Builds the client view of one account and returns null for null acctInfo. Every
	    /// sub-object is created up front, so an attribute missing from m_AccountAttributes still
	    /// yields a non-null, default-valued entry. Only attributes that are present overwrite
	    /// those defaults.
	    /// </summary>
	    private AccountData GetAccountData(AccountInfo acctInfo, byte[] clientPublicKey)
		{
			AccountData data = null;
			
			if (acctInfo != null)
			{
				data = new AccountData();
				data.Name = acctInfo.m_AccountName;
				data.Description = acctInfo.m_Description;
				data.DisplayText = acctInfo.m_DisplayText;
				data.AutoAssignedCredentials = acctInfo.IsAssignedCredentials();
				var username = new UsernameData();
				var domain = new DomainData();
				var password = new PasswordData();
				var savepassword = new SavePasswordData();
				var prefix = new PrefixData();
				var authFormatData = new AuthFormatData();
				var pin = new PinData();
				var savepin = new SavePinData();
				var token = new TokenData();
				var saveToken = new SaveTokenData();
				var tokenPin = new TokenPinData();
                var saveTokenPin = new SaveTokenPinData();
		        var passCode = new Passcode();

                // Attribute kinds not listed in the switch are skipped. Each case casts with 'as'
                // and then dereferences, so the value stored under a key must be of that key's
                // attribute type.
                foreach (var kvp in acctInfo.m_AccountAttributes)
                {
                    switch (kvp.Key)
                    {
			            case ENUMACCOUNTATTRIBUTE.ATTR_USERNAME:
			                var usernameData = kvp.Value as AttributeUsername;
					       	username.Show = usernameData.Display;
                            username.Value = usernameData.Value;
                            username.AllowModify = usernameData.AllowEdit;
                            username.DisplayText = usernameData.DisplayText;
			                break;
					  
			            case ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN:
			                var domainData = kvp.Value as AttributeDomain;
                            domain.Show = domainData.Display;
                            domain.Value = domainData.Value;
                            domain.AllowModify = domainData.AllowEdit;
                            domain.DisplayText = domainData.DisplayText;
                            // HasDomain is set only in this case, so it is true exactly when the
                            // account has a domain attribute.
                            domain.HasDomain = true;
                            // The domain choices are copied into a new list, so the client-side
                            // list is separate from the attribute's own. A null list stays null.
                            domain.DomainValues = domainData.AttributeValues == null ? null : new List<string>(domainData.AttributeValues);
			                break;

			            case ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD:
			                var passwordData = kvp.Value as AttributePassword;
                            password.AllowModify = passwordData.AllowEdit;
                            password.DisplayText = passwordData.DisplayText; 
                            password.Show = passwordData.Display;
			                password.EnableSave = passwordData.EnableSave;
                            
                            // The save control is shown only when ShowSavePassword is set. Its
                            // value mirrors EnableSave as the string "yes" or "no": EnableSave
                            // true gives "yes". If the control is not shown, it keeps its defaults
                            // apart from an empty DisplayText.
                            savepassword.DisplayText = string.Empty;
                            if (passwordData.ShowSavePassword)
                            {
                                savepassword.Show = true;
                                savepassword.Value = passwordData.EnableSave ? "yes" : "no";
                                savepassword.AllowModify = passwordData.AllowEditCache;
                            }

                            // An empty or null stored password becomes null. A non-empty one is
                            // passed through GetRemoteData with the client's public key instead of
                            // being sent as stored.
                            password.Value = string.IsNullOrEmpty(passwordData.Value) ? null : _cdrMgr.GetRemoteData(clientPublicKey, passwordData.Value);
			                break;

			            case ENUMACCOUNTATTRIBUTE.ATTR_PREFIX:
			                var prefixData = kvp.Value as AttributePrefix;
                            prefix.AllowModify = prefixData.AllowEdit;
                            prefix.DisplayText = prefixData.DisplayText;
                            prefix.Show = prefixData.Display;
			                prefix.Value = prefixData.Value;
			                break;

			            case ENUMACCOUNTATTRIBUTE.ATTR_AUTH_FORMAT:
			                var authFormat = kvp.Value as AttributeAuthFormat;
			                authFormatData.Value = authFormat.Value;
			                break;

			            case ENUMACCOUNTATTRIBUTE.ATTR_PIN:
			                var pinData = kvp.Value as AttributePIN;
                            pin.AllowModify = pinData.AllowEdit;
                            pin.DisplayText = pinData.DisplayText;
                            pin.Show = pinData.Display;
			                pin.EnableSave = pinData.EnableSave;

                            savepin.DisplayText = string.Empty;
                            if (pinData.ShowSavePin)
                            {
                                savepin.Show = true;
                                savepin.Value = pinData.EnableSave ? "yes" : "no";
                                savepin.AllowModify = pinData.AllowEditCache;
                            }

                            // Follows the same rule as the password: empty becomes null, and
                            // anything else goes through GetRemoteData with the client key.
                            pin.Value = string.IsNullOrEmpty(pinData.Value) ? null : _cdrMgr.GetRemoteData(clientPublicKey, pinData.Value);
                            break;

			            // The token PIN follows the password and PIN pattern, with its save
			            // control driven by ShowSavePin and its value converted with the client
			            // key.
			            case ENUMACCOUNTATTRIBUTE.ATTR_TOKENPIN:
                            {
                                var tokenPinData = kvp.Value as AttributeTokenPin;
                                tokenPin.AllowModify = tokenPinData.AllowEdit;
                                tokenPin.DisplayText = tokenPinData.DisplayText;
                                tokenPin.Show = tokenPinData.Display;
                                tokenPin.EnableSave = tokenPinData.EnableSave;

                                saveTokenPin.DisplayText = string.Empty;
                                if (tokenPinData.ShowSavePin)
                                {
                                    saveTokenPin.Show = true;
                                    saveTokenPin.Value = tokenPinData.EnableSave ? "yes" : "no";
                                    saveTokenPin.AllowModify = tokenPinData.AllowEditCache;
                                }

                                tokenPin.Value = string.IsNullOrEmpty(tokenPinData.Value) ? null : _cdrMgr.GetRemoteData(clientPublicKey, tokenPinData.Value);
                                break;
                            }

			            case ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE:
                            {
                                var attributePasscode = kvp.Value as AttributePasscode;
                                passCode.DisplayText = attributePasscode.DisplayText;
                                passCode.Show = attributePasscode.Display;
                                passCode.AllowModify = attributePasscode.AllowEdit;
                                // The passcode value always goes to the client empty, whatever the
                                // attribute holds. Only its display and edit flags are taken from
                                // the stored attribute.
                                passCode.Value = string.Empty;
                                break;
                            }

			            case ENUMACCOUNTATTRIBUTE.ATTR_TOKEN:
			                var tokenData = kvp.Value as AttributeToken;
                            token.AllowModify = tokenData.AllowEdit;
                            token.DisplayText = tokenData.DisplayText;
                            token.Show = tokenData.Display;
			                token.EnableSave = tokenData.EnableSave;

                            // The save-token control takes the token's DisplayText, while the
                            // password, PIN and token-PIN save controls get an empty string.
                            saveToken.DisplayText = tokenData.DisplayText;
                            if (tokenData.ShowSaveToken)
                            {
                                saveToken.Show = true;
                                saveToken.Value = tokenData.EnableSave ? "yes" : "no";
                                saveToken.AllowModify = tokenData.AllowEditCache;
                            }

                            token.Value = string.IsNullOrEmpty(tokenData.Value) ? null : _cdrMgr.GetRemoteData(clientPublicKey, tokenData.Value);
			                // Besides the converted value, the token's type, provider, length
			                // bounds and data type are copied to the client view unchanged.
			                token.TokenAuthType = tokenData.TokenType;
			                token.TokenProvider = tokenData.TokenProvider;
			                token.MaxLength = tokenData.MaxLength;
			                token.MinLength = tokenData.MinLength;
			                token.DataType = tokenData.DataType;
			                break;
                    }
                }
				// The sub-objects are attached only after the loop, so each one holds either
				// defaults or the values from its attribute.
				data.Username = username;
				data.Domain = domain;
				data.Password = password;
				data.SavePassword = savepassword;
				data.SavePin = savepin;
				data.SaveToken = saveToken;
				data.Prefix = prefix;
				data.Pin = pin;
				data.Token = token;
				data.AuthFormat = authFormatData;
                data.Passcode = passCode;
                data.TokenPin = tokenPin;
                data.SaveTokenPin = saveTokenPin;
			}
			return data;
		}

	    /// <summary>
	    /// Starts from the stored account, fetched by name, and overwrites only the values the
	    /// client supplied, keeping every other attribute setting as stored. Password, PIN, token
	    /// PIN, passcode and token values are turned back into local form with GetLocalData.
	    /// Username, domain and prefix are copied as given.
	    /// </summary>
	    private AccountInfo GetUpdatedAdminAccount(AccountData acctData)
		{
			var acctInfo = new AccountInfo();
			
			if (acctData != null)
			{
				// If the name is not found, the new empty AccountInfo comes back unchanged. If it
				// is found, the attribute objects inside acctInfo are edited in place and returned
				// with it.
				bool bIsCompleted = MultiAccountMgr.Instance.GetAccount(acctData.Name, ref acctInfo);
				if (bIsCompleted)
				{
				    foreach (var kvp in acctInfo.m_AccountAttributes)
				    {
				        switch (kvp.Key)
				        {
							  
						case ENUMACCOUNTATTRIBUTE.ATTR_USERNAME:
						    // A null client section means "leave as stored". The attribute keeps
						    // its value only when the client omitted that whole section.
						    if (acctData.Username != null)
						    {
						        var usernameData = kvp.Value as AttributeUsername;
						        usernameData.Value = acctData.Username.Value;
						    }
					     	break;
							  
						case ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN:
						    if (acctData.Domain != null)
						    {
						        var domainData = kvp.Value as AttributeDomain;
						        domainData.Value = acctData.Domain.Value;
						    }
						    break;
							  
						case ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD:
						    if (acctData.Password != null)
						    {
						        var passwordData = kvp.Value as AttributePassword;
						        var password = _cdrMgr.GetLocalData(acctData.Password.Value);
						        passwordData.Value = password;

							    // EnableSave changes only when SavePassword has a value. "no" (any
							    // case) turns saving off only for a FOREVER cache type, and "yes"
							    // turns it on for every cache type. Example: FOREVER with "No"
							    // gives false, while another cache type with "no" keeps the stored
							    // flag.
							    if (acctData.SavePassword != null && !string.IsNullOrEmpty(acctData.SavePassword.Value))
							    {
							        if (passwordData.CacheType == ENUMCACHETYPE.FOREVER && acctData.SavePassword.Value.Equals("no", StringComparison.OrdinalIgnoreCase))
							        {
							            passwordData.EnableSave = false;
							        }
							        else if (acctData.SavePassword.Value.Equals("yes", StringComparison.OrdinalIgnoreCase))
							        {
							            passwordData.EnableSave = true;
							        }
							    }
						    }

                            break;
							  
						case ENUMACCOUNTATTRIBUTE.ATTR_PREFIX:
						    if (acctData.Prefix != null)
						    {
						        var prefixData = kvp.Value as AttributePrefix;
						        prefixData.Value = acctData.Prefix.Value;
						    }
						    break;
							  
						case ENUMACCOUNTATTRIBUTE.ATTR_PIN:
						    if (acctData.Pin != null)
						    {
						        var pinData = kvp.Value as AttributePIN;
						        var pin = _cdrMgr.GetLocalData(acctData.Pin.Value);
						        pinData.Value = pin;

							    // The PIN uses the same save rule as the password: "no" clears
							    // EnableSave only under a FOREVER cache, "yes" always sets it, and
							    // any other value leaves it alone.
							    if (acctData.SavePin != null && !string.IsNullOrEmpty(acctData.SavePin.Value))
							    {
							        if (pinData.CacheType == ENUMCACHETYPE.FOREVER && acctData.SavePin.Value.Equals("no", StringComparison.OrdinalIgnoreCase))
							        {
							            pinData.EnableSave = false;
							        }
							        else if (acctData.SavePin.Value.Equals("yes", StringComparison.OrdinalIgnoreCase))
							        {
							            pinData.EnableSave = true;
							        }
							    }
						    }

                            break;

                        case ENUMACCOUNTATTRIBUTE.ATTR_TOKENPIN:
						    if (acctData.TokenPin != null)
						    {
						        var tokenpinData = kvp.Value as AttributeTokenPin;
						        var tokenpin = _cdrMgr.GetLocalData(acctData.TokenPin.Value);
						        tokenpinData.Value = tokenpin;
							    // The token PIN applies the same FOREVER-only "no" rule and the
							    // unconditional "yes" rule through SaveTokenPin.
							    if (acctData.SaveTokenPin != null && !string.IsNullOrEmpty(acctData.SaveTokenPin.Value))
							    {
							        if (tokenpinData.CacheType == ENUMCACHETYPE.FOREVER && acctData.SaveTokenPin.Value.Equals("no", StringComparison.OrdinalIgnoreCase))
							        {
							            tokenpinData.EnableSave = false;
							        }
							        else if (acctData.SaveTokenPin.Value.Equals("yes", StringComparison.OrdinalIgnoreCase))
							        {
							            tokenpinData.EnableSave = true;
							        }
							    }

						    }
						    break;

                        case ENUMACCOUNTATTRIBUTE.ATTR_PASSCODE:
                            // The passcode has no save control, so only its value is converted
                            // back with GetLocalData and written.
                            if (acctData.Passcode != null)
                            {
                                var passcodeData = kvp.Value as AttributePasscode;
                                var passcode = _cdrMgr.GetLocalData(acctData.Passcode.Value);
                                passcodeData.Value = passcode;
                            }
						    break;

						case ENUMACCOUNTATTRIBUTE.ATTR_TOKEN:
						    if (acctData.Token != null)
						    {
						        var tokenData = kvp.Value as AttributeToken;
						        var token = _cdrMgr.GetLocalData(acctData.Token.Value);
						        tokenData.Value = token;

							    // The token's save flag follows the same rule as the password,
							    // driven by SaveToken.
							    if (acctData.SaveToken != null && !string.IsNullOrEmpty(acctData.SaveToken.Value))
							    {
							        if (tokenData.CacheType == ENUMCACHETYPE.FOREVER && acctData.SaveToken.Value.Equals("no", StringComparison.OrdinalIgnoreCase))
							        {
							            tokenData.EnableSave = false;
							        }
							        else if (acctData.SaveToken.Value.Equals("yes", StringComparison.OrdinalIgnoreCase))
							        {
							            tokenData.EnableSave = true;
							        }
							    }
						    }

					     	break;

				        }
				    }
				}
			}
			return acctInfo;
		}
	  
		public string GetCampusNetworkAccount(UniqueNetworkId networkID, ref bool bIsUsernameDomainRequired)
		{
			return CampusConfigHelper.GetCampusNetworkAccount(networkID, ref bIsUsernameDomainRequired);
		}
	  
		/// <summary>
		/// Formats authInfo in place using the POP's prefix, suffix, ISEEL flag, USID requirement
		/// and auth format. LoginFormat's boolean is returned unchanged.
		/// </summary>
		public bool GetFormattedCredentials(ref AuthenticationInfo authInfo, PopInfo popInfo)
		{
			bool bResult = false;
			LoginFormat loginFormat = new LoginFormat();
			bResult = loginFormat.GetLoginFormat(popInfo.PopPrefix, popInfo.PopSuffix, popInfo.ISEELEnabled, popInfo.UsidReqd, popInfo.AuthFormat, ref authInfo);
			return bResult;
		}

		/// <summary>
		/// Returns null when no credentials exist for AccName. Unlike GetFormattedCredentials, it
		/// forces the USID requirement off and passes no auth format. If formatting fails, authInfo
		/// is still returned and only the log line is skipped.
		/// </summary>
		public AuthenticationInfo GetEncryptedUserNamePassword(string AccName, PopInfo popInfo)
		{
			AuthenticationInfo authInfo = ConnectionsManagerUtil.GetAuthenticationInfo(AccName);
			if (authInfo != null)
			{
				LoginFormat loginFormat = new LoginFormat();

				// Currently it is making an assumption that the usid is fetched later
				bool returnVal = loginFormat.GetLoginFormat(popInfo.PopPrefix, popInfo.PopSuffix,
					popInfo.ISEELEnabled, false, string.Empty, ref authInfo);

				if (returnVal)
					_log.Info("ISEEL formatted Username : {0}", authInfo.FormattedUsername);
			}
			return authInfo;
		}

		/// <summary>
		/// Advances the same USID dialer counter that Connect and SetCredential advance.
		/// </summary>
		public void IncrementDialerCounter()
		{
			USID.Instance.IncrementDialerCounter();
		}

		public string GetUSID(bool bPOPiSeelEnabled)
		{
			return USID.Instance.GetUniqueSessionId(bPOPiSeelEnabled);
		}

		/// <summary>
		/// ProfileID is read from the Profile that ConfigManager returns, which replaces the one
		/// created on the line before.
		/// </summary>
		public string GetProfileId()
		{
            Profile profile = new Profile();
			profile = sydeTix.ConfigMgr.ConfigManager.ConfigManagerInstance.GetProfileProperties();
			return profile.ProfileID;
		}

        /// <summary>
        /// This check and the next two ask ConfigManager whether one media type is supported,
        /// naming the type explicitly for each.
        /// </summary>
        public bool IsDialSupported()
        {
            return ConfigManager.ConfigManagerInstance.IsMediaSupported(EnumMediaType.Dial);
        }

        public bool IsDSLSupported()
        {
            return ConfigManager.ConfigManagerInstance.IsMediaSupported(EnumMediaType.DSL);
        }

		public bool IsMobileBroadbandSupported()
		{
			return ConfigManager.ConfigManagerInstance.IsMediaSupported(EnumMediaType.MobileData);
		}
		
		public void ObtainDialerId()
	  	{
			USID.Instance.ObtainDialerId();
	  	}

	  	/// <summary>
	  	/// Reports whether ObtainDialerId has produced an id other than USID.DEFAULT_ID. An id
	  	/// equal to the default, compared with CompareTo, counts as unavailable.
	  	/// </summary>
	  	public bool IsDialerIdAvailable()
	  	{
			string dialerId ;
			dialerId = USID.Instance.GetDialerId();
			if(dialerId.CompareTo(USID.DEFAULT_ID)==0)
				return false;
			return true;
	  	}

        public void ContinuePausedCampusConnection(EnumCampusNetworkConnectionPausedReason reason)
        {
            // Only a NetworkDefinitionUnavailable pause can be resumed here; any other reason is
            // ignored.
            switch (reason)
            {
                case EnumCampusNetworkConnectionPausedReason.NetworkDefinitionUnavailable:
                    _connectionsManager.NetworkProfileProvided();
                    break;
                default:
                    break;
            }
        }
  
		public Dictionary<EnumMediaType, bool> GetUserControlledMedia()
		{
			return ConfigManager.ConfigManagerInstance.GetUserControlledMedia();
		}

		public List<ClientPreference> GetWirelessPreferences()
		{
			return ConfigManager.ConfigManagerInstance.GetAllWirelessPreferences();

		}

		/// <summary>
		/// Saves all preferences first, then enables or shuts down each listed media type in list
		/// order. The boolean returned is the save result only, whatever the media changes do.
		/// </summary>
		public bool SetWirelessPreferences(List<ClientPreference> clientPreferences)
		{
			bool bIsSetProfile = ConfigManager.ConfigManagerInstance.SetAllWirelessPreferences(clientPreferences);
			EnumMediaType mediaType = EnumMediaType.Undefined;
			foreach (ClientPreference objpref in clientPreferences)
			{
			   // Reset on every pass, so one preference's media type never carries over to the
			   // next.
			   mediaType = EnumMediaType.Undefined;
			   if (objpref.PreferenceName == EnumMediaType.WiFi.ToString())
			   {					  
				  mediaType = EnumMediaType.WiFi;
			   }
			   else if (objpref.PreferenceName.ToString()== EnumMediaType.MobileData.ToString())
			   {
				   mediaType = EnumMediaType.MobileData;
                   // Turning mobile data on reloads the mobile configuration and sets the
                   // sleep/hibernate state to false before EnableMedia is called below.
                   if (objpref.PreferenceValue.ToString() == "Yes")
				   {
					   //Re load MobilityConfig.xml values to get the Latest GPRSConstants.xml 
					   ConfigManager.ConfigManagerInstance.ReloadMBConfigurations(false);
					   sydeTix.MB.MBHelper.SetSleepHibernateState(false);
				   }
				}
                // The comparison is exact and case-sensitive. Example: "yes" or "YES" does not
                // match "Yes", so that media is shut down.
                if (objpref.PreferenceValue.ToString() == "Yes")
                {
                    _connectionsManager.EnableMedia(mediaType);
                }
                else
                {
                    _connectionsManager.ShutdownMedia(mediaType);
                }
			}
			
			return bIsSetProfile;
		}

        /// <summary>
        /// Reports to ConnectionsManager whether the client process with this id has finished
        /// initializing.
        /// </summary>
        public void SetClientInitializedState(int processId, bool initialized)
        {
            _connectionsManager.SetUIReady(processId, initialized);
        }
        
        /// <summary>
        /// This and the next two record-creation calls pass their XML strings or enums straight to
        /// ConnectionsManager.
        /// </summary>
        public void CreateApplicationRecord(string xmlAppRecordString)
		{
			_connectionsManager.CreateApplicationRecord(xmlAppRecordString);
		}

        public void CreateEvenAuditRecord(string xmlEventAuditRecordString)
		{
			_connectionsManager.CreateEvenAuditRecord(xmlEventAuditRecordString);
		}

		public void CreateUserAcceptanceRecord(EnumUserAcceptanceSource source, EnumUserAccepted acceptype)
		{
			_connectionsManager.CreateUserAcceptanceRecord(source, acceptype);
		}

		public void ConnectToNetwork(string networkName)
		{
			_connectionsManager.ConnectToNetwork(networkName);
		}

		public string GetAllNetworksStr()
		{
			return _connectionsManager.GetAllNetworksStr();
		}

		public string GetAvailableProvisionedNetworksStr()
		{
			return _connectionsManager.GetAvailableProvisionedNetworksStr();
		}

		public string TestCND(string verboseMode)
		{
			return _connectionsManager.TestCND(verboseMode);
		}

		public string TestServers(string parameters)
		{
			return _connectionsManager.TestServers(parameters);
		}

		public string TestAmIOn(string verboseMode)
		{
			return _connectionsManager.TestAmIOn(verboseMode);
		}

		/// <summary>
		/// The history list and the current-session statistics come from ConnectionsManager as
		/// returned, without filtering here.
		/// </summary>
		public List<ConnectionHistory> GetConnectionHistory()
		{
			return _connectionsManager.GetConnectionHistory();
		}

        public ConnectionHistory GetCurrentSessionStats()
        {
            return _connectionsManager.GetCurrentSessionStats();
        }


        public bool GetAuthInfoByMedia(EnumMediaType mediaType, out string accountName, out string overriddenAuthFormat)
        {
            return ConfigManager.ConfigManagerInstance.GetAuthInfoByMedia(mediaType, out accountName, out overriddenAuthFormat);
        }

		 /// <summary>
		 /// Exposes the value held by the SqmIdentity singleton. The dial-record helper below
		 /// returns its own success flag unchanged.
		 /// </summary>
		 public string GetSQMIdentity()
		{
			return SqmIdentity.Instance.Value;
		}

		public bool CreateSQMDialConnectionRecord(SQMDialSessionParams sqmDialParams)
		{
			return SQMDialConnectionHelper.Instance.CreateSQMDialConnectionRecord(sqmDialParams);
		}

        public bool GetUsidflagByMedia(EnumMediaType mediaType, out bool usidReqd)
        {
            return ConfigManager.ConfigManagerInstance.GetUsidflagByMedia(mediaType, out usidReqd);
        }

        /// <summary>
        /// The third argument to UserInputProvided is always true from this entry point. The
        /// response, the server message and the request type pass through unchanged.
        /// </summary>
        public void SetUserResponse(string userResponse, string serverMessage, EnumWlanInputRequestType InputRequestType)
        {
            _connectionsManager.UserInputProvided(userResponse, serverMessage, true, InputRequestType);
        }
        public void DetectHotspotTetheredDevice()
        {
            sydeTix.SmartPhoneAgent.SmartPhoneHelper.SmartPhoneHelperInstance.DetectHotspotTetheredDevice();
        }
        /// <summary>
        /// Both shared-connection calls return ConnectionsManager's EnumSCError unchanged.
        /// </summary>
        public EnumSCError CreateSharedConnection(UniqueNetworkId targetNetwork)
        {
            return _connectionsManager.CreateSharedConnection(targetNetwork);
        }

        public EnumSCError StopSharedConnection()
        {
            return _connectionsManager.StopSharedConnection();
        }
        public void SaveSharedConnectionProfile(SharedConnectionNetworkProfile profile)
        {
            ConfigManager.ConfigManagerInstance.SaveSharedConnectionProfile(profile);
        }
        /// <summary>
        /// Returns null when ConfigManager reports no saved profile. Otherwise it returns the
        /// profile ConfigManager filled in through the out parameter.
        /// </summary>
        public SharedConnectionNetworkProfile GetSharedConnectionProfile()
        {
            SharedConnectionNetworkProfile outprofile = new SharedConnectionNetworkProfile();
            if (ConfigManager.ConfigManagerInstance.GetSharedConnectionProfile(out outprofile))
            {
                return outprofile;
            }
            return null;
            
        }
        public bool IsConnectionSharingEnabled()
        {
            bool userCanShareWiFiAndCellular, userCanShareCellular;

            ConfigManager.ConfigManagerInstance.GetConnectionSharingSettings(out userCanShareWiFiAndCellular, out userCanShareCellular);

            return false;
        }
        public bool IsInternetAvailable(bool useAmIOn)
        {
            return _connectionsManager.IsInternetAvailable(useAmIOn);
        }

        /// <summary>
        /// Returns null when providerName is empty, when the provider's TokenAssistant lists no
        /// tokens, or when no token matches. An exception, including one from a null tokenUserId,
        /// is logged and also gives null.
        /// </summary>
        public SoftTokenInfo GetInstalledSoftToken(string providerName, string tokenUserId)
        {
            SoftTokenInfo matchedSoftToken = null;
            List<TokenInfo> tokenList;
            TokenInfo foundToken;
            try
            {
                if (string.IsNullOrEmpty(providerName))
                {
                    _log.Info("Token provider not found in configuration");
                    return null;
                }
                var tokenAssistant = new TokenAssistant(providerName);
                // EnumToken fills tokenList through out. A null list is treated as "no tokens",
                // while an empty list reaches the search and finds nothing.
                tokenAssistant.EnumToken(out tokenList);
                if (tokenList == null)
                {
                    _log.Info("No installed token found.");
                    return null;
                }
                // The match is a containment test, not equality: tokenUserId must contain the
                // installed token's user id, ignoring case. For example, "corp\jsmith" matches a
                // token whose user id is "jsmith". The longest such user id wins, the first in
                // enumeration order among equals; tokens without a user id are skipped.
                foundToken = tokenList.Where(o => o.TokenUserId != null && tokenUserId.IndexOf(o.TokenUserId, StringComparison.OrdinalIgnoreCase) >= 0)
                    .OrderByDescending(o => o.TokenUserId.Length).FirstOrDefault();
                if (foundToken != null)
                {
                    // Only the token's id and user id are carried into the result.
                    matchedSoftToken = new SoftTokenInfo(foundToken.TokenId, foundToken.TokenUserId);
                }
            }

            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return matchedSoftToken;
        }   

        /// <summary>
        /// Lists the distinct providers of accounts whose token type is SoftToken, matched ignoring
        /// case. Distinct uses default string equality, so provider names that differ only in case
        /// stay separate. The list is never null, because an exception is logged and the list is
        /// returned as it stands.
        /// </summary>
        public List<string> GetConfigTokenProviderList()
        {
            var tokenProvider = new List<string>();
            try
            {
                var accountList = GetTokenSupportedAccounts();
                if (accountList != null && accountList.Count > 0)
                {
                        tokenProvider.AddRange(accountList.Where(o => o!=null && string.Equals(o.TokenType, EnumTokenType.SoftToken.ToString(),StringComparison.OrdinalIgnoreCase)).Select(o => o.TokenProvider).Distinct());
                }
            }
			catch (Exception ex)
			{
             _log.Error(ex);   
			}
            return tokenProvider;
        }

        /// <summary>
        /// passcode is set to empty before anything can fail. An exception is logged and leaves
        /// errCode at its last value, which is Success unless GetPasscode returned. The out value
        /// is therefore always assigned.
        /// </summary>
        public EnumTokenError GeneratePasscode(string tokenId, string providerName, out string passcode)
        {
            EnumTokenError errCode = EnumTokenError.Success;
            passcode = string.Empty;
            try
            {
                AttributeToken attributeToken = null;
                List<AccountInfo> supportedAccountInfos = new List<AccountInfo>();
                // An empty supported-account list maps to TokenProviderUnavailable before any
                // provider is matched.
                var supportedAccounts = GetTokenSupportedAccounts();
                if (supportedAccounts == null || supportedAccounts.Count == 0)
                {
                    errCode = EnumTokenError.TokenProviderUnavailable;
                    return errCode;
                }
                // Only the first software-type token whose provider matches providerName (ignoring
                // case) is used. If none matches, errCode stays Success and passcode stays empty.
                attributeToken = supportedAccounts.Find(
                        o => o != null && string.Equals(o.TokenProvider, providerName, StringComparison.OrdinalIgnoreCase) && string.Equals(o.TokenType, EnumTokenType.SoftToken.ToString(), StringComparison.OrdinalIgnoreCase));
                if (attributeToken != null)
                {
                    // GetPasscode writes passcode directly, and its error code replaces the
                    // initial Success.
                    errCode = attributeToken.GetPasscode(tokenId, out passcode);
                }
            }
            catch (Exception ex)
            {
               _log.Error(ex);
            }
            // A PinUnspecified result with no passcode is reported as Success. Callers
            // therefore see success together with an empty passcode and must treat the empty value
            // as "PIN still needed". Any other error code is passed through unchanged.
            if (errCode == EnumTokenError.PinUnspecified && string.IsNullOrEmpty(passcode))
            {
                // Ignored the error as it can be handled. 
                errCode = EnumTokenError.Success;
            }
            return errCode;
        }

        /// <summary>
        /// Picks the account for a mobile-data home network. The device's own home network number
        /// comes first, and homeNetNumber is used only when that is empty. The directory's account
        /// is preferred, with the MobileData settings from configuration as the fallback.
        /// </summary>
        public bool GetAccountNameForMBNetwork(string homeNetNumber, out string accountName)
        {
            string AcccountName = string.Empty;
            string DirectoryID = string.Empty;
            string DirectoryAccountName = string.Empty;
            string Prefix = string.Empty, Suffix = string.Empty;
            string AuthFormat = string.Empty;
            bool bIsUsidRequired = false;

            string dialNum = MBHelper.Instance.GetHomeNetworkNumber();
            if (string.IsNullOrEmpty(dialNum))
                dialNum = homeNetNumber;

            // Get the active Home Network Number
            if (!MBHelper.Instance.GetDirectoryInformation(dialNum, ref DirectoryID, ref DirectoryAccountName, ref Prefix, ref Suffix, ref AuthFormat, ref bIsUsidRequired))
            {
                // If the active Home Network Number doesn't have 
                // a USID flag, conduct a sub-string search instead
                if (dialNum.Length > 5)
                {
                    // Example: a number "1234567" that matches no directory is retried as "12345".
                    // A number of five characters or fewer gets no second lookup, and DirectoryID
                    // then stays empty.
                    dialNum = dialNum.Substring(0, 5);

                    // Get the active Home Network Number
                    MBHelper.Instance.GetDirectoryInformation(dialNum, ref DirectoryID, ref DirectoryAccountName, ref Prefix, ref Suffix, ref AuthFormat, ref bIsUsidRequired);
                }
            }

            string overriddenAuthFormat = string.Empty;
            ConfigManager cfgMgr = ConfigManager.ConfigManagerInstance;
            // The account configured for MobileData is used whenever the directory lookup reports
            // false, including when DirectoryID is still empty after both searches failed.
            if (!cfgMgr.GetAuthInfoByDirectory(DirectoryID, out AcccountName, out overriddenAuthFormat))
            {
                GetAuthInfoByMedia(EnumMediaType.MobileData, out AcccountName, out overriddenAuthFormat);
            }

            // return the sub set of data captured
            accountName = AcccountName;
            return true;
        }

        /// <summary>
        /// Builds an MBAccessEntry from apnInfo and applies it to the preferred mobile-data
        /// adapter. ERROR_SUCCESS comes only when the adapter accepts it. ERROR_NO_ACTIVE_DEVICE
        /// means no preferred adapter, ERROR_AUTH_DETAILS_REQUIRED means the account lacks a
        /// username or password, and ERROR_FAIL covers everything else, exceptions included.
        /// </summary>
        public EnumMBReturnCodes SetMBConnectionProfile(ApnInfo apnInfo)
        {
            EnumMBReturnCodes SetMBConnReturnCode = EnumMBReturnCodes.ERROR_FAIL;
            string FormattedUserName = string.Empty;
            string FormattedPassword = string.Empty;
            try
            {
                AuthenticationInfo authInfo;
                bool returnVal;
                if (apnInfo.UseSydeTixCredentials)
                {
                    string DirectoryID = string.Empty;
                    string DirectoryAccountName = string.Empty;
                    string Prefix = string.Empty;
                    string Suffix = string.Empty;
                    string AuthFormat = string.Empty;
                    bool bIsUsidRequired = false;

                    // Uses the same full-number-then-first-five-characters directory search as
                    // GetAccountNameForMBNetwork, with apnInfo.HNI as the fallback number.
                    string dialNum = MBHelper.Instance.GetHomeNetworkNumber();
                    if (string.IsNullOrEmpty(dialNum))
                        dialNum = apnInfo.HNI;

                    // Get the active Home Network Number
                    if (!MBHelper.Instance.GetDirectoryInformation(dialNum, ref DirectoryID, ref DirectoryAccountName,
                        ref Prefix, ref Suffix, ref AuthFormat, ref bIsUsidRequired))
                    {
                        // If the active Home Network Number doesn't have 
                        // a USID flag, conduct a sub-string search instead
                        if (dialNum.Length > 5)
                        {
                            dialNum = dialNum.Substring(0, 5);

                            // Get the active Home Network Number
                            MBHelper.Instance.GetDirectoryInformation(dialNum, ref DirectoryID, ref DirectoryAccountName,
                                ref Prefix, ref Suffix, ref AuthFormat, ref bIsUsidRequired);
                        }
                    }
                    string AccountName = null;
                    string overriddenAuthFormat = string.Empty;
                    bool usidReqd = false;
                    ConfigManager cfgMgr = ConfigManager.ConfigManagerInstance;
                    // The master account is read here but used only when neither the directory nor
                    // the MobileData settings name an account.
                    string masterAcct = MultiAccountMgr.Instance.GetMasterAccountName(false);
                    // Get Account name and overridden AuthFormat by Directory ID
                    if (!cfgMgr.GetAuthInfoByDirectory(DirectoryID, out AccountName, out overriddenAuthFormat))
                    {
                        // Get "Overridden" authformat by media type
                        GetAuthInfoByMedia(EnumMediaType.MobileData, out AccountName, out overriddenAuthFormat);
                    }

                    // The USID requirement follows the same directory-then-media fallback as the
                    // account name.
                    if (!cfgMgr.GetUsidflagByDirectory(DirectoryID, out usidReqd))
                    {
                        // Check Usid required setting by media type
                        cfgMgr.GetUsidflagByMedia(EnumMediaType.MobileData, out usidReqd);
                    }

                    //If parsed account name is null then pick up the master account
                    if (string.IsNullOrEmpty(AccountName))
                        AccountName = masterAcct;

                    if (!string.IsNullOrEmpty(AccountName))
                    {
                        // Get credentials for Account
                        authInfo = ConnectionsManagerUtil.GetAuthenticationInfo(AccountName);
                        LoginFormat lgnFrmt = new LoginFormat();
                        // Missing credentials end the whole call early, so no profile reaches the
                        // adapter.
                        if (authInfo == null || (string.IsNullOrEmpty(authInfo.Username)) || (string.IsNullOrEmpty(authInfo.Password)))
                        {
                            _log.Info("Username OR Password is empty retruning ERROR_AUTH_DETAILS_REQUIRED");
                            return EnumMBReturnCodes.ERROR_AUTH_DETAILS_REQUIRED;
                        }
                        // ISEEL is passed as false. If formatting fails, or no account name was
                        // found at all, FormattedUserName and FormattedPassword stay empty, and
                        // the profile is still applied with those empty values.
                        returnVal = lgnFrmt.GetLoginFormat(Prefix, Suffix, false, usidReqd, overriddenAuthFormat, ref authInfo);

                        if (returnVal)
                        {
                            FormattedUserName = authInfo.FormattedUsername;
                            FormattedPassword = authInfo.FormattedPassword;
                            _log.Info("formatted Username : {0}", authInfo.FormattedUsername);
                        }
                    }
                }

                MBAccessEntry apn = new MBAccessEntry();
                apn.AccessPointName = apnInfo.AccessPointName;
                apn.AuthenticationType = apnInfo.AuthenticationType;
                apn.DialNumber = apnInfo.DialNumber;
                apn.DirectoryAccountName = apnInfo.DirectoryAccountName;
                apn.DNSAddress = apnInfo.DNSAddress;
                apn.IpAddress = apnInfo.IpAddress;
                apn.PDPTypeSetting = apnInfo.PDPTypeSetting;
                apn.QOSLevel = apnInfo.QOSLevel;
                apn.UseSydeTixCredentials = apnInfo.UseSydeTixCredentials;

                if (apnInfo.UseSydeTixCredentials)
                {
                    apn.UserName = FormattedUserName;
                    apn.Password = FormattedPassword;
                }
                else
                {
                    apn.UserName = apnInfo.UserName;
                    apn.Password = apnInfo.Password;
                    // Domain is set only when the APN's own credentials are used. With SydeTix
                    // credentials it keeps the MBAccessEntry default.
                    apn.Domain = apnInfo.Domain;
                }

                AdapterCommon.GenericAdapter mbAdapter;
                MobilityServiceMediaManager.IMSMediaManager mediaManager = MobilityServiceMediaManager.MSMediaManager.GetInstance;
                if (mediaManager.GetPreferredAdapterByMedia(EnumMediaType.MobileData, out mbAdapter))
                {
                    MBAdapter objMBAdapter;
                    objMBAdapter = mbAdapter as MBAdapter;
                    // A preferred adapter that is not an MBAdapter, or one that rejects the
                    // profile, leaves the result at ERROR_FAIL.
                    if (objMBAdapter != null)
                    {
                        if (objMBAdapter.SetMBConnectionProfile(apn))
                            SetMBConnReturnCode = EnumMBReturnCodes.ERROR_SUCCESS;
                    }
                }
                else
                {
                    SetMBConnReturnCode = EnumMBReturnCodes.ERROR_NO_ACTIVE_DEVICE;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return SetMBConnReturnCode;
        }

        /// <summary>
        /// Returns true when any token account has the SoftToken type, matched ignoring case. The
        /// ForEach keeps scanning after a match but only ever sets true, so the order of accounts
        /// does not matter.
        /// </summary>
        public bool IsTokenAuthenticationEnabled()
        {
            bool retVal = false;
            try
            {
                var accountList = new List<AccountInfo>();

                //Get the account which has supports an authentication type as Token
                var tokenAccountList = GetTokenSupportedAccounts();
                if (tokenAccountList == null)
                {
                    retVal = false;
                    return retVal;
                }

                tokenAccountList.ForEach(token =>
                                           {
                                               if (token != null)
                                               {
                                                   if (string.Equals(token.TokenType, EnumTokenType.SoftToken.ToString(), StringComparison.OrdinalIgnoreCase))
                                                   {
                                                       retVal = true;
                                                   }
                                               }
                                           });

            }

            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return retVal;
        }

        /// <summary>
        /// Shared by GetConfigTokenProviderList, GeneratePasscode and IsTokenAuthenticationEnabled,
        /// which each filter the result further by token type or provider.
        /// </summary>
        internal List<AttributeToken> GetTokenSupportedAccounts()
        {
            var accountList = new List<AttributeToken>();
            //Get all the accounts
            var allAccountInfos = MultiAccountMgr.Instance.GetAccounts(ENUMACCOUNTOWNER.ADMIN);
            if (allAccountInfos != null && allAccountInfos.Count > 0)
            {
                // Only accounts owned by the Internet service are searched. Each contributes at
                // most one AttributeToken: the value under ATTR_TOKEN, and only when it really is
                // an AttributeToken with a non-empty TokenProvider. The list that comes back is
                // never null; with no accounts it is empty.
                allAccountInfos.ForEach(
                    acctInfo =>
                        {
                            //Each Account Info will have set of Attribute Information which will have key - value pair
							IAccountAttribute acctAttrib;
							// TryGetValue lets an account without a token attribute be skipped
							// quietly instead of throwing.
							if (acctInfo.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_TOKEN, out acctAttrib))
							{
                                var attributeToken = acctAttrib as AttributeToken;
                                if (attributeToken != null)
                                {
                                    //Get the Provider from Attribute Token
                                    if (!string.IsNullOrEmpty(attributeToken.TokenProvider))
                                    {
                                        accountList.Add(attributeToken);
                                    }
                                }

                            }
                        });
            }
            return accountList;
        }
        /// <summary>
        /// The connection-quality, auto-connect pause/resume and CBL initialization calls below
        /// pass straight to ConnectionsManager.
        /// </summary>
        public void TestConnectionQuality()
		{
			_connectionsManager.TestConnectionQuality();
		}

		public void CancelConnectionQualityTest()
		{
			_connectionsManager.CancelConnectionQualityTest();
		}

		public bool IsAutoConnectionQualityTestEnabled()
		{
			return _connectionsManager.IsAutoConnectionQualityTestEnabled();
		}

		public bool IsManualConnectionQualityTestEnabled()
		{
			return _connectionsManager.IsManualConnectionQualityTestEnabled();
		}

        public void PauseAutoConnect(OpenMobileNetwork network)
        {
            _connectionsManager.PauseAutoConnect(network);
        }

        public void ResumeAutoConnect()
        {
            _connectionsManager.ResumeAutoConnect();
        }

		public void CBLConnectionInit()
		{
			_connectionsManager.CBLConnectionInit();
		}
	  
        /// <summary>
        /// conEvt is filled directly by the network reporter. This method adds nothing of its own.
        /// </summary>
        public void GetReportableNetworks(out ConnectivityEventArg conEvt)
        {
            NetworkServices.NetworkService.NetworkReporter.GetReportableNetworks(out conEvt);
        }
	}
}
