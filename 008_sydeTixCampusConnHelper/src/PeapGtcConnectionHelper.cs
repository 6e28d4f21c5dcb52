/*
 * Builds WLAN profile data for PEAP with GTC as the inner method, taking identities from the
 * configured account name. CreateNetworkSchemaContext registers the PEAP supplicant DLL if needed
 * and refuses pre-logon. It then writes the network, Windows-logon, anonymous-identity, logon-mode
 * and server-validation settings. CreateUserDataSchemaContext is skipped for machine mode or
 * Windows-logon credentials; otherwise it checks the current user's name and domain and writes the
 * inner identity as the user name, then the outer identity. No user password is written in either
 * schema.
 */
using System;

using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.galroLor;
using sydeTix.OCRConfigMgr;
using sydeTix.SchemaContexts;

namespace sydeTix.CampusConnHelper
{
    class PeapGtcConnectionHelper : CampusConnectionHelper
    {
        public PeapGtcConnectionHelper(CampusNetworkProfile networkProfile, CampusConMethod connectionMethod)
            : base(networkProfile, connectionMethod)
        {
            _outerEapMethod = Convert.ToString((int)_EAP_METHOD_TYPE.PEAP);
            _innerEapMethod = Convert.ToString((int)_EAP_METHOD_TYPE.GTC);
            _authorId = Convert.ToString(2526);
        }

        /// <summary>
        /// Returns false only for an unknown type or a failed account format. The
        /// defined-credential-source case formats AccountName with the outer format, then adds the
        /// prefix and suffix on success.
        /// </summary>
        private bool GetOuterIdentity(ref string identity)
        {
            bool bOk = true;

            switch (_connectionMethod.OuterTunnelIdentity.IdentityType)
            {
				case Consts.IdentityTypeDefinedCredSource:
					{
                        bOk = GetFormattedIdentityFromAccount(_connectionMethod.AccountName, _connectionMethod.OuterTunnelIdentity.IdentityFormat, ref identity);
						if (!bOk)
							break;
						AddPrefix(ref identity);
						AddSuffix(ref identity);
						break;
					}
                case Consts.IdentityTypeUserSpecified:
                    {
                        identity = _connectionMethod.OuterTunnelIdentity.IdentityFormatValue;
                        break;
                    }
                case Consts.IdentityTypePreDefined:
                    {
                        identity = GetPredefinedIdentityFormat(_connectionMethod.OuterTunnelIdentity.IdentityFormat);
                        break;
                    }
                default:
                    {
                        _log.Info("Outer Identity type {0} not valid for PEAP_GTC", _connectionMethod.OuterTunnelIdentity.IdentityFormat);
                        bOk = false;
                        break;
                    }
            }
            return bOk;
        }

        /// <summary>
        /// Always formats AccountName with the inner format, whatever the credential source is.
        /// </summary>
        private bool GetInnerIdentity(ref string identity)
        {
			return GetFormattedIdentityFromAccount(_connectionMethod.AccountName, _connectionMethod.InnerTunnelIdentity.IdentityFormat, ref identity);
        }

        /// <summary>
        /// Decides the anonymous-identity flag of the network schema. It is true for any
        /// user-specified identity and for predefined "anonymous" or "empty", and false otherwise.
        /// </summary>
        bool IsPrivateOuterIdentity()
        {
            bool bOk = false;

            if (_connectionMethod.OuterTunnelIdentity.IdentityType == Consts.IdentityTypeUserSpecified)
            {
                bOk = true;
            }
            else if (_connectionMethod.OuterTunnelIdentity.IdentityType == Consts.IdentityTypePreDefined)
            {
                switch (_connectionMethod.OuterTunnelIdentity.IdentityFormat)
                {
                    case "anonymous":
                    case "empty":
                        bOk = true;
                        break;
                }
            }
            else if (_connectionMethod.OuterTunnelIdentity.IdentityType == Consts.IdentityTypeDefinedCredSource)
            {
                bOk = false;
            }

            return bOk;
        }

        /// <summary>
        /// Returns ValidateUserInfo's code for the username/domain check, and writes the user name
        /// only when that check succeeds. GetInnerIdentity's result is ignored, so a failed format
        /// still writes the string as the helper left it.
        /// </summary>
        private EnumErrorCode SetAuthInfoIntoWlanSchema(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode eResult = EnumErrorCode.ERROR_FAIL;


            string strDomain = string.Empty;

            #region Set Authentication Credentials 
            eResult = ValidateUserInfo(_currentUserInfo, EnumUserInfoValidationType.Username_Domain);

            if (eResult == EnumErrorCode.ERROR_SUCCESS)
            {
                string strUserName = string.Empty;
				GetInnerIdentity(ref strUserName);
                schemaContext.SetUserName(strUserName);
                eResult = EnumErrorCode.ERROR_SUCCESS;
            }
            #endregion

            return eResult;
        }

        /// <summary>
        /// Machine mode and Windows-logon credentials are both compared case-insensitively and need
        /// no user profile. Pre-logon is not tested here; the network side returns
        /// ERROR_CAMPUS_CONNECTION_NOT_SUPPORTED_IN_CBL for it.
        /// </summary>
        protected override EnumErrorCode CreateUserDataSchemaContext(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode eResult = EnumErrorCode.ERROR_FAIL;

			if ( _connectionMethod.AuthenticationMode.ToLower() == Consts.engine_Machine_AuthMode.ToString().ToLower()
                || _connectionMethod.CredentialSource.ToLower() == Consts.IdentityTypeWindowsLogon.ToString().ToLower())
            {
                eResult = EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED;
                _log.Info("The network has not been configured for user authentication, hence not generating user profile.");
                return eResult;
            }

            schemaContext = new WlanSchemaContext(_networkProfile.SSID, string.Empty, string.Empty, _authorId, _outerEapMethod, _innerEapMethod, string.Empty);

            eResult = SetAuthInfoIntoWlanSchema(ref schemaContext);

			// The outer identity is written even if the auth info step failed and whatever
			// GetOuterIdentity returned. The method's result comes only from
			// SetAuthInfoIntoWlanSchema.
			string identity = string.Empty;
			GetOuterIdentity(ref identity);
            schemaContext.SetOuterTunnelIdentity(identity);

            return eResult;
        }

