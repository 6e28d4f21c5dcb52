using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.XPath;

using Microsoft.Win32;

using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.galroLor;
using sydeTix.galroLor.SmartCardUtil;
using sydeTix.SchemaContexts;
using sydeTix.SchemaGenerator;

namespace sydeTix.CampusConnHelper
{
    /// <summary>
    /// Base for one helper per authentication protocol. Subclasses build the network and user-data
    /// schema contexts, and this class turns them into profile XML and writes the registry
    /// settings.
    /// </summary>
    public abstract class CampusConnectionHelper
    {
        #region Constants

        //Parameter names and tokens
        private const string Domain = "domain";
        private const string Username = "username";
        /// <summary>
        /// Matched only at the start of the lowercased identity format, unlike domain and username,
        /// which are replaced anywhere.
        /// </summary>
        private const string Prefix = "<prefix>";

        private const string wifieapUserdataxmlfile = "wifi_eap_userData.xml";
        private const string wifieapUserdataxsltfile = "wifi_eap_userData.xslt";
        private const string wifieapxmlfile = "wifi_eap.xml";
        private const string wifieapxsltfile = "wifi_eap.xslt";
        #endregion

        #region Schema Categories
        public const string TrustedCACerts = "TrustedCACertificates";
        public const string UserCertificate = "UserCertificate";
        #endregion

        #region protected consts
        protected const int wzcPostRestartDelayTime = 15000;

        protected const string LocalMachine_AuthMode_RegistryPath = @"SOFTWARE\Microsoft\EAPOL\Parameters\General\Global";
        protected const string AuthMode = "AuthMode";
        protected const string WirelessZeroConfigSvc = "wzcsvc";

        /// <summary>
        /// Machine sid / user sid extracted from logged on user token / GUID
        /// </summary>
        private const string HKCU_USER_EAP_KEY = @"{0}\Software\Microsoft\EAPOL\UserEapInfo\{1}";
        #endregion protected consts


        protected CampusConMethod _connectionMethod = null;
        protected CampusNetworkProfile _networkProfile = null;

        //Logger
        protected IAppLog _log = new AppLog("`" + typeof(CampusConnectionHelper).Name + ": ", true);

        //Invalid characters 
        private readonly char[] _invalidCharsInMSPeapOuterIdentity = {'/', '\\', '"', 
                                                                     '[', ']', ':', '|',
                                                                     '<', '>', '+', '=',
                                                                     ';', ',', '?', '*', '@'};
        //This list of invalid characters are not invalid if they are not a part of the entire outer identity string
        private readonly List<char> _invalidIndependentCharsInMSPeapOuterIdentity = new List<char>(new char[] { '.', ' ' });

        protected UserInfo _currentUserInfo = null;
        protected string _outerEapMethod = string.Empty;
        protected string _innerEapMethod = String.Empty;
        
        internal bool IsPreLogonMode { get; private set; }

        protected string _authorId = string.Empty;

        /// <summary>
        /// network prefix configured for current network, is empty if not defined
        /// </summary>
        private readonly string _networkPrefix = string.Empty;

        /// <summary>
        /// network suffix configured for current network, is empty if not defined
        /// </summary>
        private readonly string _networkSuffix = string.Empty;

        #region Constructors

        /// <summary>
        /// constructor interface to create a new instance of connection helper object for campus connection
        /// </summary>
        /// <param name="campusProfile">Campus profile for the campus connection the system is connected to</param>
        /// <param name="campusConMethod">Campus connection method instance</param>
        public CampusConnectionHelper(CampusNetworkProfile campusProfile, CampusConMethod campusConMethod)
        {
            _networkProfile = campusProfile;
            _connectionMethod = campusConMethod;
            // Worked out once at construction. If a user logs on later, this object keeps
            // reporting pre-logon.
            IsPreLogonMode = RunningInPreLogonMode();
            _networkPrefix = campusProfile.Prefix;
            _networkSuffix = campusProfile.Suffix;
        }
        #endregion

        /// <summary>
        /// Set the user information. THis is used obtain SAR for forming identity and dictionary if configured.
        /// </summary>
        /// <param name="userInfo"></param>
        public void SetUserInfo(UserInfo userInfo)
        {
            // A null argument leaves any earlier user info in place, so this cannot clear it.
            if (userInfo != null)
            {
                _currentUserInfo = userInfo;
            }
        }

