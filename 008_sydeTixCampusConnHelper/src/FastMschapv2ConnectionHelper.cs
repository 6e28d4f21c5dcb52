/*
 * Prepares WLAN profile settings for an EAP-FAST network whose inner method is MSCHAPv2. The
 * constructor fixes the outer and inner method IDs and the author ID, which the overrides put into
 * each schema context they build. CreateNetworkSchemaContext makes sure the EAP-FAST method is
 * registered and fills the network context. On systems older than Vista it then hands that filled
 * context to EapConfigBlobCreator to produce a binary config blob. CreateUserDataSchemaContext and
 * SetUserInformation carry the inner identity and password, either in a user-data context or
 * encrypted in the EapHost registry, and WriteUserInfoAsProfileXml depends only on the OS version.
 */
using System;
using System.Net.NetworkInformation;
using System.Text;


using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.SchemaContexts;
using sydeTix.Logger;

namespace sydeTix.CampusConnHelper
{
    public class FastMschapv2ConnectionHelper : CampusConnectionHelper
    {
        public FastMschapv2ConnectionHelper(CampusNetworkProfile networkProfile, CampusConMethod connectionMethod) 
                :base(networkProfile, connectionMethod)
        {
            _outerEapMethod = Convert.ToString((int)_EAP_METHOD_TYPE.FAST);
            _innerEapMethod = Convert.ToString((int)_EAP_METHOD_TYPE.MSCHAPV2);
            // The author ID is paired with the outer method ID when checking whether the method is
            // registered.
            _authorId = Convert.ToString(2526);
        }

        /// <summary>
        /// Returns false when no outer identity can be produced. The caller stores this flag as the
        /// anonymous-identity setting and writes the identity only when it is true.
        /// </summary>
        private bool GetOuterIdentity(ref string identity)
        {
            bool retVal = true;

            switch (_connectionMethod.OuterTunnelIdentity.IdentityType)
            {
                case Consts.IdentityTypeDefinedCredSource:
                    {
                        // An account-based identity is used only outside pre-logon mode; when it
                        // is formatted successfully, a prefix and suffix are added.
                        if ((Consts.IdentityTypeAccount == _connectionMethod.CredentialSource) && (!IsPreLogonMode))
                        {
                            retVal = GetFormattedIdentityFromAccount(_connectionMethod.AccountName, _connectionMethod.OuterTunnelIdentity.IdentityFormat, ref identity);
                            if (retVal)
                            {
                                AddPrefix(ref identity);
                                AddSuffix(ref identity);
                            }
                        }
                        else
                        {
                            // A Windows logon source uses the logged-in username only before
                            // Vista; on Vista or later, and for any other credential source, no
                            // outer identity is produced.
                            if ((_connectionMethod.CredentialSource == Consts.IdentityTypeWindowsLogon) && (!WinVersion.VistaOrAbove))
                            {
                                identity = CurrentUserUtils.GetCurrentLoggedInUsername();
                                _log.Info("Set outer identity = {0}", identity);
                            }
                            else
                            {
                                retVal = false;
                            }
                        }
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
                        _log.Info("Outer Identity type {0} not valid for FAST_MSCHAPv2", _connectionMethod.OuterTunnelIdentity.IdentityFormat);
                        retVal = false;
                        break;
                    }
            }

            return retVal;
        }

        /// <summary>
        /// The inner identity always comes from the configured account, shaped by the inner tunnel
        /// identity format.
        /// </summary>
        private bool GetInnerIdentity(ref string identity)
        {
            return GetFormattedIdentityFromAccount(_connectionMethod.AccountName, _connectionMethod.InnerTunnelIdentity.IdentityFormat, ref identity);
        }

        /// <summary>
        /// True for a user-specified identity and for the predefined "anonymous" and "empty"
        /// formats. False for a credential-source identity, for other predefined formats and for
        /// any unrecognised type.
        /// </summary>
        private bool IsPrivateOuterIdentity()
        {
            bool retVal = false;

            switch (_connectionMethod.OuterTunnelIdentity.IdentityType)
            {
                case Consts.IdentityTypePreDefined:
                    {
                        switch (_connectionMethod.OuterTunnelIdentity.IdentityFormat)
                        {
                            case "anonymous":
                            case "empty":
                                {
                                    retVal = true;
                                    break;
                                }
                        }
                        break;
                    }
                case Consts.IdentityTypeUserSpecified:
                    {
                        retVal = true;
                        break;
                    }
                case Consts.IdentityTypeDefinedCredSource:
                    {
                        retVal = false;
                        break;
                    }
            }

            return retVal;
        }