        /// <summary>
        /// Order: register the DLL, reject pre-logon, build the schema, write the flags and
        /// identities, then set server validation. Exceptions are logged and mapped to ERROR_FAIL.
        /// </summary>
        protected override EnumErrorCode CreateNetworkSchemaContext(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode eResult = EnumErrorCode.ERROR_SUCCESS;

            try
            {
             
                #region Check if PEAP/GTC supplicant is registered
                // Registration runs before the pre-logon test, so a pre-logon call can still
                // register the DLL before it returns not supported.
                if (!RegistrationUtil.IsEapMethodRegistered(_authorId, _outerEapMethod))
                {
                    WinPlatform.OSPlatform ePlatform = WinPlatform.GetOSPlatform();
                    string strEapDllName = string.Empty;
                    if (ePlatform == WinPlatform.OSPlatform.x64)
                    {
                        strEapDllName = "iPeap64.dll";

                    }
                    else if (ePlatform == WinPlatform.OSPlatform.x86)
                    {
                        strEapDllName = "iPeap32.dll";
                    }
                    else
                    {
                        _log.Info("Unknown platform..Can't register peap/gtc supplicant");
                        return EnumErrorCode.ERROR_FAIL;
                    }
                    if (!RegistrationUtil.RegisterEapMethod(strEapDllName))
                    {
                        _log.Info("Eap method registration failed");

                        return EnumErrorCode.ERROR_FAIL;
                    }
                }
                #endregion

                // PEAP GTC will not work in PreLogOn Mode
                if (IsPreLogonMode)
                    return EnumErrorCode.ERROR_CAMPUS_CONNECTION_NOT_SUPPORTED_IN_CBL;
		
                #region Fill Section III- Network related information
                string strConvertedSecurityType = ConvertToWlanSecurityTypeFormat(_networkProfile.SecurityType);
                string strEncType = _networkProfile.EncryptionType;

                // Every bool passed here and below is lowercased from Convert.ToString, giving
                // "true" or "false".
                schemaContext = new WlanSchemaContext(_networkProfile.ProfileName, _networkProfile.SSID, strConvertedSecurityType, strEncType, _outerEapMethod, _innerEapMethod, string.Empty,
                                        _networkProfile.NetworkKey, _networkProfile.KeyIndex.ToString(), _connectionMethod.ServerNames, Convert.ToString(_connectionMethod.ValidateServerCertificate).ToLower());
                schemaContext.SetNonbroadcast(Convert.ToString(_networkProfile.NonBroadcast).ToLower());

                // Fill network schema
                bool bIsWindowsLogon = _connectionMethod.CredentialSource.ToLower().Equals(Consts.IdentityTypeWindowsLogon.ToString().ToLower());
                schemaContext.SetAuthorID(_authorId);
                // This is true only when CredentialSource equals the Windows-logon constant,
                // ignoring case.
                schemaContext.SetWindowsLogonCreds(Convert.ToString(bIsWindowsLogon).ToLower());
                schemaContext.SetFastReconnect(Convert.ToString(_connectionMethod.FastReconnect).ToLower());
                schemaContext.SetEncryptionLabelVersion(_connectionMethod.EncryptionLabelVersion);
                // Anonymous Support
                bool bIsPrivateIdentity = IsPrivateOuterIdentity();
                // Here IsPrivateOuterIdentity sets the flag, and the outer identity is fetched
                // only when it is true. Predefined "anonymous" writes the string
                // GetPredefinedIdentityFormat returns, while a defined-credential-source type
                // writes no outer identity.
                schemaContext.SetEnableAnonymousIdentity(Convert.ToString(bIsPrivateIdentity).ToLower());

                string strOuterIdentity = string.Empty;
                // Anonymous identity
                if (bIsPrivateIdentity)
                {
					GetOuterIdentity(ref strOuterIdentity);
                    schemaContext.SetOuterTunnelIdentity(strOuterIdentity);
                }

                // Fill Section IV- Logon mode information
                string strAuthMode = ConvertToWlanAuthFormat(_connectionMethod.AuthenticationMode);
                // Logon mode is written from ConvertToWlanAuthFormat of the authentication mode,
                // not through SetLogonModeSettings.
                schemaContext.SetAuthMode(strAuthMode);

                #endregion

                #region Server Certificate Validation
                // Every earlier failure has already returned, so this check always passes when
                // reached.
                if (EnumErrorCode.ERROR_SUCCESS == eResult)
                {
                    eResult = SetServerValidationParams(ref schemaContext);
                }
                #endregion
            }
			catch (Exception ex)
			{
                _log.Error(ex);
                eResult = EnumErrorCode.ERROR_FAIL;
            }

            return eResult;
        }

        ///<summary>
        ///This function set the user information into the WPA1/WPA2-Enterprise profile
        ///</summary>
		protected override EnumErrorCode SetUserInformation(string strGUID)
        {
            // Returns not-required for any strGUID. User data goes in only through
            // CreateUserDataSchemaContext.
            return EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED;
	    }
    }
}