        /// <summary>
        /// Get the formatted identity string from user's saved certificate
        /// formatting is based on the criteria specified in the configuration file
        /// </summary>
        /// <param name="certSelectionCriterion">Certificate selection criteria from network settings</param>
        /// <param name="identityFormat">Identity format from network settings</param>
        /// <param name="identity">out identity</param>
        /// <returns>true if the operation is a success, false on failure</returns>
        public bool GetFormattedIdentityFromCert(Dictionary<string, string> certSelectionCriterion,
                                                        string identityFormat, ref string identity)
        {
            bool outcome = false;
            EnumCertStore certStore = EnumCertStore.CurrentUser;
            // Machine authentication reads the local machine store and every other mode reads the
            // current user store. Unlike the X509Certificate2 overload, this one ignores pre-logon
            // mode.
            if (_connectionMethod.AuthenticationMode.Equals("Machine", StringComparison.OrdinalIgnoreCase))
            {
                certStore = EnumCertStore.Machine;
            }

            CertificateUtility cUtil = new CertificateUtility();
            if ("SubjectAlternativeName" == identityFormat)
            {
                identity = cUtil.FindCertAndGetValue(certSelectionCriterion, certStore, StoreName.My,
                    CertificateUtility.EnumCertificateValueTypes.mSUBJECT_ALTERNATIVE_NAME);
            }
            else if ("IssuedTo" == identityFormat)
            {
                identity = cUtil.FindCertAndGetValue(certSelectionCriterion, certStore, StoreName.My,
                    CertificateUtility.EnumCertificateValueTypes.mSUBJECT_NAME);
            }

            // An identityFormat other than the two handled leaves identity as the caller passed
            // it, so a non-empty incoming value still returns true.
            if (!string.IsNullOrEmpty(identity))
            {
                outcome = true;
            }

            return outcome;
        }

        /// <summary>
        /// Resolve the format in the given account and stores in identity reference parameter
        /// </summary>
        /// <param name="accountName">Account for which the dictionary needs to be resolved</param>
        /// <param name="identityFormat">Identity format as configured in npe profile</param>
        /// <param name="identity">identity in the closure</param>
        /// <returns>True if the operation is a success, else false on failure</returns>
        public bool GetFormattedIdentityFromAccount(String accountName, String identityFormat, ref string identity)
        {
            bool outcome = false;

            if (_currentUserInfo != null)
            {
                // Lowercasing the whole format first makes token matching case-insensitive, but
                // the literal text around the tokens also ends up lowercase.
                identity = identityFormat.ToLower();

                //for "domain" replace with the domain associated with the account
                identity = identity.Replace(Domain, _currentUserInfo.DomainName);

                //for "username" replace with username associated with the account
                identity = identity.Replace(Username, _currentUserInfo.UserName);

                //for <profix>, replace it with the appropiate prefix associated with the account
                if (identityFormat.ToLower().StartsWith(Prefix))
                {
                    String prefix = string.Empty;

                    //Get the prefix associated with the account
                    prefix = AccountsHelper.GetPrefix(_currentUserInfo.AccountName);

                    // An account with no prefix attribute just has the token removed, since
                    // GetPrefix returns an empty string.
                    identity = identity.Replace(Prefix, prefix);
                }
                outcome = true;
            }
            else
            {
                _log.Info("User information for account {0}, not found", accountName);
            }

            return outcome;

        }
        
        //Privates 
        protected string ConvertToWlanAuthFormat(string engineAuthFormat)
        {
            // Any value other than exactly "User" or "Machine" (case-sensitive) maps to an empty
            // string.
            string authFormat = string.Empty;

            switch (engineAuthFormat)
            {
                case "User":
                    authFormat = "user";
                    break;
                case "Machine":
                    authFormat = "machine";
                    break;
            }

            return authFormat;
        }

        protected string ConvertToWlanSecurityTypeFormat(string securityType)
        {
            string wlanSecType = string.Empty;

            // Only "open", in any case, is lowercased. Every other security type passes through
            // unchanged.
            if (string.Equals(securityType, "OPEN".ToLower(), StringComparison.OrdinalIgnoreCase))
            {
                wlanSecType = securityType.ToLower();
            }
            else
            {
                wlanSecType = securityType;
            }

            return wlanSecType;
        }