        /// <summary>
        /// Validation runs first; if it fails, its error code is returned and the context gets no
        /// user name or password.
        /// </summary>
        private EnumErrorCode SetAuthInfoIntoWlanSchema(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode retResult = EnumErrorCode.ERROR_FAIL;

            string strIdentity = string.Empty;
          
            retResult = ValidateUserInfo(_currentUserInfo);
            
            if (retResult != EnumErrorCode.ERROR_SUCCESS)
            {
                return retResult;
            }

            GetInnerIdentity(ref strIdentity);
            schemaContext.SetUserName(strIdentity);

            schemaContext.SetPassword(_currentUserInfo.Password);

            retResult = EnumErrorCode.ERROR_SUCCESS;

            return retResult;
        }

        /// <summary>
        /// No user-data context is built for machine authentication or for a Windows logon
        /// credential source, both compared ignoring case, nor in pre-logon mode. Each of these
        /// returns ERROR_CAMPUS_WRONG_OR_MISSING_CREDENTIALS and leaves schemaContext unchanged.
        /// </summary>
        protected override EnumErrorCode CreateUserDataSchemaContext(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;

            //Either no account specified or userToken not present is being taken care of in this condition
            if ((_connectionMethod.AuthenticationMode.ToLower() == (Consts.engine_Machine_AuthMode.ToLower()))
                || (_connectionMethod.CredentialSource.ToLower() == (Consts.IdentityTypeWindowsLogon.ToLower())))
            {
                retVal = EnumErrorCode.ERROR_CAMPUS_WRONG_OR_MISSING_CREDENTIALS;
                _log.Info("The network has not been configured for user authentication, hence not generating user profile.");
                return retVal;
            }

            if (IsPreLogonMode)
            {
                retVal = EnumErrorCode.ERROR_CAMPUS_WRONG_OR_MISSING_CREDENTIALS;
                _log.Info("OM is in pre-logon mode");
                return retVal;
            }
            // The user-data context holds only the SSID and the method and author IDs;
            // SetAuthInfoIntoWlanSchema then adds the credentials.
            schemaContext = new WlanSchemaContext(_networkProfile.SSID, string.Empty, string.Empty,
                             _authorId, _outerEapMethod, _innerEapMethod, string.Empty);

            retVal = SetAuthInfoIntoWlanSchema(ref schemaContext);

            return retVal;
        }

