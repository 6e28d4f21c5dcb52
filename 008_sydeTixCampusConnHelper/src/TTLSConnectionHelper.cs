using System;
using sydeTix.SchemaContexts;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.OCRConfigMgr;

namespace sydeTix.CampusConnHelper
{
    /// <summary>
    /// this class is used to implement TTLS-PAP and TTLS-MSCHAPV2 inner methods of TTLS campus connections
    /// </summary>
    public class TTLSConnectionHelper : CampusConnectionHelper
    {
        /// <summary>
        /// The author id is 2526 from the start, so identity and registration checks use the
        /// separately registered TTLS module.
        /// </summary>
        public TTLSConnectionHelper(CampusNetworkProfile networkProfile, CampusConMethod connectionMethod)
            : base(networkProfile, connectionMethod)
        {
            _outerEapMethod = Convert.ToString((int)_EAP_METHOD_TYPE.TTLS);
            _innerEapMethod = Convert.ToString((int)_EAP_METHOD_TYPE.None);
            _authorId = Convert.ToString(2526);
        }
 
       
        #region User Profile

        /// <summary>
        /// Get the Outer Identity type
        /// </summary>
        /// <returns></returns>
        private bool GetOuterIdentity(ref string identity)
        {
            bool bVal = true;
            switch (_connectionMethod.OuterTunnelIdentity.IdentityType)
            {
                case "DefinedCredentialSource":
                    // Do not use UPN always. currently, we have use cases to use UPN. will change as and when and a new xml comes that doesn't send the UPN.
                    if ("Account" == _connectionMethod.CredentialSource
                        && !IsPreLogonMode)
                    {
                        bVal = GetFormattedIdentityFromAccount(_connectionMethod.AccountName, _connectionMethod.OuterTunnelIdentity.IdentityFormat, ref identity);
                        if (bVal)
                        {
                            // The prefix and suffix are added only after a successful format.
                            AddPrefix(ref identity);
                            AddSuffix(ref identity);
                        }
                    }
                    else
                    {
                        bVal = false;
                    }
                    break;
                case "UserSpecified":
                    identity = _connectionMethod.OuterTunnelIdentity.IdentityFormatValue;
                    break;
                case "Predefined":
                    identity = GetPredefinedIdentityFormat(_connectionMethod.OuterTunnelIdentity.IdentityFormat);
                    break;
                default:
                    _log.Info("Outer Identity type {0} not valid for TTLS_PAP", _connectionMethod.OuterTunnelIdentity.IdentityFormat);
                    bVal = false;
                    break;
            }
            return bVal;
        }

        private bool GetInnerIdentity(ref string identity)
        {
            return GetFormattedIdentityFromAccount(_connectionMethod.AccountName, _connectionMethod.InnerTunnelIdentity.IdentityFormat, ref identity);
        }
        /// <summary>
        /// determine whether the outer identity can not be left to anonymous
        /// </summary>
        /// <returns></returns>
        private bool IsPrivateOuterIdentity()
        {
            bool retVal = false;

            switch (_connectionMethod.OuterTunnelIdentity.IdentityType)
            {
                case "Predefined":
                    {
                        string format = _connectionMethod.OuterTunnelIdentity.IdentityFormat;
                        switch (format)
                        {
                            case "anonymous":
                            case "empty":
                                retVal = true;
                                break;
                        }
                    }
                    break;

                case "UserSpecified":
                    retVal = true;
                    break;

                case "DefinedCredentialSource":
                    retVal = false;
                    break;
            }

            return retVal;
        }

        private EnumErrorCode SetAuthInfoIntoWlanSchema(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;
            string strUserId = string.Empty;

            // The inner identity is built only when a user name and domain are present. Otherwise
            // the validation error is returned.
            retVal = ValidateUserInfo(_currentUserInfo, EnumUserInfoValidationType.Username_Domain);

            if (EnumErrorCode.ERROR_SUCCESS == retVal)
            {
                // get derived identity from the user account information
                // typically we will use this for inner identity for EAPs other than EAP-GPSK 
                // (in EAP-GPSK this is not required, hence it can be host name or something else)
                string InnerUserName = string.Empty;
                // A failed format leaves the user name empty, and the result is still NoError.
                GetInnerIdentity(ref InnerUserName);

                // These value have to be modified when the user changes
                schemaContext.SetUserName(InnerUserName);

                retVal = EnumErrorCode.ERROR_SUCCESS;
            }

            return retVal;
        }

        protected override EnumErrorCode CreateUserDataSchemaContext(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;

            // check if connection method is user-level. 
            if (_connectionMethod.AuthenticationMode.ToLower() == "Machine".ToLower()
                || _connectionMethod.CredentialSource.ToLower() == "WindowsLogon".ToLower())
            {
                retVal = EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED;
                _log.Info("The network has not been configured for user authentication, hence not generating user profile.");
            }
            else if (IsPreLogonMode)
            {
                retVal = EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED;
                _log.Info("OM is running in pre-logon, not generating user XML");
            }
            else
            {
                // create the WLAN schema object. Some places use GUID.ToString() as ID. Use it consistently                

                schemaContext = new WlanSchemaContext(_networkProfile.SSID, // WLAN profile name
                                    string.Empty,     // SSID
                                    string.Empty,     // security type
                                    _authorId,        // author Id - default is null
                                    _outerEapMethod,  // outer eap method id
                                    _innerEapMethod,  // inner eap method id
                                    string.Empty); // eap config data

                // prepare the schema data for the specified user/identity
                retVal = SetAuthInfoIntoWlanSchema(ref schemaContext);

                // Runs even if SetAuthInfoIntoWlanSchema failed, so the password and inner method
                // are written whatever retVal is.
                schemaContext.SetPassword(_currentUserInfo.Password);
                string authMethod = GetInnerMethodName(_connectionMethod.AuthProtocol.Name);
                Logic.Assert(!String.IsNullOrEmpty(authMethod), "Empty or null inner method");
                schemaContext.SetAuthMethod(authMethod);
            }

            return retVal;
        }