        /// <summary>
        /// This function gets the thumbprint of the 
        /// CA certificates listed in the configuration file.
        /// The value to each selected CA thumbprint, is then, set 
        /// in the ServerValidation/TrustedRootCA element in the 
        /// resulting config.
        /// </summary>
        /// <returns>bool indicating success/failure</returns>
        protected virtual EnumErrorCode SetServerValidationParams(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode errCode = EnumErrorCode.ERROR_SUCCESS;
            // With server validation off, no trusted CA category or server names are written to
            // the context.
            if (!_connectionMethod.ValidateServerCertificate)
            {
                _log.Info("Setting server certs not required, Server validation not set.");
                return errCode;
            }

            const string certCategory = TrustedCACerts;
            schemaContext.SetCategory(certCategory);


            bool outcome = true;
            CertificateUtility certUtil = new CertificateUtility();

            //Use all trusted CA names if any CA is trusted, else the configured trusted CA list
            List<string> certNameList = _connectionMethod.TrustAnyCA
                ? certUtil.GetTrustedCANames(EnumCertStore.Both)
                : _connectionMethod.TrustedCAList;

            List<string> trustedCAThumbprintList = null;

            outcome = certUtil.GetThumbPrintOfCerts(certNameList, EnumCertStore.Both, StoreName.Root,
                                                                out trustedCAThumbprintList);
            if (outcome)
            {
                foreach (string thumbPrint in trustedCAThumbprintList)
                {
                    schemaContext.AddValueToCategory(certCategory, thumbPrint);
                }

                // The first count is always the configured list, even when TrustAnyCA supplied the
                // names, so the two numbers can differ.
                _log.Info("Number of trusted CA selected for server validation = {0}, number of CA's found = {1}",
                    _connectionMethod.TrustedCAList.Count, trustedCAThumbprintList.Count);
            }
            else
            {
                _log.Error("No trusted CA certificate could be found. Cannot continue connection.");

                errCode = EnumErrorCode.ERROR_CAMPUS_NO_TRUSTED_CA_FOUND;
            }

            //Add the server names for CA certificate
            if (_connectionMethod.ServerNames != null)
            {
                schemaContext.SetServerNames(_connectionMethod.ServerNames);
            }

            return errCode;
        }

        /// <summary>
        /// generic par values such as profile name or xml schema version etc.
        /// </summary>
        /// <returns>true on success, false on failure</returns>
        protected EnumErrorCode SetGenericParamValues(ref WlanSchemaContext schemaContext)
        {    
            // major and monior os versions
            OperatingSystem osVersion = Environment.OSVersion;
            schemaContext.SetOSMajorVersion(osVersion.Version.Major);
            schemaContext.SetOSMinorVersion(osVersion.Version.Minor);
                
            return EnumErrorCode.ERROR_SUCCESS;
        }

        protected EnumErrorCode ConvertToNetworkProfileXml(WlanSchemaContext schemaContext, ref string profileXml)
        {
            // Starts as failure so that any exception from the transform leaves failure as the
            // result.
            EnumErrorCode errCode = EnumErrorCode.ERROR_FAIL;
            try
            {
                // Both the XSLT and the XML input are read from the application base directory.
                string workingDir = AppDomain.CurrentDomain.BaseDirectory;

                String xsltPath = System.IO.Path.Combine(workingDir, wifieapxsltfile);
                String xmlInputPath = System.IO.Path.Combine(workingDir, wifieapxmlfile);

                // OS version values must be in the context before the transform, because the
                // stylesheet reads them.
                SetGenericParamValues(ref schemaContext);

                profileXml = String.Empty;

                XslTransformationManager transformMgr = new XslTransformationManager();
                bool outcome = transformMgr.Transform(xsltPath, xmlInputPath, schemaContext,
                    "http://sydeTixNativeWiFi", out profileXml);

                if (outcome)
                {
                    errCode = EnumErrorCode.ERROR_SUCCESS;
                }
                else
                {
                    _log.Error("Conversion of Network schema {0} to network profile Xml failed", _connectionMethod.Name);
                }

            }
            catch (Exception e)
            {
                errCode = EnumErrorCode.ERROR_FAIL;
                _log.Info(e);;
            }
            return errCode;
        }


