/*
 * Decides three things for a campus WiFi network: which account to authenticate with, whether
 * username and domain are required, and which auth protocol to use. Both public lookups find the
 * network by unique id among ConnectionsManager's available networks. They then load its campus
 * connection method, from the local campus store first and from the network's directory file
 * second. The account choice depends on the method's credential source, the logged-in user, the
 * token type, and a machine registry setting for static GTC passwords. Exceptions in the public
 * lookups are logged and the defaults are returned.
 */
using System;
using System.Collections.Generic;
using sydeTix.BasicStructs;
using sydeTix.ConfigMgr;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.SensitiveDataStore;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.EngineConfigData;
using sydeTix.OCRConfigMgr;
using sydeTix.WiFi;
using sydeTix.galroLor;
using sydeTix.Constants;
using Microsoft.Win32;

namespace sydeTix.ConnectionsManager
{
    public class CampusConfigHelper
    {
        static IAppLog _log = new AppLog("", true);

        public CampusConfigHelper()
        {
        }

        /// <summary>
        /// Returns the campus account name, or the master account when the chosen one is not valid.
        /// bIsUsernameDomainRequired is reset to true before the lookup. On an exception the name
        /// stays empty, and the flag keeps the last value assigned to it.
        /// </summary>
        public static String GetCampusNetworkAccount(UniqueNetworkId networkID, ref bool bIsUsernameDomainRequired)
        {
            String campusNetworkAccountName = String.Empty;
            CampusConMethod campusConnMethod = new CampusConMethod();
            try
            {
                String masterAccountName = MultiAccountMgr.Instance.GetMasterAccountName(true);
                bIsUsernameDomainRequired = true;

                List<OpenMobileNetwork> networkList = ConnectionsManager.Instance.GetAvailableNetworks();
                OpenMobileNetwork om = null;

                foreach (OpenMobileNetwork omNetwork in networkList)
                {
                    if (omNetwork.GetUniqueNetworkId().Equals(networkID))
                    {
                        om = omNetwork;
                        break;
                    }
                }

                CampusConMethod campusConnMethod2 = GetCampusConnectionMethod(om);
                GetAccountName(campusConnMethod2, ref campusNetworkAccountName, ref bIsUsernameDomainRequired);

                // An account name that the account manager does not accept is replaced by the
                // master account.
                if (!MultiAccountMgr.Instance.IsAccountValid(campusNetworkAccountName))
                {
                    campusNetworkAccountName = masterAccountName;
                }
            }
            catch (Exception e)
            {
                _log.Error("Exception: {0}", e);
            }
            return campusNetworkAccountName;
        }


        /// <summary>
        /// Returns the protocol's ToString text, or an empty string if anything in the lookup
        /// throws.
        /// </summary>
        public static String GetCampusAuthProtocol(UniqueNetworkId networkID)
        {
            String authProt = string.Empty;
            CampusConMethod campusConnMethod = new CampusConMethod();
            try
            {
                List<OpenMobileNetwork> networkList = ConnectionsManager.Instance.GetAvailableNetworks();
                OpenMobileNetwork om = null;

                foreach (OpenMobileNetwork omNetwork in networkList)
                {
                    if (omNetwork.GetUniqueNetworkId().Equals(networkID))
                    {
                        om = omNetwork;
                        break;
                    }
                }

                CampusConMethod campusConnMethod2 = GetCampusConnectionMethod(om);
                authProt = campusConnMethod2.AuthProtocol.ToString();
            }
            catch (Exception e)
            {
                _log.Error("Exception: {0}", e);
            }
            return authProt;
        }

        #region Private Methods
        /// <summary>
        /// The method's own account is used only when its credential source is "Account" in any
        /// case and a user is logged in. Otherwise the master account is used and the flag is set
        /// to true.
        /// </summary>
        private static void GetAccountName(CampusConMethod campusConnectionMethod, ref String campusNetworkAccountName, ref bool bIsUsernameDomainRequired)
        {
            if (null != campusConnectionMethod &&
                !String.IsNullOrEmpty(campusConnectionMethod.CredentialSource) &&
                !String.IsNullOrEmpty(CurrentUserUtils.GetCurrentLoggedInUsername()) &&
                campusConnectionMethod.CredentialSource.ToLower().Equals("Account".ToLower(), StringComparison.OrdinalIgnoreCase))
            {
                campusNetworkAccountName = campusConnectionMethod.AccountName;
                _log.Info("CampusConfigHelper->GetAccountName : Credential Source is Account");
                _log.Info("CampusConfigHelper->GetAccountName: AccountName:{0}", campusNetworkAccountName);
                // For GTC, a soft token sets the flag false and a hard token sets it true. Without
                // a token, an opt-in to static passwords clears the flag only when the account's
                // password is cached. With no password attribute, the flag keeps the value passed
                // in, which is true from GetCampusNetworkAccount. Without the opt-in it is set
                // true. Any protocol other than GTC sets it false.
                if (WifiUtils.IsGTCProtocol(campusConnectionMethod.AuthProtocol.Name))
                {
                    AttributeToken accTokenUsed = TokenConfigHelper.GetAccountTokenAttribute(campusNetworkAccountName);
                    // Token types are compared case-insensitively against the enum member names.
                    if (accTokenUsed != null && (accTokenUsed.TokenType.ToLower() == EnumTokenType.SoftToken.ToString().ToLower()))
                    {
                        bIsUsernameDomainRequired = false;
                    }
                    else if (accTokenUsed != null && (accTokenUsed.TokenType.ToLower() == EnumTokenType.HardToken.ToString().ToLower()))
                    {
                        bIsUsernameDomainRequired = true ;
                    }
                    else if (!String.IsNullOrEmpty(campusNetworkAccountName) && UseStaticPasswordForGTC())
                    {
                        AccountInfo accInfo = new AccountInfo();
                        MultiAccountMgr accMgr = MultiAccountMgr.Instance;
                        accMgr.GetAccount(campusNetworkAccountName, ref accInfo);

                        IAccountAttribute pwdAttr = null;
                        // A password attribute with any cache type other than NONE sets the flag
                        // false. NONE sets it true.
                        if (accInfo.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD, out pwdAttr))
                        {
                            if (pwdAttr.CacheType != ENUMCACHETYPE.NONE)
                            {
                                bIsUsernameDomainRequired = false;
                            }
                            else { bIsUsernameDomainRequired = true; }
                        }
                    }
                    else
                    {
                        bIsUsernameDomainRequired = true;
                    }
                }
                else { bIsUsernameDomainRequired = false; }
            }
            else
            {
                campusNetworkAccountName = MultiAccountMgr.Instance.GetMasterAccountName(true);
                bIsUsernameDomainRequired = true;
                _log.Info("CampusConfigHelper->GetAccountName : Credential Source is not Account");
                _log.Info("Getting Master account and setting bIsUsernameDomainRequired=true");
            }
        }

