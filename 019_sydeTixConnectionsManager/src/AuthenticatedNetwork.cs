/*
 * Pairs an OpenMobileNetwork with the AuthenticationInfo chosen for it and formats that info's
 * login name. The constructor turns a null DirID into an empty one and points a WiFi network at
 * its directory file. It then picks an account: the campus 802.1x lookup, the network's own
 * account, or the master account. A clone of that account's info comes from the caller's cache
 * dictionary or from ConnectionsManagerUtil, and LoginFormat is then run over it. Because the
 * dictionary is written to, instances built with the same dictionary share lookups. Equality
 * compares network and account fields, while the hash uses the unique network id.
 */
using System;
using System.Collections.Generic;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.NetworkStructs;
using sydeTix.ConfigMgr;
using sydeTix.SensitiveDataStore;
using sydeTix.Constants;
using sydeTix.EngineConfigData;
using sydeTix.Shared.MultiUserAccount;

namespace sydeTix.ConnectionsManager
{
    public class AuthenticatedNetwork
    {
        public readonly OpenMobileNetwork OpenMobileNetwork;
        public readonly AuthenticationInfo AuthenticationInfo;
        private readonly IAppLog _log = new AppLog("", true);

        public AuthenticatedNetwork(OpenMobileNetwork om, IDictionary<String, AuthenticationInfo> authSet)
        {
            // The later IsNullOrEmpty checks then see an empty string, never null. This writes
            // back into the caller's object.
            om.DirID = om.DirID ?? String.Empty;

            if (om.Network is WiFiNetwork)
            {
                (om.Network as WiFiNetwork).DirectorySource = GetDirectorySource(om.DirID);
            }

            AuthenticationInfo = GetAuthenticationInfo(om, authSet);

            // Passing a readonly field by ref is allowed inside a constructor, which lets
            // LoginFormat update AuthenticationInfo. A formatting failure is only logged, and the
            // object is still built.
            if (!PopulateAuthInfo(om, ref AuthenticationInfo))
            {
                _log.Error("Failed to populate authentication info for network {0}", om.Network.NetworkName);
            }
            OpenMobileNetwork = om;
        }

        public override int GetHashCode()
        {
            return OpenMobileNetwork.GetUniqueNetworkId().GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            AuthenticatedNetwork n = obj as AuthenticatedNetwork;
            if (n == null)
            {
                return false;
            }
            return OpenMobileNetwork.NetworkName == n.OpenMobileNetwork.NetworkName &&
                OpenMobileNetwork.DirAuthMethod == n.OpenMobileNetwork.DirAuthMethod &&
                OpenMobileNetwork.DirSuffix == n.OpenMobileNetwork.DirSuffix &&
                OpenMobileNetwork.DirPrefix == n.OpenMobileNetwork.DirPrefix &&
                AuthenticationInfo.AuthFormat == n.AuthenticationInfo.AuthFormat &&
                AuthenticationInfo.AuthAccountName == n.AuthenticationInfo.AuthAccountName;
        }

        /// <summary>
        /// This compares the same fields as the object overload, plus DirINPR.
        /// </summary>
        public bool Equals(AuthenticatedNetwork n)
        {
            if (n == null)
            {
                return false;
            }
            return OpenMobileNetwork.NetworkName == n.OpenMobileNetwork.NetworkName &&
                OpenMobileNetwork.DirAuthMethod == n.OpenMobileNetwork.DirAuthMethod &&
                OpenMobileNetwork.DirSuffix == n.OpenMobileNetwork.DirSuffix &&
                OpenMobileNetwork.DirPrefix == n.OpenMobileNetwork.DirPrefix &&
                OpenMobileNetwork.DirINPR == n.OpenMobileNetwork.DirINPR &&
                AuthenticationInfo.AuthFormat == n.AuthenticationInfo.AuthFormat &&
                AuthenticationInfo.AuthAccountName == n.AuthenticationInfo.AuthAccountName;
        }

        /// <summary>
        /// GetAuthenticationInfo sets this during construction, using a different rule for each
        /// account branch.
        /// </summary>
        public bool IsPasswordRequired { get; private set; }

        #region Private methods
        private String GetDirectorySource(String dirID)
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