        protected EnumErrorCode ConvertToUserProfileXml(WlanSchemaContext schemaContext,
                                                        ref string userProfileXml)
        {
            // Unlike the network profile, this transform does not add the generic OS version
            // values to the context.
            EnumErrorCode errCode = EnumErrorCode.ERROR_FAIL;
            try
            {
                string workingDir = AppDomain.CurrentDomain.BaseDirectory;
                String xsltPath = System.IO.Path.Combine(workingDir, wifieapUserdataxsltfile);
                String xmlInputPath = System.IO.Path.Combine(workingDir, wifieapUserdataxmlfile);

                userProfileXml = String.Empty;

                XslTransformationManager transformMgr = new XslTransformationManager();
                bool outcome = transformMgr.Transform(xsltPath, xmlInputPath, schemaContext,
                    "http://sydeTixNativeWiFi", out userProfileXml);

                if (!outcome)
                {
                    _log.Error("Conversion of Network schema {0} to user profile Xml failed", _connectionMethod.Name);

                    errCode = EnumErrorCode.ERROR_FAIL;
                }
                else
                {
                    errCode = EnumErrorCode.ERROR_SUCCESS;
                }

            }
            catch (Exception e)
            {
                // The exception is dropped without logging, so a failure here looks the same as a
                // failed transform minus its log line.
                return EnumErrorCode.ERROR_FAIL;
            }
            return errCode;
        }
        
        /// <summary>
        /// Overridable method for actual protocol specific impl.
        /// </summary>
        /// <returns>Error code indicating success or failure</returns>
        public virtual EnumErrorCode SetProtocolUserInformation(string strGUID)
        {
            return SetUserInformation(strGUID);
        }

        #region Virtual functions for network and user profile
        /// <summary>
        /// This function invokes the flow specific methods to fill in network
        /// profile details and convert them to corresponding XML string
        /// </summary>
        /// <returns>Returns the EnumErrorCode for success or failure</returns>
        public virtual EnumErrorCode GetCampusNetworkProfileXml(ref string profileXml)
        {
            WlanSchemaContext schemaContext = null;
            // Each step runs only if the one before succeeded. On XP the WZC auth mode is adjusted
            // only after the XML has been produced.
            EnumErrorCode errCode = CreateNetworkSchemaContext(ref schemaContext);

            if (EnumErrorCode.ERROR_SUCCESS == errCode)
            {
                errCode = ConvertToNetworkProfileXml(schemaContext, ref profileXml);
            }

            if (EnumErrorCode.ERROR_SUCCESS == errCode)
            {
                errCode = ConfigureWZCAuthModeSetting();
            }

            return errCode;
        }
        /// <summary>
        /// This function invokes the flow specific methods to fill in user
        /// profile details and convert them to corresponding XML string
        /// </summary>
        /// <param name="userProfileXml"></param>
        /// <returns>Returns the EnumErrorCode for success or failure</returns>
        public virtual EnumErrorCode GetCampusUserProfileXml(ref string userProfileXml)
        {
            WlanSchemaContext schemaContext = null;
            EnumErrorCode errCode = CreateUserDataSchemaContext(ref schemaContext);

            if (EnumErrorCode.ERROR_SUCCESS == errCode)
            {
                errCode = ConvertToUserProfileXml(schemaContext, ref userProfileXml);
            }

            return errCode;
        }
        protected abstract EnumErrorCode CreateNetworkSchemaContext(ref WlanSchemaContext networkSchemaContext);
        protected abstract EnumErrorCode CreateUserDataSchemaContext(ref WlanSchemaContext userSchemaContext);
        protected abstract EnumErrorCode SetUserInformation(string strGUID);
        #endregion

        /// <summary>
        /// Verifies the thumbprint of the selected certifcate and sets the certificate first
        /// available connection. If this does not succeed then try other listed algorithms
        /// </summary>
        /// <returns>EnumErrorCode which indictaes if the certs are properly setup</returns>
        protected EnumErrorCode CheckMachineCertAvailability()
        {
            // Only checks that a matching certificate exists in the local machine My store. The
            // thumbprint is not kept.
            EnumErrorCode errCode = EnumErrorCode.ERROR_SUCCESS;

            CertificateUtility certUtil = new CertificateUtility();
            string machineCertThumbPrint = certUtil.FindCertAndGetValue(_connectionMethod.CertSelectionCriteria,
            EnumCertStore.Machine, StoreName.My, CertificateUtility.EnumCertificateValueTypes.mTHUMBPRINT);

            if (string.IsNullOrEmpty(machineCertThumbPrint))
            {
                errCode = EnumErrorCode.ERROR_CAMPUS_MACHINE_CERT_NOT_FOUND;
                _log.Info("Did not find any machine certificates matching the selection criterion, authentication failed");
            }

            return errCode;
        }

