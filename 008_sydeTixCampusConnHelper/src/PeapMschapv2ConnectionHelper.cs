/*
 * Builds WLAN profile data for PEAP with MSCHAPv2 inside, and registers no supplicant DLL.
 * CreateNetworkSchemaContext writes the network, Windows-logon, logon-mode, fast-reconnect and
 * anonymous-identity settings. It rejects a private outer identity that fails
 * IsValidIdentityPrivacyString, then adds server validation. CreateUserDataSchemaContext runs only
 * for user mode with non-Windows-logon credentials outside pre-logon. It validates the current
 * user and writes the inner identity, the password and the outer identity.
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
    class PeapMschapv2ConnectionHelper : CampusConnectionHelper
    {
        public PeapMschapv2ConnectionHelper(CampusNetworkProfile networkProfile, CampusConMethod connectionMethod)
            : base(networkProfile, connectionMethod)
        {
            _outerEapMethod = Convert.ToString((int)_EAP_METHOD_TYPE.PEAP);
            _innerEapMethod = Convert.ToString((int)_EAP_METHOD_TYPE.MSCHAPV2);
            _authorId = Convert.ToString(0);  // PEAP_MSCHAPv2 is part of native XP SP3
        }

        /// <summary>
        /// The defined-credential-source case returns the formatted account name as is, with no
        /// prefix or suffix added.
        /// </summary>
        private bool GetOuterIdentity(ref string identity)
        {
            bool bOk = true;

            switch (_connectionMethod.OuterTunnelIdentity.IdentityType)
            {
                case Consts.IdentityTypeDefinedCredSource:
                    {
						bOk = GetFormattedIdentityFromAccount(_connectionMethod.AccountName, _connectionMethod.OuterTunnelIdentity.IdentityFormat, ref identity);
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
                        _log.Info("Outer Identity type {0} not valid for PEAP_MSCHAPv2", _connectionMethod.OuterTunnelIdentity.IdentityFormat);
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
        /// Returns true for any user-specified identity and for predefined "anonymous" or "empty",
        /// and false for every other case. Its result gates both the anonymous flag and the
        /// validity check below.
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
        /// Returns ValidateUserInfo's code. Only on success does it write the inner identity as the
        /// user name along with _currentUserInfo.Password. GetInnerIdentity's result is ignored.
        /// </summary>
        private EnumErrorCode SetAuthInfoIntoWlanSchema(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode eResult = EnumErrorCode.ERROR_FAIL;

            string strDomain = string.Empty;

            #region Set Authentication Credentials 
            eResult = ValidateUserInfo(_currentUserInfo);

            if (eResult == EnumErrorCode.ERROR_SUCCESS)
            {
                string strInnerIdentity = string.Empty;
                GetInnerIdentity(ref strInnerIdentity);
                schemaContext.SetUserName(strInnerIdentity);
                schemaContext.SetPassword(_currentUserInfo.Password);
                eResult = EnumErrorCode.ERROR_SUCCESS;
            }
            #endregion

            return eResult;
        }

        /// <summary>
        /// Any one of machine mode, Windows-logon credentials (both compared case-insensitively) or
        /// pre-logon means no user profile is made.
        /// </summary>
        protected override EnumErrorCode CreateUserDataSchemaContext(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode eResult = EnumErrorCode.ERROR_FAIL;

            if ( _connectionMethod.AuthenticationMode.ToLower() == Consts.engine_Machine_AuthMode.ToString().ToLower()
                || _connectionMethod.CredentialSource.ToLower() == Consts.IdentityTypeWindowsLogon.ToString().ToLower()
                || IsPreLogonMode)
            {
                eResult = EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED;
                _log.Info("The network has not been configured for user authentication, hence not generating user profile.");
                return eResult;
            }

            schemaContext = new WlanSchemaContext(_networkProfile.SSID, string.Empty, string.Empty, _authorId, _outerEapMethod, _innerEapMethod, string.Empty);

            eResult = SetAuthInfoIntoWlanSchema(ref schemaContext);

			// The outer identity is written even if the auth info step failed, and the returned
			// code ignores GetOuterIdentity's result.
			string identity = string.Empty;
			GetOuterIdentity(ref identity);
            schemaContext.SetOuterTunnelIdentity(identity);

            return eResult;
        }

        /// <summary>
        /// Builds the network schema in a single pass with no DLL check. Any exception is logged
        /// and turned into ERROR_FAIL.
        /// </summary>
        protected override EnumErrorCode CreateNetworkSchemaContext(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode eResult = EnumErrorCode.ERROR_SUCCESS;

            try
            {

                #region Fill Section III- Network related information
                string strConvertedSecurityType = ConvertToWlanSecurityTypeFormat(_networkProfile.SecurityType);
                string strEncType = _networkProfile.EncryptionType;

                schemaContext = new WlanSchemaContext(_networkProfile.ProfileName, _networkProfile.SSID, strConvertedSecurityType, strEncType, _outerEapMethod, _innerEapMethod, string.Empty,
                                        _networkProfile.NetworkKey, _networkProfile.KeyIndex.ToString(), _connectionMethod.ServerNames, Convert.ToString(_connectionMethod.ValidateServerCertificate).ToLower());
                schemaContext.SetNonbroadcast(Convert.ToString(_networkProfile.NonBroadcast).ToLower());

                // Fill network schema
                bool bIsWindowsLogon = _connectionMethod.CredentialSource.ToLower().Equals(Consts.IdentityTypeWindowsLogon.ToString().ToLower());
                schemaContext.SetWindowsLogonCreds(Convert.ToString(bIsWindowsLogon).ToLower());

                // Fill Section IV- Logon mode information
                SetLogonModeSettings(ref schemaContext);

                schemaContext.SetFastReconnect(Convert.ToString(_connectionMethod.FastReconnect).ToLower());

                // Anonymous Support
                bool bIsPrivateIdentity = IsPrivateOuterIdentity();
                schemaContext.SetEnableAnonymousIdentity(Convert.ToString(bIsPrivateIdentity).ToLower());

                // Anonymous identity
                if (bIsPrivateIdentity)
                {
                    string strOuterIdentity = string.Empty;
                    GetOuterIdentity(ref strOuterIdentity);

                    // A private outer identity must also pass IsValidIdentityPrivacyString. A
                    // failing one aborts with ERROR_UNSUPPORTED_CAMPUS_IDENTITY after the earlier
                    // settings were already written into schemaContext.
                    if (IsValidIdentityPrivacyString(strOuterIdentity))
                    {
                        schemaContext.SetOuterTunnelIdentity(strOuterIdentity);
                    }
                    else
                    {
                        eResult = EnumErrorCode.ERROR_UNSUPPORTED_CAMPUS_IDENTITY;
                        _log.Error("Cannot continue connection, the outer identity '{0}' is invalid.", strOuterIdentity);
                        return eResult;
                    }
                }
                #region Server Certificate Validation
                // The only earlier failure path returns directly, so eResult is still
                // ERROR_SUCCESS here.
                if (EnumErrorCode.ERROR_SUCCESS == eResult)
                {
                    eResult = SetServerValidationParams(ref schemaContext);
                }
                #endregion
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
            // Returns not-required for any strGUID. Credentials go in through
            // CreateUserDataSchemaContext.
            return EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED;
	    }
    }
}