        /// <summary>
        /// Same lookup as in AuthenticatedNetwork: an empty id or an unknown directory yields an
        /// empty path.
        /// </summary>
        private static String GetDirectorySource(String dirID)
        {
            String directorySource = String.Empty;
            if (!String.IsNullOrEmpty(dirID))
            {
                DirectoryProperties dirProp = ConfigManager.ConfigManagerInstance.GetDirectory(dirID);
                if (dirProp != null)
                {
                    directorySource = dirProp.DirectoryFileName;
                    Logic.Assert(!String.IsNullOrEmpty(directorySource), "Directory path is empty or null");
                }
            }
            return directorySource;
        }

        /// <summary>
        /// The local campus store wins, and the directory file is consulted only when the store has
        /// no profile for the network name and a directory path exists. If either step fails, a
        /// default-constructed CampusConMethod is returned, and its fields then decide the account
        /// and protocol downstream.
        /// </summary>
        private static CampusConMethod GetCampusConnectionMethod(OpenMobileNetwork omNetwork)
        {
            CampusConMethod campusConnectionMethod = new CampusConMethod();
            CampusNetworkProfile campusNetworkProfile = new CampusNetworkProfile();
            String dirSource = String.Empty;

            if (null != omNetwork && !String.IsNullOrEmpty(omNetwork.DirID))
            {
                dirSource = GetDirectorySource(omNetwork.DirID);
            }

            if (CampusNetworkConfigMgr.Instance.GetWiFiNetworkData(omNetwork.NetworkName, ref campusNetworkProfile))
            {
                if (CampusNetworkConfigMgr.Instance.GetCampusConnMethod(campusNetworkProfile.ConnectionMethod, ref campusConnectionMethod))
                {
                    CampusConfigHelper._log.Info("CampusConifgHelper.GetCampusNetworkAccount -> Local store flow.");
                }
                else
                {
                    CampusConfigHelper._log.Info("Failed to get connection method {0} from local store", campusNetworkProfile.ConnectionMethod ?? "");
                }
            }
            else if (!String.IsNullOrEmpty(dirSource) && CampusNetworkConfigMgr.Instance.GetCampusConnWiFiFromDirectory(omNetwork.NetworkName, dirSource, ref campusNetworkProfile))
            {
                if (CampusNetworkConfigMgr.Instance.GetCampusConnMethodFromDirectory(campusNetworkProfile.ConnectionMethod, dirSource, ref campusConnectionMethod))
                {
                    CampusConfigHelper._log.Info("CampusConifgHelper.GetCampusNetworkAccount -> Directory store flow.");
                }
                else
                {
                    CampusConfigHelper._log.Info("Failed to get connection method {0} from directory.", campusNetworkProfile.ConnectionMethod ?? "");
                }
            }
            return campusConnectionMethod;
        }
        /// <summary>
        /// For example, a registry value of "True" comes back as "True", is upper-cased to "TRUE",
        /// and gives true. "false", a missing value, or any other text gives false.
        /// </summary>
        public static bool UseStaticPasswordForGTC()
        {
            bool result = false;
            String setting = GetGTCStaticPasswordSetting().ToUpper();
            CampusConfigHelper._log.Verbose("UseStaticPasswordForGTC:{0}", setting);
            if (setting.Equals("TRUE"))
            {
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Returns the raw registry string only when it is TRUE or FALSE in any case. Otherwise it
        /// returns "NONE", including when the key or value is missing.
        /// </summary>
        private static string GetGTCStaticPasswordSetting()
        {
            string setting = "NONE";
            RegistryKey regKey = null;
            try
            {
                string keyName = Consts.LocalMachine_MobilityClientRegistryPath;

                regKey = Registry.LocalMachine.OpenSubKey(keyName);

                if (null != regKey)
                {
                    object uninstallRegistryValue = regKey.GetValue("UseStaticPasswordForGTC");
                    if (null != uninstallRegistryValue)
                    {
                        // A value that is not a string makes this cast throw. The exception is
                        // logged at Info level and "NONE" is returned.
                        string strVal = (string)uninstallRegistryValue;
                        if (strVal.ToUpper().Equals("TRUE"))
                        {
                            setting = strVal;
                        }
                        if (strVal.ToUpper().Equals("FALSE"))
                        {
                            setting = strVal;
                        }

                    }
                }
            }
            catch (Exception e)
            {
                _log.Info("{0}",e.Message);
            }
            finally
            {
                // Closing the key in finally releases its handle whether or not the read
                // succeeded.
                if (null != regKey) regKey.Close();
            }

            return setting;

        }
        #endregion
    }


}