        #region Identity format

        protected string GetPredefinedIdentityFormat(string format)
        {
            string preDefinedFormat = format;
            // The literal "empty" is how configuration asks for an empty identity. Any other value
            // is returned unchanged.
            if (format == "empty")
            {
                preDefinedFormat = String.Empty;
            }
            return preDefinedFormat;
        }

        #endregion Identity format

        #region user Info validation APIs
        /// <summary>
        /// Check validity of userinformation (name, domain, pwd) as required by the autentication method
        /// </summary>
        /// <param name="userInfo"></param>
        /// <returns>EnumErrorCode</returns>
        protected EnumErrorCode ValidateUserInfo(UserInfo userInfo)
        {
            return ValidateUserInfo(userInfo, EnumUserInfoValidationType.All);
        }

        /// <summary>
        /// Check validity of userinformation as required by the autentication method
        /// </summary>
        /// <param name="userInfo"></param>
        /// <param name="validationType"></param>
        /// <returns>EnumErrorCode</returns>
        protected EnumErrorCode ValidateUserInfo(UserInfo userInfo, EnumUserInfoValidationType validationType)
        {
            // Starts as unavailable so that every failed check returns it. Only the final else
            // sets success.
            EnumErrorCode errCode = EnumErrorCode.ERROR_CAMPUS_WRONG_OR_MISSING_CREDENTIALS;
            bool verifyPassword = false;
            bool verifyDomain = false;
            if (validationType == EnumUserInfoValidationType.All)
            {
                verifyPassword = true;
                verifyDomain = true;
            }
            else
            {
                verifyPassword = (validationType == EnumUserInfoValidationType.Username_Password);
                verifyDomain = (validationType == EnumUserInfoValidationType.Username_Domain);
            }
            bool needsDomain = (_connectionMethod.InnerTunnelIdentity.IdentityFormat.ToLower().Contains(Domain));

            if (String.IsNullOrEmpty(userInfo.UserName))
            {
                _log.Info("Username cannot be empty");
            }
            else if (verifyPassword == true && String.IsNullOrEmpty(userInfo.Password))
            {
                _log.Info("Password cannot be empty");
            }
            else if (verifyDomain == true && needsDomain && String.IsNullOrEmpty(userInfo.DomainName))
            {
                _log.Info("Domain cannot be empty");
            }
            else
            {
                errCode = EnumErrorCode.ERROR_SUCCESS;
            }


            return errCode;
        }
        /// <summary>
        /// Null is invalid and the empty string is valid. Otherwise the string must contain none of
        /// the listed characters and at least one character besides '.' and ' '. For example,
        /// "anon" passes, " . " fails and "a@b" fails.
        /// </summary>
        protected bool IsValidIdentityPrivacyString(string identity)
        {
            bool outcome = false;
            if (identity != null)
            {
                if (identity == String.Empty)
                {
                    outcome = true;
                }
                else
                {
                    if (identity.IndexOfAny(_invalidCharsInMSPeapOuterIdentity) < 0)
                    {
                        foreach (char character in identity)
                        {
                            if (!_invalidIndependentCharsInMSPeapOuterIdentity.Contains(character))
                            {
                                //One difference from MSDN: if there are any separators 
                                //other than MS specified, then they are not ignored--
                                //It's simpler to say that a single valid character means
                                //this is a valid outer identity string. There's no code
                                //in the engine right now that allows removed invalid
                                //characters (and thus, there's no code that shows outer identity
                                //reconfiguration and presentation to user).
                                outcome = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        outcome = false;
                    }
                }
            }

            return outcome;
        }
        #endregion user Info validation APIs

        #region cert hepler methods

        protected string GetUserCertThumbPrint()
        {
            //Get Client Certificate hash
            /* Add to search criteria the Enhanced Key Usage for Clinet Authentication */
            CertificateUtility certUtil = new CertificateUtility();

            // Remove first because Add throws on a duplicate key. 1.3.6.1.5.5.7.3.2 is the client
            // authentication EKU. This changes the shared selection criteria for later lookups as
            // well.
            _connectionMethod.CertSelectionCriteria.Remove("Enhanced Key Usage");   // may already be there
            _connectionMethod.CertSelectionCriteria.Add("Enhanced Key Usage", "1.3.6.1.5.5.7.3.2");

            return certUtil.FindCertAndGetValue(_connectionMethod.CertSelectionCriteria,
                EnumCertStore.CurrentUser, StoreName.My, CertificateUtility.EnumCertificateValueTypes.mTHUMBPRINT);
        }

        /// <summary>
        /// Compares the authentication mode of the cam on network to the value held by WZC service (accessed
        /// via a registry).If the values differ it determines that a switch is required.
        /// </summary>
        /// <param name="authModeValue">if the function returns true, this value holds value supported by catwalk connection</param>
        /// <exception cref="SecurityException">Access to the corresponding registry is not allowed</exception>
        /// <returns>true if WZC switch is required</returns>
        /// <remarks>
        /// authMode value         Connection type
        /// -------------- -------------------------------------------
        /// 1 (0x0001)        802.1X User Authentication
        /// 2 (0x0002)        802.1X Machine Authentication
        /// 3 (0x0003)        802.1X Guest Authentication
        /// 4 (0x0004)        802.1X Fail-Through
        /// </remarks>
        protected bool IsAuthModeSwitchRequired(out XPAuthModesEnum authModeValue)
        {
            string connAuthMode = ConvertToWlanAuthFormat(_connectionMethod.AuthenticationMode);

            _log.Info("AuthMode configured = {0}", connAuthMode);

            bool switchNeeded = false;
            authModeValue = XPAuthModesEnum.Default;
            try
            {
                using (RegistryKey subKey =
                    Registry.LocalMachine.OpenSubKey(LocalMachine_AuthMode_RegistryPath, false))
                {
                    if (subKey != null)
                    {
                        // A missing value makes GetValue return null, and the cast then throws
                        // into the catch below.
                        XPAuthModesEnum registryValue = (XPAuthModesEnum)subKey.GetValue(AuthMode);

                        switch (registryValue)
                        {
                            // The new value set in each case is the opposite of the current
                            // registry value, not the mode the connection is configured for.
                            case XPAuthModesEnum.Default:
                                break;
                            case XPAuthModesEnum.UserOnly:
                                if (connAuthMode != "user")
                                {
                                    switchNeeded = true;
                                    authModeValue = XPAuthModesEnum.MachineOnly;
                                }
                                break;
                            case XPAuthModesEnum.MachineOnly:
                                if (connAuthMode != "machine")
                                {
                                    switchNeeded = true;
                                    authModeValue = XPAuthModesEnum.UserOnly;
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.Info(e);
                // When the registry cannot be read, a switch is forced only for machine
                // authentication.
                if (connAuthMode == "machine")
                {
                    switchNeeded = true;
                    authModeValue = XPAuthModesEnum.MachineOnly;

                    _log.Error("The campus connection method tied with this network is configured for machine atuhentication." +
                               "Please create a registry entry HKLM\\{0}\\{1} with DWORD value 2. Then either restart machine or run \"net stop wzcsvc\" and \"net start wzcssvc\" to enable this setting.",
                               LocalMachine_AuthMode_RegistryPath, AuthMode);
                }
            }

            return switchNeeded;
        }

        /// <summary>
        /// Modifies the WZC auth mode to the new value and restarts the service.
        /// </summary>
        /// <param name="authMode">the new auth mode to apply</param>
        /// <returns>true if the action was successful</returns>
        protected bool SetAuthModeForXP(XPAuthModesEnum authMode)
        {
            bool result = true;
            try
            {
                using (RegistryKey subKey =
                    Registry.LocalMachine.OpenSubKey(LocalMachine_AuthMode_RegistryPath, true))
                {
                    // If the key is missing, OpenSubKey returns null, and the
                    // NullReferenceException lands in the catch and returns false.
                    subKey.SetValue(AuthMode, authMode, RegistryValueKind.DWord);
                }

                // After the restart, the service utility waits 15000 ms (wzcPostRestartDelayTime).
                ServiceControllerUtility svcCtrl = new ServiceControllerUtility(wzcPostRestartDelayTime);
                result = svcCtrl.RestartSvc(WirelessZeroConfigSvc);

                _log.Info("Authmode is set to {0} in registry and restarted service with return={1}", authMode, result);
            }
            catch (Exception e)
            {
                _log.Error(e);
                result = false;
            }
            
            return result;
        }

        /// <summary>
        /// Does the required auth mode switching
        /// </summary>
        /// <returns></returns>
        protected EnumErrorCode ConfigureWZCAuthModeSetting()
        {
            EnumErrorCode outcome = EnumErrorCode.ERROR_SUCCESS;

            // The WZC auth-mode registry setting applies only before Vista. Newer systems skip it.
            if (WinVersion.VistaOrAbove)
            {
                return outcome;
            }

            XPAuthModesEnum authMode;

            bool switchNeeded = IsAuthModeSwitchRequired(out authMode);

            if (switchNeeded && !SetAuthModeForXP(authMode))
            {
                outcome = EnumErrorCode.ERROR_FAIL;
            }

            return outcome;
        }

        /// <summary>
        /// Sets the user data to the registry. This data is retrieved by EAPHOST while authenticting.
        /// Thus this is relevent only to post-logon modes
        /// </summary>
        /// <param name="strGUID">GUID of the interface</param>
        /// <param name="userDataBytes">The user data as a byte array</param>
        /// <returns>Result indicating success or failure</returns>
        public EnumErrorCode SetUserDataToRegistry(string strGUID, byte[] userDataBytes)
        {
            EnumErrorCode outcome = EnumErrorCode.ERROR_FAIL;

            try
            {
                string userSID = CurrentUserUtils.GetLoggedOnUserSID();

                string fullKeyPath = string.Format(HKCU_USER_EAP_KEY, userSID, strGUID);

                // CreateSubKey opens the key if it exists and creates it otherwise, so repeated
                // calls overwrite value "1".
                using (RegistryKey subKey = Registry.Users.CreateSubKey(fullKeyPath))
                {
                    if (subKey != null)
                    {
                        subKey.SetValue("1", userDataBytes);
                        outcome = EnumErrorCode.ERROR_SUCCESS;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return outcome;
        }

        protected void DetermineCertLocation()
        {
            // A location already configured is kept. Otherwise it defaults to CryptoAPI, and only
            // user authentication with a smart card inserted switches it to SmartCard.
            if (String.IsNullOrEmpty(_connectionMethod.CertPhysicalLocation))
            {
                _connectionMethod.CertPhysicalLocation = EnumCertPhysicalLocation.Local.ToString();
                if ("User".ToLower() == _connectionMethod.AuthenticationMode.ToLower())
                {
                    SmartCardHelper scHelper = new SmartCardHelper();
                    if (scHelper.IsSmartCardInserted())
                    {
                        _connectionMethod.CertPhysicalLocation = EnumCertPhysicalLocation.SmartCard.ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Selects the cert matching the criteria in the current user store
        /// </summary>
        /// <param name="selectedCert"></param>
        /// <returns></returns>
        protected EnumErrorCode SelectLocalCertForAuth(out X509Certificate2 selectedCert)
        {
            CertificateUtility certUtil = new CertificateUtility();
            EnumCertStore certStore = EnumCertStore.CurrentUser;

            // see IE68879 for why IsPreLogonMode
            if (_connectionMethod.AuthenticationMode.Equals("Machine", StringComparison.OrdinalIgnoreCase) || IsPreLogonMode)
                certStore = EnumCertStore.Machine;

            return certUtil.SelectLocalCertForAuth(_connectionMethod.CertSelectionCriteria, certStore, StoreName.My, out selectedCert);
        }

        /// <summary>
        ///  Get the formatted identity string from user's saved certificate
        /// formatting is based on the criteria specified in the configuration file
        /// </summary>
        /// <param name="cert">The certificate to use</param>
        /// <param name="identityFormat">Identity format from network settings</param>
        /// <param name="identity">out identity</param>
        /// <returns>true if the operation is a success, false on failure</returns>
        public bool GetFormattedIdentityFromCert(X509Certificate2 cert, string identityFormat, ref string identity)
        {
            bool outcome = false;
            EnumCertStore certStore = EnumCertStore.CurrentUser;
            // Unlike the overload above, this compares case-sensitively and also sends pre-logon
            // to the machine store.
            if ("Machine" == _connectionMethod.AuthenticationMode || IsPreLogonMode)
            {
                certStore = EnumCertStore.Machine;
            }

            if (cert == null)
            {
                _log.Error ("Certificate not initialized");
                return outcome;
            }

            switch (identityFormat)
            {
                case "SubjectAlternativeName":
                    identity = CertificateUtility.GetCertificatePropertyValue(cert, certStore,
                    CertificateUtility.EnumCertificateValueTypes.mSUBJECT_ALTERNATIVE_NAME);
                    break;

                case "IssuedTo":
                    identity = CertificateUtility.GetCertificatePropertyValue(cert, certStore,
                    CertificateUtility.EnumCertificateValueTypes.mSUBJECT_NAME);
                    break;

                default:
                    _log.Info("Identity format = {0}, not supported", identityFormat);
                    break;
            }

            if (!string.IsNullOrEmpty(identity))
            {
                outcome = true;
            }

            return outcome;
        }
        protected bool RunningInPreLogonMode()
        {
            // if there is logged in user, we are not in preLogon
            bool isPreLogonMode = string.IsNullOrEmpty(CurrentUserUtils.GetCurrentLoggedInUsername());
            if (isPreLogonMode)
                _log.Info("running in pre-logon mode");
            else
                _log.Info("running in post-logon mode");

            return isPreLogonMode;
        }

        protected void SetLogonModeSettings(ref WlanSchemaContext wlanSchema)
        {
            if (wlanSchema != null)
            {
                // Case-sensitive match on "User". Any other spelling falls through to
                // ConvertToWlanAuthFormat.
                if (_connectionMethod.AuthenticationMode == "User" && IsPreLogonMode)
                {
                    /* For User campus connection if post-logon user info is not available then check
                    in pre-logon mode by passing the authmode="machineOrUser" and logonmode="preLogon" */
                    wlanSchema.SetLogonMode("preLogon");
                    wlanSchema.SetAuthMode("machineOrUser");
                }
                else
                {
                    // AuthMode
                    string authMode = ConvertToWlanAuthFormat(_connectionMethod.AuthenticationMode);
                    wlanSchema.SetAuthMode(authMode);
                }
            }
        }

        protected void AddPrefix(ref string identity)
        {
            // Prefix and suffix come from the network profile and are fixed at construction. They
            // may be null, which concatenation treats as empty.
            identity = _networkPrefix + identity;
        }

        protected void AddSuffix(ref string identity)
        {
            identity = identity + _networkSuffix;
        }
        #endregion cert hepler methods

        #region registry write operations

        /// <summary>
        /// Sets the string as user data in the required registry property.
        /// Used only in case of eapHost based campus
        /// </summary>
        /// <returns>Result indicating success or failure</returns>
        public EnumErrorCode SetUserDataToEapHostRegistry(byte[] userDataBytes, _EAP_METHOD_TYPE eapType)
        {
            EnumErrorCode outcome = EnumErrorCode.ERROR_FAIL;

            int intEapType = (int)eapType;
            try
            {
                // The key path includes _authorId and the EAP type number. While _authorId is
                // still empty, the path has an empty segment.
                string registyPath = Consts.LocalMachine_EapMethodsRegistryPath + @"\" + _authorId + @"\" + intEapType + @"\Data";

                using (RegistryKey subKey = Registry.LocalMachine.CreateSubKey(registyPath))
                {
                    if (subKey != null)
                    {
                        subKey.SetValue("UserData", userDataBytes, RegistryValueKind.Binary);
                        outcome = EnumErrorCode.ERROR_SUCCESS;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return outcome;
        }

        #endregion registry write operations

        /// <summary>
        /// The numbers are the EAP method type codes used in the EapHost registry path.
        /// </summary>
        public enum _EAP_METHOD_TYPE
        {
            None = 0,

            GTC = 6,

            TLS = 13,

            LEAP = 17,

            PEAP = 25,    // (PEAP)

            MSCHAPV2 = 26,    // Type (MS-CHAP-V2)

            FAST = 43,    // EAP-FAST Type

            TTLS = 21,    // EAP-TTLS Type
        }

        /// <summary>
        /// Values match the AuthMode DWORD under the EAPOL Global registry key.
        /// </summary>
        protected enum XPAuthModesEnum
        {
            Default = 0,
            UserOnly = 1,
            MachineOnly = 2
        }

        /// <summary>
        /// Implementer's can override this method if the user info needs to be present before the connection can be initiated
        /// </summary>
        /// <returns></returns>
        public virtual bool WriteUserInfoAsProfileXml()
        {
            return true;
        }

    }
}
