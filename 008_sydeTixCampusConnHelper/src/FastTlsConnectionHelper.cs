/*
 * Builds the WLAN profile data for a connection that runs certificate-based TLS inside EAP-FAST,
 * as two schema contexts: a network one and a per-user one. CreateNetworkSchemaContext registers
 * the FAST supplicant DLL if needed, fills the network and tunnel settings, and picks the client
 * certificate. It stores that certificate, and for a smart card its container, in instance fields.
 * CreateUserDataSchemaContext reads those fields through SetAuthInfoIntoWlanSchema to write the
 * thumbprint or container and the user name. The fields are filled only by
 * CreateNetworkSchemaContext, so it must run first on the same instance. Tunnel identities come
 * from the chosen certificate, a user-specified value or a predefined format, never from an
 * account name or password.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.OCRConfigMgr;
using sydeTix.SchemaContexts;

namespace sydeTix.CampusConnHelper
{
    public class FastTlsConnectionHelper : CampusConnectionHelper
    {
        /// <summary>
        /// Client certificate chosen in CreateNetworkSchemaContext and null until then. The
        /// thumbprint lookup and both identity methods format their names from it.
        /// </summary>
        private X509Certificate2 _selectedCertificate = null;
        /// <summary>
        /// Smart-card container name. It is set only when the smart-card path runs outside
        /// pre-logon, and a null or empty value makes the user profile fail with
        /// ERROR_CAMPUS_USER_CERT_NOT_FOUND.
        /// </summary>
        private string _selectedCertContainer = null;

        public FastTlsConnectionHelper(CampusNetworkProfile networkProfile, CampusConMethod connectionMethod)
            : base(networkProfile, connectionMethod)
        {
            // CreateNetworkSchemaContext looks up this author/outer-method pair to decide whether
            // the FAST DLL must be registered. Both numbers are stored as decimal strings.
            _outerEapMethod = Convert.ToString((int)_EAP_METHOD_TYPE.FAST);
            _innerEapMethod = Convert.ToString((int)_EAP_METHOD_TYPE.TLS);
            _authorId = Convert.ToString(2526);
        }

        /// <summary>
        /// Builds the outer identity and returns false when none can be made. Only the
        /// defined-credential-source case adds the prefix and suffix, and only when
        /// CredentialSource exactly matches the certificate constant, since == here is
        /// case-sensitive.
        /// </summary>
        private bool GetOuterIdentity(ref string identity)
        {
            bool bOk = true;

            switch (_connectionMethod.OuterTunnelIdentity.IdentityType)
            {
                case Consts.IdentityTypeDefinedCredSource:
                    {
                        //check for certificate, if credential source is user certificate use that as the outer identity
                        if (_connectionMethod.CredentialSource == Consts.IdentityTypeCertificate.ToString())
                        {
                            bOk = GetFormattedIdentityFromCert(_selectedCertificate, _connectionMethod.OuterTunnelIdentity.IdentityFormat, ref identity);
                            // A failed format skips both the prefix and the suffix and leaves
                            // false as the result.
                            if (!bOk)
                                break;
							AddPrefix(ref identity);
							AddSuffix(ref identity);
                        }
                        else
                            bOk = false;
                        break;
                    }
                case Consts.IdentityTypeUserSpecified:
                    {
                        identity = _connectionMethod.OuterTunnelIdentity.IdentityFormatValue;
                        break;
                    }
                case Consts.IdentityTypePreDefined:
                    {
                        // Predefined types turn the format name, for example "anonymous", into
                        // whatever string GetPredefinedIdentityFormat returns for it.
                        identity = GetPredefinedIdentityFormat(_connectionMethod.OuterTunnelIdentity.IdentityFormat);
                        break;
                    }
                default:
                    {
                        // An unknown identity type is logged and fails, leaving identity as the
                        // caller passed it.
                        _log.Info("Outer Identity type {0} not valid for FAST_MSCHAPv2", _connectionMethod.OuterTunnelIdentity.IdentityFormat);
                        bOk = false;
                        break;
                    }
            }
            return bOk;
        }

        /// <summary>
        /// An inner identity exists only when the credential source is the certificate. Any other
        /// source returns false with identity untouched, which makes SetAuthInfoIntoWlanSchema fail
        /// and makes CreateNetworkSchemaContext skip the host/ identity.
        /// </summary>
        private bool GetInnerIdentity(ref string identity)
        {
            bool bOk = false;

            //check for certificate, if credential source is user certificate use that as the inner identity
            if (_connectionMethod.CredentialSource == Consts.IdentityTypeCertificate.ToString())
            {
                bOk = GetFormattedIdentityFromCert(_selectedCertificate, _connectionMethod.InnerTunnelIdentity.IdentityFormat, ref identity);
            }
            else
                bOk = false;

            return bOk;
        }

        /// <summary>
        /// Returns true for any user-specified outer identity and for the predefined formats
        /// "anonymous" and "empty". Other predefined formats, the defined credential source and
        /// unknown types all return false.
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
        /// Writes the client credential and user name into the user schema. The smart-card location
        /// writes the container, and any other location writes the thumbprint looked up in the
        /// CurrentUser store. If either is missing, it returns ERROR_CAMPUS_USER_CERT_NOT_FOUND
        /// before the user name is touched. Success also needs the inner identity, otherwise
        /// ERROR_FAIL remains.
        /// </summary>
        private EnumErrorCode SetAuthInfoIntoWlanSchema(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode eResult = EnumErrorCode.ERROR_FAIL;
            string strGetCertThumbPrint = string.Empty;

            #region Set Authentication Credentials
            // Compares against the enum member's name case-sensitively. Any other string,
            // including null, falls to the local-certificate branch.
            if (_connectionMethod.CertPhysicalLocation == EnumCertPhysicalLocation.SmartCard.ToString())
            {
                schemaContext.SetCertLocation(EnumCertPhysicalLocation.SmartCard.ToString());
                if (!String.IsNullOrEmpty(_selectedCertContainer))
                {
                    schemaContext.SetSCCertContainer(_selectedCertContainer);
                }
                else
                {
                    _log.Info("No certificate selected on the smart card.");
                    eResult = EnumErrorCode.ERROR_CAMPUS_USER_CERT_NOT_FOUND;
                    return eResult;
                }
            }
            else//Local Certificate
            {
                strGetCertThumbPrint = CertificateUtility.GetCertificatePropertyValue(_selectedCertificate, EnumCertStore.CurrentUser, CertificateUtility.EnumCertificateValueTypes.mTHUMBPRINT);
                if (!String.IsNullOrEmpty(strGetCertThumbPrint))
                {
                    schemaContext.SetCertThumbprint(strGetCertThumbPrint);
                }
                else
                {
                    _log.Info("No applicable user certificate found in Certificate store for connection");
                    eResult = EnumErrorCode.ERROR_CAMPUS_USER_CERT_NOT_FOUND;
                    return eResult;
                }
            }

            //In FAST_TLS, the IdentityFormat value defines how UserName will be constructed
            string user = string.Empty;
            // The inner identity doubles as the user name, so a non-certificate credential source
            // leaves the result at ERROR_FAIL.
            if(GetInnerIdentity(ref user))
            {
                schemaContext.SetUserName(user);
                eResult = EnumErrorCode.ERROR_SUCCESS;
            }
            else
                _log.Info("Failed to get inner user identity");

            #endregion

            return eResult;
        }
        /// <summary>
        /// Produces the per-user profile only for user authentication outside pre-logon. Machine
        /// mode (compared case-insensitively here) or pre-logon returns
        /// ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED and leaves schemaContext unchanged.
        /// </summary>
        protected override EnumErrorCode CreateUserDataSchemaContext(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode eResult = EnumErrorCode.ERROR_FAIL;

            if (_connectionMethod.AuthenticationMode.ToLower() == Consts.engine_Machine_AuthMode.ToString().ToLower())
            {
                eResult = EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED;
                _log.Info("The network has not been configured for user authentication, hence not generating user profile.");
                return eResult;
            }
            #region if the OS is in PreLogOn MODE we must generate only Machine AUTH  Profile
            if (IsPreLogonMode)
            {
                eResult = EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED;
                _log.Info("OM is running in pre-logon");
                return eResult;
            }
            #endregion
            // Keys the user schema by SSID and gives it the same author and EAP pair as the
            // network schema, so both describe the same method.
            schemaContext = new WlanSchemaContext(_networkProfile.SSID, string.Empty, string.Empty, _authorId, _outerEapMethod, _innerEapMethod, string.Empty);

            eResult = SetAuthInfoIntoWlanSchema(ref schemaContext);
            
            return eResult;
        }

        /// <summary>
        /// Works in a fixed order: register the FAST DLL if needed, build the network schema,
        /// select the certificate into the fields, then set the outer identity, logon mode, machine
        /// inner identity, PAC settings and server validation. Each failure returns at once. Any
        /// exception is logged and mapped to ERROR_FAIL, possibly after schemaContext was already
        /// replaced.
        /// </summary>
        protected override EnumErrorCode CreateNetworkSchemaContext(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode eResult = EnumErrorCode.ERROR_SUCCESS;

            try
            {

                #region Check if EAP-Fast supplicant is registered
                // Registration is skipped when the author/method key already exists. Only x64 and
                // x86 have a DLL name, so any other platform fails.
                if (!RegistrationUtil.IsEapMethodRegistered(_authorId, _outerEapMethod))
                {
                    WinPlatform.OSPlatform ePlatform = WinPlatform.GetOSPlatform();
                    string strEapDllName = string.Empty;
                    if (ePlatform == WinPlatform.OSPlatform.x64)
                    {
                        strEapDllName = "iFast64.dll";

                    }
                    else if (ePlatform == WinPlatform.OSPlatform.x86)
                    {
                        strEapDllName = "iFast32.dll";
                    }
                    else
                    {
                        _log.Info("Unknown platform..Can't register Eap-Fast supplicant");
                        return EnumErrorCode.ERROR_FAIL;
                    }
                    if (!RegistrationUtil.RegisterEapMethod(strEapDllName))
                    {
                        _log.Info("Eap method registration failed");
                        return EnumErrorCode.ERROR_FAIL;
                    }
                }
                #endregion

                #region Fill Section III- Network related information
                string strConvertedSecurityType = ConvertToWlanSecurityTypeFormat(_networkProfile.SecurityType);
                string strEncType = _networkProfile.EncryptionType;

                // Convert.ToString of a bool gives "True"/"False", so ToLower turns every flag
                // written here into "true"/"false".
                schemaContext = new WlanSchemaContext(_networkProfile.ProfileName, _networkProfile.SSID, strConvertedSecurityType, strEncType, _outerEapMethod, _innerEapMethod, string.Empty,
                                        _networkProfile.NetworkKey, _networkProfile.KeyIndex.ToString(), _connectionMethod.ServerNames, Convert.ToString(_connectionMethod.ValidateServerCertificate).ToLower());
                schemaContext.SetAuthorID(_authorId);
                schemaContext.SetNonbroadcast(Convert.ToString(_networkProfile.NonBroadcast).ToLower());

                // Fast Reconnect
                schemaContext.SetFastReconnect(Convert.ToString(_connectionMethod.FastReconnect).ToLower());
                #endregion

                #region Pick-up the Auth cert from the right source

                DetermineCertLocation();

                CertificateUtility certUtil = new CertificateUtility();
                // In pre-logon, a smart-card location still selects from the local store and
                // leaves _selectedCertContainer unset. Outside pre-logon, the selection criteria
                // pick both the certificate and its container.
                if(EnumCertPhysicalLocation.SmartCard.ToString() == _connectionMethod.CertPhysicalLocation)
                {
                    schemaContext.SetCertLocation(EnumCertPhysicalLocation.SmartCard.ToString());
                    if(IsPreLogonMode)
                    {
                        eResult = SelectLocalCertForAuth(out _selectedCertificate);
                        if (EnumErrorCode.ERROR_SUCCESS != eResult)
                            return eResult;
                    }
                    else
                    {
                        eResult = certUtil.SelectSmartCardCertForAuth(_connectionMethod.CertSelectionCriteria, out _selectedCertificate, out _selectedCertContainer);
                        if (EnumErrorCode.ERROR_SUCCESS != eResult)
                            return eResult;
                    }
                }
                else//Local user certificate
                {
                    eResult = SelectLocalCertForAuth(out _selectedCertificate);
                    if (EnumErrorCode.ERROR_SUCCESS != eResult)
                        return eResult;
                }

                #endregion

                #region Now both cert & PIN look fine to use, proceed accordingly

                // Outer Tunnel Identity
                string identity = string.Empty;
                // The anonymous flag follows whether GetOuterIdentity succeeded. For example, a
                // user-specified value gives true, and that value is written as the outer
                // identity.
                bool bIsPrivateIdentity = GetOuterIdentity(ref identity);

                // Anonymous Support
                schemaContext.SetEnableAnonymousIdentity(Convert.ToString(bIsPrivateIdentity).ToLower());
                
                // Anonymous identity
                if (bIsPrivateIdentity)
				{
					schemaContext.SetOuterTunnelIdentity(identity);
				}

                // Fill Section IV- Logon mode information
                SetLogonModeSettings(ref schemaContext);                

                //Inner tunnel identity has to be specified only for machine authentication
                if (Consts.engine_Machine_AuthMode == _connectionMethod.AuthenticationMode || IsPreLogonMode)
                {
                    // Runs only in machine mode (an exact, case-sensitive match here) or
                    // pre-logon. The certificate-derived name gets a host/ prefix, so WS01 becomes
                    // host/WS01, and a failed inner identity simply omits the element.
                    string strInnerIdentity = string.Empty;
					if (GetInnerIdentity(ref strInnerIdentity))
					{
						strInnerIdentity = "host/" + strInnerIdentity;
						schemaContext.SetInnerTunnelIdentity(strInnerIdentity);
					}
                }

                // Fill Section IV- PAC information

                schemaContext.SetUsePac(Convert.ToString(_connectionMethod.PACUsage.Enabled).ToLower());
                // The usePac flag is always written, but the provisioning mode and server
                // authentication type are written only when PAC is enabled.
                if (_connectionMethod.PACUsage.Enabled)
                {
                    schemaContext.SetPacProvisioningMode(Convert.ToString(_connectionMethod.PACUsage.Provisioning.Mode).ToLower());
                    schemaContext.SetProvisioningServerAuthType(_connectionMethod.PACUsage.Provisioning.ServerAuthentication.ToLower());
                }
                #endregion

                // Every earlier failure has already returned, so server validation is set whenever
                // control reaches this point.
                if (EnumErrorCode.ERROR_SUCCESS == eResult)
                {
                    eResult = SetServerValidationParams(ref schemaContext);
                }
            }
            catch (Exception ex)
            {
                // Maps any exception, including one from the registry, certificate or schema
                // calls, to a plain failure.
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
            // Returns not-required for any strGUID. This helper writes its user data only through
            // CreateUserDataSchemaContext.
            return EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED;
	    }
    }
}