        protected override EnumErrorCode CreateNetworkSchemaContext(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_SUCCESS;

            // prepare the schema data for the network
            try
            {
                // The TTLS module has to be registered before any profile that refers to it is
                // built. Registration failure returns early without creating a context.
                if (!RegistrationUtil.IsEapMethodRegistered(_authorId, _outerEapMethod))
                {
                    WinPlatform.OSPlatform platform = WinPlatform.GetOSPlatform();
                    string filename = string.Empty;
                    if (platform == WinPlatform.OSPlatform.x64)
                    {
                        filename = "iTTLS64.dll";
                    }
                    else if (platform == WinPlatform.OSPlatform.x86)
                    {
                        filename = "iTTLS32.dll";
                    }
                    else
                    {
                        _log.Info("Unknown platform..Cannot register TTLS supplicant");
                        return EnumErrorCode.ERROR_FAIL;
                    }

                    if (!RegistrationUtil.RegisterEapMethod(filename))
                    {
                        _log.Info("Eap method registration failed");
                        return EnumErrorCode.ERROR_FAIL;
                    }
                }

                // Pre-logon allows only MSCHAPV2. PAP and GTC would send credentials in plain text
                // during background authentication.
                if (IsPreLogonMode && !IsMachineAuthSupported(_connectionMethod.AuthProtocol.Name))
                {
                    return EnumErrorCode.ERROR_CAMPUS_CONNECTION_NOT_SUPPORTED_IN_CBL;
                }


                string securityType = ConvertToWlanSecurityTypeFormat(_networkProfile.SecurityType);
                string encryptionType = _networkProfile.EncryptionType;

                // create the WLAN schema object. nonbroadcast settings will make sure of redirecting to enterprise
                schemaContext = new WlanSchemaContext(_networkProfile.ProfileName,   // WLAN profile name
                    _networkProfile.SSID,                  // SSID
                    securityType,                          // security type
                    encryptionType,                        // encryption
                    _outerEapMethod,                       // outer eap method id
                    _innerEapMethod,                       // inner eap method id
                    string.Empty,                          // eap user data (used only for leap)
                    _networkProfile.NetworkKey,          // WEP Key
                    _networkProfile.KeyIndex.ToString(), // Key index
                    _connectionMethod.ServerNames,        // Server Names
                    _connectionMethod.ValidateServerCertificate.ToString().ToLower() // whether server certificate validation is required
                   );

                schemaContext.SetNonbroadcast(_networkProfile.NonBroadcast.ToString().ToLower());

                string authMethod = GetInnerMethodName(_connectionMethod.AuthProtocol.Name);
                Logic.Assert(!String.IsNullOrEmpty(authMethod), "Empty or null inner method");
                schemaContext.SetAuthMethod(authMethod);

                bool windowsLogonVal = _connectionMethod.CredentialSource.ToLower().Equals("WindowsLogon".ToLower());

                // Sets the author id explicitly so the profile points to the registered TTLS
                // module.
                schemaContext.SetAuthorID(_authorId);
                schemaContext.SetWindowsLogonCreds(windowsLogonVal.ToString().ToLower());
                schemaContext.SetPassword(_currentUserInfo.Password);
                schemaContext.SetUserName(_currentUserInfo.UserName);

                // set fast reconnect to false if fast reconnect is disallowed for this network. 
                // This is because iTTLS defaults to true
                schemaContext.SetFastReconnect(_connectionMethod.FastReconnect.ToString().ToLower());
                string outerIdentity = string.Empty;
                // The anonymous flag mirrors whether an outer identity could be formed, not
                // whether it is private. Any failure simply disables it.
                bool enableAnonymousIdentity = GetOuterIdentity(ref outerIdentity);
                schemaContext.SetEnableAnonymousIdentity(enableAnonymousIdentity.ToString().ToLower());
                if (enableAnonymousIdentity)
                {
                    schemaContext.SetOuterTunnelIdentity(outerIdentity);
                }

                SetLogonModeSettings(ref schemaContext);

                if (retVal == EnumErrorCode.ERROR_SUCCESS)
                {
                    retVal = SetServerValidationParams(ref schemaContext);
                }
            }
            catch (Exception ex)
            {
                this._log.Error(ex);
                retVal = EnumErrorCode.ERROR_FAIL;
            }
            return retVal;
        }

        /// <summary>
        /// Maps a protocol name to the inner method name. An unknown name gives an empty string,
        /// which the assert flags.
        /// </summary>
        string GetInnerMethodName(string p)
        {
            string retVal = string.Empty;
            if ("TTLS-PAP" == p)
            {
                retVal = "PAP";
            }
            else if ("TTLS-MSCHAPV2" == p)
            {
                retVal = "MSCHAPV2";
            }
            else if ("TTLS-GTC" == p)
            {
                retVal = "GTC";
            }
            return retVal;
        }
        bool IsMachineAuthSupported(string protocolName)
        {
            bool retVal = false;

            // We are not allowing TTLS_PAP and GTC for machine auth, since PAP and GTC are inner methods
            // of TTLS while background authentication they can only be sent in plain text. GTC and PAP are 
            // considered insecure for background authenticaion
            if (protocolName == "TTLS-MSCHAPV2")
                retVal = true;
            return retVal;

        }

        /// <summary>
        /// TTLS does not store per-user registry data, so this always reports a skip.
        /// </summary>
        protected override EnumErrorCode SetUserInformation(string strGUID)
        {
            return EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED;
        }

        #endregion
    }
}