        private AuthenticationInfo GetAuthenticationInfo(
            OpenMobileNetwork om, IDictionary<String, AuthenticationInfo> authSet)
        {
            //get the masterAccountName
            String masterAccountName = MultiAccountMgr.Instance.GetMasterAccountName(true);
            String accountName = String.Empty;
            //Campus Mode.
            if (om.Network is WiFiNetwork && (om.Network as WiFiNetwork).Is8021x)
            {
                bool bIsPwdReqd = true;
                accountName = CampusConfigHelper.GetCampusNetworkAccount(om.GetUniqueNetworkId(), ref bIsPwdReqd);
                // The helper starts with this flag true and updates it by reference. Its value is
                // inverted here, so a helper result of true gives false.
                IsPasswordRequired = !bIsPwdReqd;
                String authProt = CampusConfigHelper.GetCampusAuthProtocol(om.GetUniqueNetworkId());
                (om.Network as WiFiNetwork).AccessProcedureName = authProt;
            }
            //IdM
            else if (om.MediaType == EnumMediaType.MobileData && !string.IsNullOrEmpty(om.DirID) && !string.IsNullOrEmpty(om.DirAccount))
            {
                // This branch covers mobile data that has both a directory id and an account. The
                // password flag is set further down, from the fetched info.
                accountName = om.DirAccount;
            }
            //NIM
            else if (!String.IsNullOrEmpty(om.DirAccount))
            {
                accountName = om.DirAccount;
                // For other networks that have an account, a password is required on Ethernet or
                // when the auth method starts with GI, CG or GC.
                IsPasswordRequired = IsNetworkRequiresPassword(om);
            }
            else // No account name ?! Personal network then!
            {
                // With no account name, the master account is used and no password is required.
                accountName = masterAccountName;
                IsPasswordRequired = false;
                _log.Info("IdM: Network without account name, must be a personal network. " +
                    "Network = {0}, DirectoryID = {1}", om.NetworkName, om.DirID);
            }

            AuthenticationInfo authInfo;
            // Try fetch the presaved authInfo
            if (authSet.ContainsKey(accountName))
            {
                // A clone is returned rather than the cached instance itself.
                authInfo = authSet[accountName].Clone();
            }
            else
            {
                authInfo = ConnectionsManagerUtil.GetAuthenticationInfo(accountName);
                // A miss stores a clone, or null, under the account name, so later networks with
                // the same account skip the lookup. A null result is cached too, and ContainsKey
                // finds it on the next call.
                authSet[accountName] = authInfo == null ? null : authInfo.Clone();
            }

            if (om.MediaType == EnumMediaType.MobileData && !string.IsNullOrEmpty(om.DirID) && !string.IsNullOrEmpty(om.DirAccount))
            {
                // In the mobile-data directory case, the flag mirrors whether the fetched info
                // already contains a password.
                IsPasswordRequired = (authInfo.ContainsPassword);
            }

            return authInfo;
        }

        private bool PopulateAuthInfo(OpenMobileNetwork om, ref AuthenticationInfo authInfo)
        {
            bool bResult = false;
            String logInString = String.Empty;
            // Formatting runs only when the network has a directory id or an account. Otherwise
            // the method returns false, and the constructor logs an error.
            if (!String.IsNullOrEmpty(om.DirID) || !String.IsNullOrEmpty(om.DirAccount))
            {
                LoginFormat formatter = new LoginFormat();
                _log.Info(
                    "IdM: NtwkAuthFormat = {0},  iSEEL = {1}, Usid = {2}, NtwkPrefix = {3}, CustPrefix = {4}," +
                    " Username = {5}, Cust Suffix = {6}, NtwkSuffix = {7}, AcctAuthFormat = {8}",
                    om.DirAuthFormat, om.DiriSEELEnabled, om.DirUseUsidInAuthString, om.DirPrefix, authInfo.Prefix,
                    authInfo.Username, authInfo.Domain, om.DirSuffix, authInfo.AuthFormat);

                // Combines the directory prefix, suffix and flags with the account's own fields,
                // updating authInfo by reference.
                bResult = formatter.GetLoginFormat(om.DirPrefix, om.DirSuffix, om.DiriSEELEnabled, om.DirUseUsidInAuthString,
                                                    om.DirAuthFormat, ref authInfo);
                if (bResult && authInfo.Username != null)
                {
                    logInString = authInfo.FormattedUsername;
                }
            }
            _log.Info("IdM: Formatted Login string = {0}", logInString);
            return bResult;
        }

        private bool IsSecureEthernet(OpenMobileNetwork om)
        {

            NetworkStructs.Network n = om.Network;
            if (n.MediaType != EnumMediaType.Ethernet)
            {
                return false;
            }
            
	    NetworkStructs.EthernetNetwork en = n as NetworkStructs.EthernetNetwork;
            Logic.Assert(en != null);

            return en.IsRestrictedNetwork;
        }

        private bool IsNetworkRequiresPassword(OpenMobileNetwork om)
        {
            if (om.DirAuthMethod == null)
            {
                _log.Info("bugger AuthMethod");
            }
            if (om.Network == null)
            {
                _log.Info("bugger networkd");
            }
            // For example, any Ethernet network or a DirAuthMethod of "GIS" gives true. A WiFi
            // network with a null method gives false.
            bool bRetVal = (om.MediaType == EnumMediaType.Ethernet)
                || (om.DirAuthMethod != null && (om.DirAuthMethod.StartsWith("GI")
                || om.DirAuthMethod.StartsWith("CG") || om.DirAuthMethod.StartsWith("GC")));

            return bRetVal;
        }

        #endregion

    }
}
