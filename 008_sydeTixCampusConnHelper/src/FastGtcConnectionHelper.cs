using System;


using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.SchemaContexts;

using sydeTix.Logger;

namespace sydeTix.CampusConnHelper
{
    /// <summary>
    /// Builds FAST-GTC wireless profiles. User credentials go only into the profile XML;
    /// SetUserInformation never writes a user data blob.
    /// </summary>
    public class FastGtcConnectionHelper : CampusConnectionHelper
    {
        public FastGtcConnectionHelper(CampusNetworkProfile networkProfile, CampusConMethod connectionMethod) 
            :base(networkProfile, connectionMethod)
        {
            // Method types and author ID are stored as decimal strings because the schema context
            // takes every value as text. The EAP-FAST plug-in is looked up in the EapHost
            // registration by this author ID and outer type.
            _outerEapMethod = Convert.ToString((int)_EAP_METHOD_TYPE.FAST);
            _innerEapMethod = Convert.ToString((int)_EAP_METHOD_TYPE.GTC);
            _authorId = Convert.ToString(2526);
        }

        private bool GetOuterIdentity(ref string identity)
        {
            bool retVal = true;

            switch (_connectionMethod.OuterTunnelIdentity.IdentityType)
            {
                // Only an Account credential source can supply a name. A device account has no
                // username, so every other source reports no outer identity, and anonymous
                // identity is then disabled in the profile.
                case Consts.IdentityTypeDefinedCredSource:
                    {
                        //Since we support preferred connection to WCR Region Profile, it is possible that the GTC account is Device account.
                        //Device Cert doesn't support username hence considering it as if no account is specified
                        if (Consts.IdentityTypeAccount == _connectionMethod.CredentialSource)
                        {
                            retVal = GetFormattedIdentityFromAccount(_connectionMethod.AccountName, _connectionMethod.OuterTunnelIdentity.IdentityFormat, ref identity);
                            if (retVal)
                            {
                                // The prefix is added before the suffix. Both are applied only
                                // when the account name could be formatted.
                                AddPrefix(ref identity);
                                AddSuffix(ref identity);
                            }
                        }
                        else
                        {
                            // A false result here is not an error. It turns anonymous identity off
                            // in the network profile.
                            retVal = false;
                        }
                        break;
                    }
                case Consts.IdentityTypeUserSpecified:
                    {
                        // The configured value is used as is, with no prefix or suffix added.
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
                        // The identity format is logged, not the identity type that failed to
                        // match.
                        _log.Info("Outer Identity type {0} not valid for FAST-GTC", _connectionMethod.OuterTunnelIdentity.IdentityFormat);
                        retVal = false;
                        break;
                    }
            }

            return retVal;
        }

        private bool GetInnerIdentity(ref string identity)
        {

            // The inner identity is always built from the account name, whatever the credential
            // source. On failure the reference keeps whatever value it had before the call.
            return GetFormattedIdentityFromAccount(_connectionMethod.AccountName, _connectionMethod.InnerTunnelIdentity.IdentityFormat, ref identity);
        }

        private EnumErrorCode SetAuthInfoIntoWlanSchema(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode retResult = EnumErrorCode.ERROR_FAIL;

            string strIdentity;

            strIdentity = string.Empty;

            // Only the username and domain are checked. The password is written to the schema
            // unchecked.
            retResult = ValidateUserInfo(_currentUserInfo, EnumUserInfoValidationType.Username_Domain);

            if (retResult != EnumErrorCode.ERROR_SUCCESS)
            {
                return retResult;
            }

            // The return value is ignored. If formatting fails the username stays empty, yet the
            // method still reports success.
            GetInnerIdentity(ref strIdentity);
            schemaContext.SetUserName(strIdentity);

            schemaContext.SetPassword(_currentUserInfo.Password);

            retResult = EnumErrorCode.ERROR_SUCCESS;

            return retResult;
        }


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

            // The user data context is keyed by SSID and carries only the method IDs; the
            // network-level fields are left empty.
            schemaContext = new WlanSchemaContext(_networkProfile.SSID, string.Empty, string.Empty,
                             _authorId, _outerEapMethod, _innerEapMethod, string.Empty);


            retVal = SetAuthInfoIntoWlanSchema(ref schemaContext);

            return retVal;
        }

