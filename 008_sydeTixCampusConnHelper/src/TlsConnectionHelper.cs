using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using sydeTix.SchemaContexts;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.OCRConfigMgr;

namespace sydeTix.CampusConnHelper
{
    /// <summary>
    /// Builds Wi-Fi profiles for plain EAP-TLS, with no inner method. The certificate it selects is
    /// kept so the outer identity can be formatted from it.
    /// </summary>
    class TlsConnectionHelper : CampusConnectionHelper
    {
        /// <summary>
        /// Stays null until SetAuthInfoIntoWlanSchema or SetSmartCardAuthInfo picks a certificate.
        /// A DefinedCredentialSource identity read before that uses null.
        /// </summary>
        X509Certificate2 _selectedCertificate;

        public TlsConnectionHelper(CampusNetworkProfile networkProfile, CampusConMethod connectionMethod)
            : base(networkProfile, connectionMethod)
        {
            _outerEapMethod = Convert.ToString((int)_EAP_METHOD_TYPE.TLS);
            _innerEapMethod = Convert.ToString((int)_EAP_METHOD_TYPE.None);
            _authorId = Convert.ToString(0);
        }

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
                    bVal = GetFormattedIdentityFromCert(_selectedCertificate, _connectionMethod.OuterTunnelIdentity.IdentityFormat, ref identity);
                    break;
                case "UserSpecified":
                    identity = _connectionMethod.OuterTunnelIdentity.IdentityFormatValue;
                    break;
                case "Predefined":
                    identity = GetPredefinedIdentityFormat(_connectionMethod.OuterTunnelIdentity.IdentityFormat);
                    break;
                default:
                    // This message logs IdentityType, whereas the PEAP helper logs IdentityFormat.
                    _log.Info("Outer Identity type {0} not valid for TLS", _connectionMethod.OuterTunnelIdentity.IdentityType);
                    bVal = false;
                    break;
            }
            return bVal;
        }

        /// <summary>
        /// Smart-card locations take the card path. Otherwise a client-auth certificate from the
        /// local store supplies the thumbprint and the user name.
        /// </summary>
        private EnumErrorCode SetAuthInfoIntoWlanSchema(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;

            if (_connectionMethod.CertPhysicalLocation == EnumCertPhysicalLocation.SmartCard.ToString())
            {
                retVal = SetSmartCardAuthInfo(ref schemaContext);
            }
            else
            {
                // Remove all enhanced key usage listed in the criteria and add "Client Authentication" key usage to the criteria
                if (_connectionMethod.CertSelectionCriteria.ContainsKey("Enhanced Key Usage"))
                {
                    _connectionMethod.CertSelectionCriteria.Remove("Enhanced Key Usage");
                }
                // Replaces any configured usage with Client Authentication only. Removing the
                // entry first avoids a duplicate-key exception from Add, and the change persists
                // in the shared criteria.
                _connectionMethod.CertSelectionCriteria.Add("Enhanced Key Usage", "1.3.6.1.5.5.7.3.2");

                SelectLocalCertForAuth(out _selectedCertificate);

                // Compare it with the ones in certificate store, do a match and get CertHashStr
                if (_selectedCertificate != null)
                {
                    string CertHashStr = _selectedCertificate.Thumbprint;

                    string category = UserCertificate;
                    schemaContext.SetCategory(category);
                    schemaContext.AddValueToCategory(category, CertHashStr);

                    string username = string.Empty;
                    // If the outer identity can't be formed, retVal stays Unexpected even though
                    // the thumbprint has already been written.
                    if (GetOuterIdentity(ref username))
                    {
                        schemaContext.SetUserName(username);

                        retVal = EnumErrorCode.ERROR_SUCCESS;
                    }
                }
                else
                {
                    _log.Info("No applicable user certificate found in Certificate store for connection");
                    retVal = EnumErrorCode.ERROR_CAMPUS_USER_CERT_NOT_FOUND;
                }
            }

            return retVal;
        }
        /// <summary>
        /// When authenticating with certificate in smart card, selecting the certificate from smart card is
        /// configURator specific. when trying to configure TLS using card authentication from other campus
        /// tool, it is likely that we may not get the configURator specific mechanism. so, if the criteria
        /// matches for card authentication, we will try to fall back to finding the certificate in smart card.
        /// </summary>
        /// <param name="schemaContext"></param>
        /// <returns></returns>
        private EnumErrorCode SetSmartCardAuthInfo(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;

            // The location is set before selection, so it stays in the context even when selection
            // fails.
            schemaContext.SetCertLocation("SmartCard");

            /* when authentication is via smart card, when user clicks on a network. we need TRUE(eventually) username.
               but the certificate will be in smart card and we can only read the certificate on card by polling after 
               windows notification on card(via driver events)
               We want the config to be overlayed only at this time, hence 
               we return a modified error code to indicate that the config is not yet overlayed.
               we will try again when we receive driver event.
               */
            CertificateUtility objUtility = new CertificateUtility();
            string CertContainer;
            retVal = objUtility.SelectSmartCardCertForAuth(_connectionMethod.CertSelectionCriteria, out _selectedCertificate, out CertContainer);
            if (retVal != EnumErrorCode.ERROR_SUCCESS)
            {
                return retVal;
            }

            string strUserId = string.Empty;
            // The identity is set even if formatting fails, in which case the user name is left
            // empty.
            GetOuterIdentity(ref strUserId);
            schemaContext.SetUserName(strUserId);
            if (!string.IsNullOrEmpty(CertContainer))
            {
                schemaContext.SetSCCertContainer(CertContainer);
            }
            else
            {
                _log.Info("No certificate selected on the smart card.");
                retVal = EnumErrorCode.ERROR_CAMPUS_USER_CERT_NOT_FOUND;
                return retVal;
            }

            return retVal;
        }

        /// <summary>
        /// Creates the user-data context only when IsUserProfileRequired agrees. Otherwise
        /// schemaContext is left untouched.
        /// </summary>
        protected override EnumErrorCode CreateUserDataSchemaContext(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;

            // check if connection method is user-level. 
            if (!IsUserProfileRequired())
            {
                retVal = EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED;
            }
            else
            {
                // create the WLAN schema object for the user data
                schemaContext = new WlanSchemaContext(_networkProfile.SSID,
                                    string.Empty,                          // WLAN profile name
                                    string.Empty,                          // security type
                                    _authorId,                       // author Id - default is null
                                    _outerEapMethod,                       // outer eap method id
                                    _innerEapMethod,                       // inner eap method id
                                    string.Empty);                         // eap config data
                // Generic parameters are applied before the certificate data is added.
                SetGenericParamValues(ref schemaContext);

                // prepare the schema data for the specified user/certificate
                retVal = SetAuthInfoIntoWlanSchema(ref schemaContext);
            }
            return retVal;
        }

        protected override EnumErrorCode CreateNetworkSchemaContext(ref WlanSchemaContext schemaContext)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_SUCCESS;

            // prepare the schema data for the network
            string securityType = ConvertToWlanSecurityTypeFormat(_networkProfile.SecurityType);
            string encryptionType = _networkProfile.EncryptionType;

            // create the WLAN schema object. Some places use GUID.ToString() as ID. Use it consistently

            // nonbroadcast settings will make sure of redirecting to enterprise
            schemaContext = new WlanSchemaContext(_networkProfile.ProfileName,     // WLAN profile name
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

            // This is never reassigned, so the machine-certificate check below never runs here.
            string strAuthMode = string.Empty;

            SetLogonModeSettings(ref schemaContext);
            // set Anonymous identity flag, as it is tls and eap simulator. identity and outer identity will be same..
            sydeTix.galroLor.WinPlatform.GetOSPlatform();
            // Anonymous identity is enabled on Vista and later regardless of the configured outer
            // identity type.
            bool isAnonymous = true;
            if (!WinVersion.VistaOrAbove)
            {
                isAnonymous = false;
            }
            schemaContext.SetEnableAnonymousIdentity(isAnonymous.ToString().ToLower());

            if (strAuthMode == "machine")
            {
                retVal = CheckMachineCertAvailability();
            }

            // made even --connection not established issue
            DetermineCertLocation();
            // If the physical location is smart card and OM is in Prelogon mode,
            // we are not sending smart card param. we are relying on  osamv which is not suppoting smart card.
            // so once we implemented smart card support in prelogon , remove !IsPreLogonMode.
            if (EnumCertPhysicalLocation.SmartCard.ToString() == _connectionMethod.CertPhysicalLocation && !IsPreLogonMode)
            {
                schemaContext.SetCertLocation("SmartCard");
                // On Win8 or later a smart card needs its own TLS EAP module. The author id
                // changes to 2526 only after registration succeeds, and that changed id affects
                // later user-data contexts built by this instance.
                if (WinVersion.Win8OrAbove)
                { 
                    // register tls methog
                   retVal = CheckAndRegisterTlsMethod();
                   if (EnumErrorCode.ERROR_SUCCESS == retVal)
                   {
                       // note: this is not available in prelogon mode.
                       _authorId = Convert.ToString(2526);
                       schemaContext.SetAuthorID(_authorId);
                    }
                }
            }

            // A failed registration skips server validation and its error code is returned.
            if (retVal == EnumErrorCode.ERROR_SUCCESS)
            {
                retVal = SetServerValidationParams(ref schemaContext);
            }

            return retVal;
        }

        /// <summary>
        /// Registers the matching DLL only if this author/method pair is not already registered.
        /// Any platform other than x64 or x86 fails with Unexpected.
        /// </summary>
        private EnumErrorCode CheckAndRegisterTlsMethod()
        {
            // check whether the eap method is already registered. only for genericeapmethod entries
            if (!RegistrationUtil.IsEapMethodRegistered(_authorId, _outerEapMethod))
            {
                WinPlatform.OSPlatform platform = WinPlatform.GetOSPlatform();
                string filename = string.Empty;
                if (platform == WinPlatform.OSPlatform.x64)
                {
                    filename = "iEapTLS64.dll";
                }
                else if (platform == WinPlatform.OSPlatform.x86)
                {
                    filename = "iEapTLS32.dll";
                }
                else
                {
                    // The log text says Eap-Fast, but this path registers the TLS DLL.
                    _log.Info("Unknown platform..Can't register Eap-Fast supplicant");
                    return EnumErrorCode.ERROR_FAIL;
                }

                if (!RegistrationUtil.RegisterEapMethod(filename))
                {
                    _log.Info("Eap method registration failed");
                    return EnumErrorCode.ERROR_FAIL;
                }
            }

            return EnumErrorCode.ERROR_SUCCESS;

        }

        /// <summary>
        /// Returns false for machine mode, for a pre-Win8 user smart card, and for pre-logon. Only
        /// the final else branch returns true.
        /// </summary>
        private bool IsUserProfileRequired()
        {
            bool retVal = false;

            // check if connection method is user-level. 
            if (_connectionMethod.AuthenticationMode.ToLower() ==
                "Machine".ToLower())
            {
                _log.Info("The network has not been configured for user authentication, hence not generating user profile.");
            }
            //don't block Win8 or above.
            else if (_connectionMethod.AuthenticationMode.ToLower() 
                    == "User".ToLower()
                && EnumCertPhysicalLocation.SmartCard.ToString() == _connectionMethod.CertPhysicalLocation
                && !WinVersion.Win8OrAbove)
            {
                _log.Info("Authenticating using certificate in SmartCard, hence not generating user profile.");
                return retVal;
            }
            else if (IsPreLogonMode)
            {
                _log.Info("Authenticating in prelogon mode, hence not generating user profile.");
            }
            else
            {
                retVal = true;
            }
            return retVal;

        }

        /// <summary>
        /// Counts client-auth certificates in the user store. Zero means failure, one means the
        /// system can pick it without help, and two or more means the choice has to be stored.
        /// </summary>
        private EnumErrorCode IsSetUserCertRequired()
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;
            CertificateUtility objCertUtils = new CertificateUtility();

            Dictionary<string, string> Criteria = new Dictionary<string, string>();
            Criteria.Add("Enhanced Key Usage", "1.3.6.1.5.5.7.3.2");
            int certcount = objCertUtils.GetValidUserCertificateCount(Criteria, EnumCertStore.CurrentUser, StoreName.My);

            switch (certcount)
            {
                case 0:
                    retVal = EnumErrorCode.ERROR_CAMPUS_USER_CERT_NOT_FOUND;
                    break;
                case 1:
                    _log.Info("Not required to set the usercertificate as there is only one certificate");
                    retVal = EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED;
                    break;
                default:
                    retVal = EnumErrorCode.ERROR_SUCCESS;
                    break;
            }

            return retVal;
        }

        protected override EnumErrorCode SetUserInformation(string strGUID)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;
            try
            {
                // if there are two certifiates set the user required cert to registry
                retVal = IsSetUserCertRequired();
                if (EnumErrorCode.ERROR_SUCCESS == retVal)
                {
                    _log.Info("Required to set UserCertificate in the registry");
                    TLSUserData objData = new TLSUserData();
                    byte[] databuffer = objData.getTLSUserData(_networkProfile.SSID, GetUserCertThumbPrint());
                    retVal = SetUserDataToRegistry(strGUID,databuffer);
                }
            }
            catch (Exception ex)
            {
                this._log.Error(ex);
                retVal = EnumErrorCode.ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED;
            }

            return retVal;
        }

        /// <summary>
        /// A profile-XML user record is written only on Vista or later.
        /// </summary>
        public override bool WriteUserInfoAsProfileXml()
        {
            // make sure that the user profile is written only when running on vista or above.
            return WinVersion.VistaOrAbove;
        }
    }
}
