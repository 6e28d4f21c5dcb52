using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using sydeTix.SchemaContexts;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.OCRConfigMgr;

namespace sydeTix.CampusConnHelper
{
    /// <summary>
    /// Builds Wi-Fi profiles for PEAP with TLS as the inner method: the outer tunnel is PEAP and
    /// the client certificate is used inside it.
    /// </summary>
    class PeapTlsConnectionHelper : CampusConnectionHelper
    {
        public PeapTlsConnectionHelper(CampusNetworkProfile networkProfile, CampusConMethod connectionMethod)
            : base(networkProfile, connectionMethod)
        {
            // The EAP method ids are kept as decimal strings because the schema context takes them
            // as text.
            _outerEapMethod = Convert.ToString((int)_EAP_METHOD_TYPE.PEAP);
            _innerEapMethod = Convert.ToString((int)_EAP_METHOD_TYPE.TLS);
            _authorId = Convert.ToString(0);
        }

        /// <summary>
        /// Get the Outer Identity type
        /// </summary>
        /// <returns></returns>
        private bool GetOuterIdentity(ref string identity)
        {
            // Starts true, so the UserSpecified and Predefined cases always report success even
            // when the value they set is empty; only the certificate lookup and an unknown type
            // can return false.
            bool bVal = true;
            switch (_connectionMethod.OuterTunnelIdentity.IdentityType)
            {
                case "DefinedCredentialSource":
                    // Here the identity comes from the selection criteria rather than from a
                    // chosen certificate, unlike the TLS helper, which formats it from the
                    // certificate it actually selected.
                    bVal = GetFormattedIdentityFromCert(_connectionMethod.CertSelectionCriteria, _connectionMethod.OuterTunnelIdentity.IdentityFormat, ref identity);
                    break;
                case "UserSpecified":
                    identity = _connectionMethod.OuterTunnelIdentity.IdentityFormatValue;
                    break;
                case "Predefined":
                    identity = GetPredefinedIdentityFormat(_connectionMethod.OuterTunnelIdentity.IdentityFormat);
                    break;
                default:
                    // The log message shows IdentityFormat, but the switch is on IdentityType.
                    _log.Info("Outer Identity type {0} not valid for PEAP_TLS", _connectionMethod.OuterTunnelIdentity.IdentityFormat);
                    bVal = false;
                    break;
            }
            return bVal;
        }
        /// <summary>
        /// Returns true when the profile should send a configured outer identity instead of the
        /// real one. It is always false before Vista.
        /// </summary>
        private bool IsPrivateOuterIdentity()
        {
            bool retVal = false;

            // if os is not Vista+, skip this
            if (!sydeTix.galroLor.WinVersion.VistaOrAbove)
                return retVal;

            switch (_connectionMethod.OuterTunnelIdentity.IdentityType)
            {
                case "Predefined":
                case "UserSpecified":
                    retVal = true;
                    break;
                // An outer identity type of "empty" also counts as private, although
                // GetOuterIdentity returns false for it and leaves the identity empty.
                case "empty":
                    retVal = true;
                    break;
                case "DefinedCredentialSource":
                    // A certificate-derived identity counts as private only for the IssuedTo
                    // format in user mode. Other formats and machine mode leave identity privacy
                    // off.
                    if (_connectionMethod.OuterTunnelIdentity.IdentityFormat == "IssuedTo" &&
                        "User" == _connectionMethod.AuthenticationMode)
                        retVal = true;
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Finds a client-auth certificate in the current user's personal store and stores its
        /// thumbprint under the UserCertificate category.
        /// </summary>
        private EnumErrorCode SetAuthInfoIntoWlanSchema(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;

            CertificateUtility objCertUtils = new CertificateUtility();
            string strSelectedCertificate = string.Empty;

            // Remove all enhanced key usage listed in the criteria and add "Client Authentication" key usage to the criteria
            if (_connectionMethod.CertSelectionCriteria.ContainsKey("Enhanced Key Usage"))
            {
                // Any configured Enhanced Key Usage is dropped and replaced, so the search is
                // always for Client Authentication. Add would throw on a duplicate key, which is
                // why the entry is removed first. This changes the shared criteria for every later
                // caller as well.
                _connectionMethod.CertSelectionCriteria.Remove("Enhanced Key Usage");
            }
            _connectionMethod.CertSelectionCriteria.Add("Enhanced Key Usage", "1.3.6.1.5.5.7.3.2");

            strSelectedCertificate = objCertUtils.FindCertAndGetValue(_connectionMethod.CertSelectionCriteria, EnumCertStore.CurrentUser, StoreName.My, CertificateUtility.EnumCertificateValueTypes.mTHUMBPRINT);

            // Compare it with the ones in certificate store, do a match and get CertHashStr
            if (!string.IsNullOrEmpty(strSelectedCertificate))
            {
                // The category is set before a value is added to it.
                string category = UserCertificate;
                schemaContext.SetCategory(category);
                schemaContext.AddValueToCategory(category, strSelectedCertificate);

                retVal = EnumErrorCode.ERROR_SUCCESS;
            }
            else
            {
                _log.Info("No applicable user certificate found in Certificate store for connection");
                // An empty thumbprint means no certificate matched, and that is reported as an
                // authentication failure rather than a skip.
                retVal = EnumErrorCode.ERROR_CAMPUS_USER_CERT_NOT_FOUND;
            }

            return retVal;
        }

        /// <summary>
        /// Generates per-user data only for user-mode, non-smart-card, post-logon use on Vista or
        /// later. Every other case returns ConfigurationSkippedExpected, and schemaContext is left
        /// unchanged.
        /// </summary>
        protected override EnumErrorCode CreateUserDataSchemaContext(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;

            // check if connection method is user-level. 
            if (_connectionMethod.AuthenticationMode.ToLower() == "Machine".ToLower())
            {
                retVal = EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED;
                _log.Info("The network has not been configured for user authentication, hence not generating user profile.");
                //Even if machine is off and user logs on,os sets the securekeyflag i would os will set the profile settings.
                //so no need to generate the user profile xml.
                return retVal;
            }
            else if (_connectionMethod.AuthenticationMode.ToLower() == "User".ToLower() &&
                    EnumCertPhysicalLocation.SmartCard.ToString() == _connectionMethod.CertPhysicalLocation)
            {
                retVal = EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED;
                _log.Info("Authenticating using certificate in SmartCard, hence not generating user profile.");

                /* If certificte is in smart card and OM is in prelogon mode,
                 * not generating user profile xml. for smart car authentication in XP pre-logon only required if needed before OM starts.
                 */

                return retVal;
            }
            else if (!WinVersion.VistaOrAbove)
            {
                retVal = EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED;
                _log.Info("No user certificate information required to be set in XP");
                return retVal;
            }
            else if (IsPreLogonMode)
            {
                retVal = EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED;
                _log.Info("Authenticating in prelogon mode, hence not generating user profile.");
            }
            else
            {
                // create the WLAN schema object. Some places use GUID.ToString() as ID. Use it consistently                

                schemaContext = new WlanSchemaContext(_networkProfile.SSID, string.Empty, string.Empty, _authorId, _outerEapMethod, _innerEapMethod, string.Empty);

                // prepare the schema data for the specified user/certificate
                retVal = SetAuthInfoIntoWlanSchema(ref schemaContext);
            }

            return retVal;
        }

        /// <summary>
        /// Builds the network profile. An invalid private outer identity stops the build early,
        /// before the logon-mode and server-validation settings are applied.
        /// </summary>
        protected override EnumErrorCode CreateNetworkSchemaContext(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_SUCCESS;

            // prepare the schema data for the network

            string securityType = ConvertToWlanSecurityTypeFormat(_networkProfile.SecurityType);
            string encryptionType = _networkProfile.EncryptionType;

            // create the WLAN schema object. nonbroadcast settings will make sure of redirecting to enterprise
            schemaContext = new WlanSchemaContext(_networkProfile.ProfileName,   // profile name
                _networkProfile.SSID,                  // SSID
                securityType,                          // security type
                encryptionType,                        // encryption
                _outerEapMethod,                       // outer eap method id
                _innerEapMethod,                       // inner eap method id
                string.Empty,                          // eap user data (used only for leap)
                _networkProfile.NetworkKey,          // WEP Key
                _networkProfile.KeyIndex.ToString(), // Key index
                _connectionMethod.ServerNames,       // Server Names
                _connectionMethod.ValidateServerCertificate.ToString().ToLower() // whether server certificate validation is required
            );

            // Boolean flags are passed as lowercase "true" or "false" strings.
            schemaContext.SetNonbroadcast(_networkProfile.NonBroadcast.ToString().ToLower());

            // Fastreconnect is 'true' by default. Has to be set explicitly only for peap_tls with fast reconnect 'false'
            schemaContext.SetFastReconnect(_connectionMethod.FastReconnect.ToString().ToLower());

            // if the outer identity is anonymous, we have to enable an identity privacy handling.
            // PEAP currently expects the outer identity to be 'anonymous'
            bool isPrivateOuterIdentity = IsPrivateOuterIdentity();
            schemaContext.SetEnableAnonymousIdentity(isPrivateOuterIdentity.ToString().ToLower());

            if (isPrivateOuterIdentity)
            {
                // necessitated by PEAP which expects the outer identity to be something.
                string strOuterIdentity = string.Empty;
                // The return value is ignored. A failed lookup leaves an empty string, which is
                // then judged by IsValidIdentityPrivacyString.
                GetOuterIdentity(ref strOuterIdentity);

                if (IsValidIdentityPrivacyString(strOuterIdentity))
                {
                    schemaContext.SetOuterTunnelIdentity(strOuterIdentity);
                }
                else
                {
                    retVal = EnumErrorCode.ERROR_UNSUPPORTED_CAMPUS_IDENTITY;
                    _log.Error("Cannot continue connection, the outer identity '{0}' is invalid.", strOuterIdentity);
                    return retVal;
                }
            }

            SetLogonModeSettings(ref schemaContext);

            // Checks the machine certificate for machine auth mode or for pre-logon. It has to run
            // after SetLogonModeSettings, which is presumably what fills in the auth mode that
            // GetAuthMode reads.
            if (schemaContext.GetAuthMode() == "machine" || IsPreLogonMode)
            {
                retVal = CheckMachineCertAvailability();
            }

            // made even --connection not established issue
            DetermineCertLocation();

            // Smart-card location is not written in pre-logon mode.
            if (EnumCertPhysicalLocation.SmartCard.ToString() == _connectionMethod.CertPhysicalLocation && !IsPreLogonMode)
            {
                schemaContext.SetCertLocation("SmartCard");
            }

            // Server validation parameters are applied only if the machine-certificate check
            // passed. If it failed, its error code is what gets returned.
            if (retVal == EnumErrorCode.ERROR_SUCCESS)
            {
                retVal = SetServerValidationParams(ref schemaContext);
            }

            return retVal;
        }

        /// <summary>
        /// PEAP-TLS never stores per-user certificate data, so this always reports a skip.
        /// </summary>
        protected override EnumErrorCode SetUserInformation(string strGUID)
        {
            return EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED;
        }
    }
}