        protected override EnumErrorCode CreateNetworkSchemaContext(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode retResult = EnumErrorCode.ERROR_SUCCESS;

            try
            {
                // The native FAST supplicant must be registered with EapHost before a profile that
                // names it can be used. Registration happens at most once, when the lookup fails.
                if (!RegistrationUtil.IsEapMethodRegistered(_authorId, _outerEapMethod))
                {
                    WinPlatform.OSPlatform ePlatform = WinPlatform.GetOSPlatform();
                    string dllToRegister = "";

                    // The DLL must match the platform's bitness. On an unrecognised platform the
                    // method stops before building any profile.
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

                //Eap-Fast profile will not be supported if OM is used in pre-logon mode.
                //Two reasons for this action. Seconds reason is independent and can be
                //neutralized. So we need to check only for First reason.

                //1. The CL provisions as well as process PAC files in the context of 
                //   current user as defined in customer deliverables.
                //     Connections in this mode such as FAST-GTC/FAST-MSCHAPv2 in anonymous 
                //     PAC provisioning mode will fail when the we attempt to process PAC 
                //     file (i.e EapHostPeerProcessReceivedPackets) in the below manner.
                //     In anonymous PAC provisioning mode, EAP Host API SetCredentials/ProcessUserAccount is 
                //     not called and so EAP Host will fail when the we attempt to process PAC file, because
                //     function EapHostPeerProcessReceivedPackets expects an user token to be internally
                //     associated with the EAP session.
                //      Pre-logon mode uses Mschapv2 for managed network connectivity and
                //      that has no token when trying to connect before logon.

                //2. We haven't spent much time in ensuring whether admin can/cannot
                //   process PAC file. So, we should disable connection until we know
                //   that it could be done.
                if (IsPreLogonMode)
                {
                    _log.Info("Connnection unsupported in prelogon mode");

                    return EnumErrorCode.ERROR_CAMPUS_CONNECTION_NOT_SUPPORTED_IN_CBL;
                }


                string secuityType = ConvertToWlanSecurityTypeFormat(_networkProfile.SecurityType);
                string encryptionType = _networkProfile.EncryptionType;
                schemaContext = new WlanSchemaContext(_networkProfile.ProfileName, _networkProfile.SSID, secuityType, encryptionType, _outerEapMethod, _innerEapMethod, string.Empty,
                    _networkProfile.NetworkKey, _networkProfile.KeyIndex.ToString(), _connectionMethod.ServerNames, _connectionMethod.ValidateServerCertificate.ToString().ToLower());

                schemaContext.SetAuthorID(_authorId);
                // Boolean settings are written as lowercase "true"/"false" strings, which is the
                // form the profile schema expects.
                schemaContext.SetNonbroadcast(_networkProfile.NonBroadcast.ToString().ToLower());

                bool bwindowsLogon = _connectionMethod.CredentialSource.ToLower().Equals(Consts.IdentityTypeWindowsLogon.ToLower());
                schemaContext.SetWindowsLogonCreds(bwindowsLogon.ToString().ToLower());

                schemaContext.SetFastReconnect(_connectionMethod.FastReconnect.ToString().ToLower());

                string anonymousIdentity = string.Empty;
                bool retVal = GetOuterIdentity(ref anonymousIdentity);
                // The anonymous identity flag follows whether an outer identity was found. The
                // identity itself is written only when the flag is true.
                schemaContext.SetEnableAnonymousIdentity(retVal.ToString().ToLower());

                if (retVal)
                {
                    schemaContext.SetOuterTunnelIdentity(anonymousIdentity);
                }

                string authMode = ConvertToWlanAuthFormat(_connectionMethod.AuthenticationMode);
                schemaContext.SetAuthMode(authMode);

                schemaContext.SetUsePac(_connectionMethod.PACUsage.Enabled.ToString().ToLower());

                // Provisioning mode and server authentication type are written only when PAC usage
                // is enabled, so the Provisioning settings are read only in that case.
                if (_connectionMethod.PACUsage.Enabled)
                {
                    schemaContext.SetPacProvisioningMode(_connectionMethod.PACUsage.Provisioning.Mode.ToString().ToLower());
                    schemaContext.SetProvisioningServerAuthType(_connectionMethod.PACUsage.Provisioning.ServerAuthentication.ToLower());
                }

                // retResult is still ERROR_SUCCESS here, because every failure before this point
                // returns early.
                if (EnumErrorCode.ERROR_SUCCESS == retResult)
                {
                    retResult = SetServerValidationParams(ref schemaContext);
                }

            }
            catch (Exception ex)
            {
                // Any exception while building the profile becomes FAILED. The schemaContext may
                // already have been assigned and partly filled.
                _log.Error(ex);
                retResult = EnumErrorCode.ERROR_FAIL;
            }

            return retResult;
        }

 
        protected override EnumErrorCode SetUserInformation(string strGUID)
        {
            //FAST-GTC connection can come under [Machine/AWS] scenario, where no need to write user info.
            return EnumErrorCode.ERROR_CAMPUS_WRONG_OR_MISSING_CREDENTIALS;
        }    
    }
}