        /// <summary>
        /// Any exception, including parse errors raised while the pre-Vista blob is built, is
        /// logged and returned as ERROR_FAIL.
        /// </summary>
        protected override EnumErrorCode CreateNetworkSchemaContext(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode retResult = EnumErrorCode.ERROR_SUCCESS;

            try
            {
                // Registration happens only when the method is not already present. The DLL is
                // chosen by OS bitness, and an unknown platform or a failed registration returns
                // ERROR_FAIL before any context is created.
                if (!RegistrationUtil.IsEapMethodRegistered(_authorId, _outerEapMethod))
                {
                    WinPlatform.OSPlatform ePlatform = WinPlatform.GetOSPlatform();
                    string dllToRegister = "";

                    if(ePlatform == WinPlatform.OSPlatform.x64)
                    {
                        dllToRegister = "iFast64.dll";
                    }
                    else if(ePlatform == WinPlatform.OSPlatform.x86)
                    {
                        dllToRegister = "iFast32.dll";
                    }
                    else
                    {
                        _log.Info("Unknown platform..Can't register Eap-Fast supplicant");
                        return EnumErrorCode.ERROR_FAIL;
                    }

                    //Register the method
                    if (!RegistrationUtil.RegisterEapMethod(dllToRegister))
                    {
                        _log.Info("Eap method registration failed");
                        return EnumErrorCode.ERROR_FAIL;
                    }
                }

                string secuityType = ConvertToWlanSecurityTypeFormat(_networkProfile.SecurityType);
                string encryptionType = _networkProfile.EncryptionType;
                // Booleans are stored as lowercase text; the blob creator later reads several of
                // them back with bool.Parse.
                schemaContext = new WlanSchemaContext(_networkProfile.ProfileName, _networkProfile.SSID, secuityType, encryptionType, _outerEapMethod, _innerEapMethod, string.Empty,
                    _networkProfile.NetworkKey, _networkProfile.KeyIndex.ToString(), _connectionMethod.ServerNames, _connectionMethod.ValidateServerCertificate.ToString().ToLower());

                schemaContext.SetAuthorID(_authorId);
                schemaContext.SetNonbroadcast(_networkProfile.NonBroadcast.ToString().ToLower());

                bool bwindowsLogon = _connectionMethod.CredentialSource.ToLower().Equals(Consts.IdentityTypeWindowsLogon.ToLower());
                schemaContext.SetWindowsLogonCreds(bwindowsLogon.ToString().ToLower());

                schemaContext.SetFastReconnect(_connectionMethod.FastReconnect.ToString().ToLower());

                string anonymousIdentity = string.Empty;
                // When this returns false, the anonymous-identity flag is "false" and no outer
                // identity is stored.
                bool retVal = GetOuterIdentity(ref anonymousIdentity);
                schemaContext.SetEnableAnonymousIdentity(retVal.ToString().ToLower());

                if (retVal)
                {
                    schemaContext.SetOuterTunnelIdentity(anonymousIdentity);
                }

                SetLogonModeSettings(ref schemaContext);
                schemaContext.SetUsePac(_connectionMethod.PACUsage.Enabled.ToString().ToLower());

                // Provisioning mode and server authentication type are written only when PAC is
                // enabled.
                if (_connectionMethod.PACUsage.Enabled)
                {
                    schemaContext.SetPacProvisioningMode(_connectionMethod.PACUsage.Provisioning.Mode.ToString().ToLower());
                    schemaContext.SetProvisioningServerAuthType(_connectionMethod.PACUsage.Provisioning.ServerAuthentication.ToLower());
                }

                // retResult is still ERROR_SUCCESS here because every earlier failure either
                // returns or throws, so server validation parameters are always applied.
                if (EnumErrorCode.ERROR_SUCCESS == retResult)
                {
                    retResult = SetServerValidationParams(ref schemaContext);
                }

                // Before Vista the settings are also encoded as a binary blob. This step has to
                // come after the settings above, because EapConfigBlobCreator reads values such as
                // PAC use, fast reconnect, the outer identity and the auth mode back from this
                // context.
                if(!WinVersion.VistaOrAbove)
                {
                    schemaContext.SetUseConfigBlob("true");
                    EapConfigBlobCreator blobCreator = new EapConfigBlobCreator(schemaContext, "FAST-MSCHAPV2");
                    string eapBlob = blobCreator.GetConfigBlobString();
                    schemaContext.SetConfigBlob(eapBlob);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                retResult = EnumErrorCode.ERROR_FAIL;
            }

            return retResult;
        }

        /// <summary>
        /// Builds a FAST-MSCHAPV2 user data blob from the inner identity and the current password,
        /// encrypts it in place and writes it to the EapHost registry under the FAST method. If
        /// encryption fails, it returns ERROR_FAIL before anything is written.
        /// </summary>
        protected override EnumErrorCode SetUserInformation(string strGUID)
        {
            EnumErrorCode retResult = EnumErrorCode.ERROR_FAIL;

            UserDataBlobCreator UDbC = new UserDataBlobCreator("FAST-MSCHAPV2");
            string identity = string.Empty;
            GetInnerIdentity(ref identity);
            UDbC.SetIdentity(identity);
            UDbC.SetSecret(_currentUserInfo.Password);
            byte[] userDataBlob = UDbC.GetBytes();

            if (!DataProtection.EncryptBytes_XP(true, ref userDataBlob))
            {
                return EnumErrorCode.ERROR_FAIL;
            }

            retResult = SetUserDataToEapHostRegistry(userDataBlob, _EAP_METHOD_TYPE.FAST);
                        
            return retResult;
        }


        /// <summary>
        /// True only on Vista or later, the same systems on which CreateNetworkSchemaContext skips
        /// the binary config blob.
        /// </summary>
        public override bool WriteUserInfoAsProfileXml()
        {
            return WinVersion.VistaOrAbove;
        }
    }
}
