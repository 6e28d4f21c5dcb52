/*
 * Provides a network-management facade for Wi-Fi profiles, campus Wi-Fi networks and connection
 * methods, auto-connect policy, data-plan usage limits and user network profiles. NetworkUtility
 * implements INetworkUtility by sending Wi-Fi and campus operations to the preferred Wi-Fi
 * adapter, which it gets from the media manager singleton. It sends policy, usage and user-profile
 * calls to the ConfigManager singleton. Adapter-backed methods look up the adapter on every call
 * and turn a missing adapter, or any error code other than success, into false or a default
 * object. Usage registration is announced as an event through MobilityEngineEventDispatcher. The
 * class keeps no state besides a logger and a media manager reference, so its calls need no
 * particular order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using sydeTix.AdapterCommon;
using sydeTix.EngineDefinitions;
using sydeTix.WiFi;
using sydeTix.ConfigMgr;
using sydeTix.MobilityServiceDataAccess;
using sydeTix.Logger;
using sydeTix.MobilityServiceMediaManager;
using sydeTix.Constants;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.EventDispatchAndSink;

/// <summary>
/// This is a global header file for NetworkAPI. 
/// </summary>
namespace sydeTix.NetworkAPI
{
    /// <summary>
    /// Contract for the network facade; NetworkUtility is its implementation, and any other
    /// implementation has to keep the same bool or EnumErrorCode result style.
    /// </summary>
    public interface INetworkUtility
    {
        #region Public Methods
        /// <summary>
        /// This fn will perform merging of  localized annotation table with the clientCookie passed
        /// </summary>
        /// <param name="clientCookie"> Client Cookie with Deltas that needs to be
        /// read while performing merging of localized cookie table</param>
        /// <param name="annotationTable"> This is a localized annotation table which on return will contain
        /// the client cookie specific annotation Updates

        bool GetLocalizedAnnotations(CookieInfo clientCookie,
                                            ref Dictionary<string, AnnotationItem> annotationTable);

        /// <summary>
        /// Gets all profiles configured on the device
        /// </summary>
        /// <param name="profileList">List of network profiles configured on the device </param>
        bool GetProfiles(ref List<string> profileList);
        

        /// <summary>
        /// Gets profile details of the network profile
        /// </summary>
        /// <param name="profileName">Name of the network profile to get</param>
        NetworkProfile GetProfile(string profileName);
        /// <summary>
        /// Campus profile listing has two overloads: one fills names only, the other fills full
        /// CampusNetworkProfile objects. In NetworkUtility, both return false when the adapter
        /// reports no entries.
        /// </summary>
        bool GetCampusProfiles(ref List<string> profileList);
        bool GetCampusProfiles(ref List<CampusNetworkProfile> campusProfileList);
        CampusNetworkProfile GetCampusProfile(string profileName);

        /// <summary>
        /// Add a new profile on device.
        /// </summary>
        /// <param name="netProfile">Information about the network profile to be added on device </param>
        bool AddProfile(NetworkProfile netProfile);

        /// <summary>
        /// Modifies a network profile on device.
        /// </summary>
        /// <param name="netProfile">Network profile, should have the same name of the network profile to be modified </param>
        bool ModifyProfile(NetworkProfile netProfile);

        /// <summary>
        /// Deletes the network profile
        /// </summary>
        /// <param name="profileName">Name of the profile to be deleted</param>
        bool DeleteProfile(string profileName);
        /// <summary>
        /// Unlike DeleteProfile, which takes a name, campus deletion takes the whole profile
        /// object.
        /// </summary>
        bool DeleteCampusProfile(CampusNetworkProfile campusProfile);

        /// <summary>
        /// Gets the group policy to connect to sydeTix/Public networks automatically
        /// </summary>
        AutoConnectSettings GetAutoConnectSettings();

        /// <summary>
        /// Sets the group policy to connect to sydeTix/Public networks automatically
        /// </summary>
        /// <param name="settings">policy for enabling automatic connection to networks </param>
        bool SetAutoConnectToNetworks(AutoConnectSettings settings);

        /// <summary>
        /// Gets the group policy to show only sydeTix Prvisioned networks in wifi network list.
        /// </summary>
        bool ShowiPassNetworkOnly();

        /// <summary>
        /// Sets the group policy to show only sydeTix Prvisioned networks in wifi network list
        /// </summary>
        /// <param name="sydeTixNetworksOnly">policy to show only sydeTix Prvisioned networks in network list </param>
        bool SetShowiPassNetworksOnly(bool sydeTixNetworksOnly);

        /// <summary>
        /// Retrieves list of CampusSupportedProtocols
        /// </summary>
        List<CampusAuthProtocol> GetSupportedCampusAuthProtocolList();

        /// <summary>
        /// Retrieves list of AccountInfo for the type OuterTunnelIdentity
        /// </summary>
        bool GetOuterTunnelIdentityList(out System.Collections.Generic.List<string> accountNames, out System.Collections.Generic.List<string> outerTunnelFormats);
 
        /// <summary>
        /// Retrieves list of AccountInfo for the type InnerTunnelIdentity
        /// </summary>
        bool GetInnerTunnelIdentityList(out System.Collections.Generic.List<string> accountNames, out System.Collections.Generic.List<string> innerTunnelFormats);

        /// <summary>
        /// Keep device awake. 
        /// This API is empty.
        /// </summary>
        /// <returns></returns>
        bool KeepAlive();

        #region Campus Wifi Functions

        /// <summary>
        /// Campus connection-method operations map one-to-one onto the same-named WifiAdapter calls
        /// in NetworkUtility.
        /// </summary>
        bool GetCampusConMethods(ref List<string>campusConMethodsList);
        bool GetCampusConMethod(string campusConMethodName, ref CampusConMethod campusConMethod);
        bool AddCampusConMethod(CampusConMethod campusConMethod);
        /// <summary>
        /// Identifies the method to change by its previous name, which is passed separately from
        /// the new data.
        /// </summary>
        bool ModifyCampusConMethod(string oldConMethodName, CampusConMethod campusConMethod);
        bool DeleteCampusConMethod(string campusConMethod);
        bool ExportCampusConfigData(string exportLocation);
        /// <summary>
        /// May replace the passed campus profile through ref, and also yields a connection method.
        /// </summary>
        bool ConvertToOmCampusNetwork(ref CampusNetworkProfile campusProfile, out CampusConMethod connectionMethod);
        #endregion Campus Wifi Functions

        /// <summary>
        /// Preference and usage-limit settings are stored by ConfigManager and do not touch the
        /// adapter.
        /// </summary>
        bool SetMBNetworkPreferred(bool preferMBNetwork);
        bool IsMBNetworkPreferred();

        bool UpdateUserUsageLimits(List<UserUsageAlert> userUsageAlerts);
        bool GetUserUsageLimits(out List<UserUsageAlert> userUsageAlerts);
        /// <summary>
        /// In NetworkUtility these two only raise a registration event with a true or false flag,
        /// and they always report success.
        /// </summary>
        bool UsageUpdateRegistered();
        bool UsageUpdateUnRegistered();


        #region user NP section

        /// <summary>
        /// User network profile calls return ConfigManager's EnumErrorCode unchanged instead of
        /// collapsing it to bool.
        /// </summary>
        bool IsUserNtwkProfsEnabled();

        bool GetUserNtwkProfNames(out List<string> userNPs);
        EnumErrorCode GetUserNtwkProf(string npName, out UserNtwkProf userNP);
        EnumErrorCode AddUserNtwkProf(UserNtwkProf userNP);
        EnumErrorCode ModifyUserNtwkProf(string name, UserNtwkProf userNP);
        EnumErrorCode DeleteUserNtwkProf(string npName);
        EnumErrorCode GetNtwkProfForNetwork(string networkName, EnumMediaType media, out string npName);

        /// <summary>
        /// Rules are set and deleted by passing the whole NtwkProfRule object.
        /// </summary>
        EnumErrorCode SetNtwkProfRule(NtwkProfRule rule);
        EnumErrorCode DeleteNtwkProfRule(NtwkProfRule rule);
        EnumErrorCode GetUserNtwkProfRules(out List<NtwkProfRule> userRules);
        #endregion
        #endregion
    }

    /// <summary>
    /// Stateless facade: every call resolves its backend (the adapter or ConfigManager) at call
    /// time.
    /// </summary>
    public class NetworkUtility : INetworkUtility
    {
        #region private data
        /// <summary>
        /// Each log line this class writes carries this prefix.
        /// </summary>
        private readonly IAppLog _log = new AppLog("`NetworkAPI: ", true);
        /// <summary>
        /// The media manager instance is captured once per NetworkUtility, but the adapter is still
        /// chosen fresh on every call.
        /// </summary>
        private readonly IMSMediaManager _msMediaManager = MSMediaManager.GetInstance;
        #endregion

        #region Class
        /// <summary>
        /// Nothing to set up here; both fields get their values from field initializers.
        /// </summary>
        public NetworkUtility()
        {
        }
        #endregion
     
        #region public api interface

        #region Annotation When Localized
        
        /// <summary>
        /// This fn will perform merging of  localized annotation table with the clientCookie passed
        /// </summary>
        /// <param name="clientCookie"> Client Cookie with Deltas that needs to be
        /// read while performing merging of localized cookie table</param>
        /// <param name="annotationTable"> This is a localized annotation table which on return will contain
        /// the client cookie specific annotation Updates
        public bool GetLocalizedAnnotations( CookieInfo clientCookie, 
                                                        ref Dictionary<string,AnnotationItem> annotationTable)
        {
            // The using block disposes the store even when the merge throws.
            using ( var annotationStore = new AnnotationStore() )
            {
                annotationStore.GetLocalizedAnnotations(clientCookie, ref annotationTable);
            }
            // Returns true whenever the merge finishes without an exception.
            return true;
        }
        
        #endregion Annotation when localized

        #region WiFi network
        
        /// <summary>
        /// Returns null when the media manager has no preferred Wi-Fi adapter, or when the adapter
        /// it returns is not a WifiAdapter, because the "as" cast yields null. Every caller checks
        /// for null before using the result.
        /// </summary>
        private WifiAdapter GetWiFiAdapter()
        {
            GenericAdapter adapter;
            if (!_msMediaManager.GetPreferredAdapterByMedia(EnumMediaType.WiFi, out adapter)) return null;

            return adapter as WifiAdapter;
        }
        
        /// <summary>
        /// Joins the items with "; " for a single log entry. For example, ["Home", "Office"] logs
        /// "label : Home; Office", and an empty sequence logs the label followed by nothing.
        /// </summary>
        private void LogList(string label, System.Collections.Generic.IEnumerable<string> items)
        {
            var msg = new StringBuilder();
            foreach (var item in items)
            {
                // The length check adds the separator only between items, never before the first
                // one.
                if (msg.Length > 0)
                    msg.Append("; ");
                msg.Append(item);
            }
            _log.Info("{0} : {1}", label, msg);
        }
        
        /// <summary>
        /// With no adapter, the caller's list is left untouched and false is returned.
        /// </summary>
        public bool GetProfiles(ref System.Collections.Generic.List<string> profileList)
        {
            var retVal = false;

            var wifiAdapter = GetWiFiAdapter();
            if (wifiAdapter != null)
            {
                _log.Info("Selected Adapter is {0}({1})", 
                          wifiAdapter.DeviceInfo.Description, wifiAdapter.DeviceInfo.Id);
                
                // The caller's list is replaced by a new one before the adapter fills it, so any
                // entries passed in are discarded.
                profileList = new List<string>();
                // The count is checked only after the adapter succeeds. An empty but successful
                // result therefore also yields false, so callers cannot tell "no profiles" apart
                // from a failure.
                retVal = (EnumErrorCode.ERROR_SUCCESS == wifiAdapter.GetProfiles(ref profileList) &&
                          profileList.Count > 0);
                if (retVal)
                    LogList("Profile List", profileList);
            }

            return retVal;
        }

        /// <summary>
        /// With no adapter, the caller gets a newly constructed NetworkProfile instead of null.
        /// After a failed lookup, it gets whatever the adapter left in the ref. Either way, success
        /// has to be judged from the profile's contents.
        /// </summary>
        public NetworkProfile GetProfile(string profileName)
        {
            var perProfile = new NetworkProfile();

            var wifiAdapter = GetWiFiAdapter();
            if (wifiAdapter != null &&
                wifiAdapter.GetProfile(profileName, ref perProfile) == EnumErrorCode.ERROR_SUCCESS)
            {
                 // Details are logged only for a successful lookup.
                 _log.Info("Profile details for {0}: SSID = {1},Security Type = {2},Encryption Type = {3},NonBroadcast = {4},AutoConnect = {5}",
                          profileName, 
                          perProfile.SSID, perProfile.SecurityType, perProfile.EncryptionType, perProfile.NonBroadcast, perProfile.AutoConnect);
            }
            return perProfile;
        }

        /// <summary>
        /// Writes through the adapter's SetProfile; modifying a profile goes through this same
        /// call.
        /// </summary>
        public bool AddProfile(NetworkProfile perProfile)
        {
            var wifiAdapter = GetWiFiAdapter();
            return (wifiAdapter != null &&
                    (wifiAdapter.SetProfile(perProfile) == EnumErrorCode.ERROR_SUCCESS));
        }

        /// <summary>
        /// Adding and modifying share one write path, so the profile passed in must carry the name
        /// of the profile being modified.
        /// </summary>
        public bool ModifyProfile(NetworkProfile perProfile)
        {
            // The result of AddProfile is returned, so this method reports false when no adapter
            // is found or the profile is not written.
            return AddProfile(perProfile);
        }

        public bool DeleteProfile(string profileName)
        {
            WifiAdapter wifiAdapter = GetWiFiAdapter();
            return (wifiAdapter != null && 
                    (wifiAdapter.DeleteProfile(profileName) == EnumErrorCode.ERROR_SUCCESS));
        }

        public AutoConnectSettings GetAutoConnectSettings()
        {
            var cSettings = new AutoConnectSettings();
            // The settings come straight from ConfigManager, not from the adapter.
            return ConfigManager.ConfigManagerInstance.GetAutoConnectToNetworks();
        }

        public bool SetAutoConnectToNetworks(AutoConnectSettings cSettings)
        {
            return ConfigManager.ConfigManagerInstance.SetAutoConnectToNetworks(cSettings);
        }

        public bool ShowiPassNetworkOnly()
        {
            // Reads the stored policy. The name keeps the interface's spelling, so callers must
            // use it as written.
            return ConfigManager.ConfigManagerInstance.ShowiPassNetworksOnly();
        }

        public bool SetShowiPassNetworksOnly(bool sydeTixNetworksOnly)
        {
            return ConfigManager.ConfigManagerInstance.SetShowiPassNetworksOnly(sydeTixNetworksOnly);
        }

        /// <summary>
        /// Performs no work and reports success unconditionally.
        /// </summary>
        public bool KeepAlive()
        {
            return true;
        }

        #region Campus Wifi Functions

        /// <summary>
        /// AddCampusProfile and ModifyCampusProfile are public but not part of INetworkUtility, so
        /// callers can reach them only through the NetworkUtility type.
        /// </summary>
        public bool AddCampusProfile(CampusNetworkProfile perProfile)
        {
            var wifiAdapter = GetWiFiAdapter();
            return (wifiAdapter != null &&
                    (wifiAdapter.AddCampusWiFiNetwork(perProfile) == EnumErrorCode.ERROR_SUCCESS));
        }

        public bool ModifyCampusProfile(CampusNetworkProfile perProfile)
        {
            var wifiAdapter = GetWiFiAdapter();
            return (wifiAdapter != null &&
                    (wifiAdapter.ModifyCampusWiFiNetwork(perProfile) == EnumErrorCode.ERROR_SUCCESS));
        }

        /// <summary>
        /// Follows the same pattern as GetProfiles: the list is replaced only when an adapter
        /// exists, and false covers both failure and an empty result.
        /// </summary>
        public bool GetCampusProfiles(ref List<string> profileList)
        {
            var retVal = false;

            var wifiAdapter = GetWiFiAdapter();
            if (wifiAdapter != null)
            {
                _log.Info("Selected Adapter is {0}({1})",
                wifiAdapter.DeviceInfo.Description, wifiAdapter.DeviceInfo.Id);

                profileList = new List<string>();
                retVal = (EnumErrorCode.ERROR_SUCCESS == wifiAdapter.GetCampusWiFiNetworks(ref profileList) &&
                            profileList.Count > 0);
                if (retVal)
                    LogList("Campus Profile List", profileList);
            }
            return retVal;
        }

        /// <summary>
        /// Same as the name-list overload, except that the resulting profiles are not logged.
        /// </summary>
        public bool GetCampusProfiles(ref List<CampusNetworkProfile> campusProfileList)
        {
            var retVal = false;

            var wifiAdapter = GetWiFiAdapter();
            if (wifiAdapter != null)
            {
                _log.Info("Selected Adapter is {0}({1})",
                wifiAdapter.DeviceInfo.Description, wifiAdapter.DeviceInfo.Id);

                campusProfileList = new List<CampusNetworkProfile>();
                retVal = (EnumErrorCode.ERROR_SUCCESS == wifiAdapter.GetCampusWiFiNetworks(ref campusProfileList) &&
                            campusProfileList.Count > 0);

            }
            return retVal;
        }

        /// <summary>
        /// Follows the same rules as GetProfile: a fresh default object when there is no adapter,
        /// and the adapter-filled object otherwise, whether or not the lookup succeeded.
        /// </summary>
        public CampusNetworkProfile GetCampusProfile(string profileName)
        {
            var campusProfile = new CampusNetworkProfile();
            var wifiAdapter = GetWiFiAdapter();
            if (wifiAdapter != null &&
                wifiAdapter.GetCampusWiFiNetwork(profileName, ref campusProfile) == EnumErrorCode.ERROR_SUCCESS)
            {
                _log.Info("Profile details for {0}: SSID = {1},Security Type = {2},Encryption Type = {3},NonBroadcast = {4},AutoConnect = {5}",
                          profileName,
                          campusProfile.SSID, campusProfile.SecurityType, campusProfile.EncryptionType, campusProfile.NonBroadcast, campusProfile.AutoConnect);
            }
            return campusProfile;
        }

        public bool AddCampusConMethod(CampusConMethod campusConMethod)
        {
            var wifiAdapter = GetWiFiAdapter();
            return (wifiAdapter != null &&
                    (wifiAdapter.AddCampusConMethod(campusConMethod) == EnumErrorCode.ERROR_SUCCESS));
        }

        /// <summary>
        /// The old name and the new data are both handed to the adapter, which does the matching.
        /// </summary>
        public bool ModifyCampusConMethod(string oldConMethodName, CampusConMethod campusConMethod)
        {
            var wifiAdapter = GetWiFiAdapter();
            return (wifiAdapter != null &&
                    (wifiAdapter.ModifyCampusConMethod(oldConMethodName, campusConMethod) == EnumErrorCode.ERROR_SUCCESS));
        }

        public bool DeleteCampusProfile(CampusNetworkProfile campusProfile)
        {
            var wifiAdapter = GetWiFiAdapter();
            return (wifiAdapter != null &&
                    (wifiAdapter.DeleteCampusWiFiNetwork(campusProfile) == EnumErrorCode.ERROR_SUCCESS));
        }

        /// <summary>
        /// The list is replaced only when an adapter is found. Success requires both a success code
        /// from the adapter and at least one method.
        /// </summary>
        public bool GetCampusConMethods(ref List<string> campusConMethodsList)
        {
            var retVal = false;

            var wifiAdapter = GetWiFiAdapter();
            if (wifiAdapter != null)
            {
                _log.Info("Selected Adapter is {0}({1})",
                          wifiAdapter.DeviceInfo.Description, wifiAdapter.DeviceInfo.Id);

                campusConMethodsList = new List<string>();
                retVal = (EnumErrorCode.ERROR_SUCCESS == wifiAdapter.GetCampusConMethods(ref campusConMethodsList) &&
                            campusConMethodsList.Count > 0);
                if (retVal)
                    LogList("ConnectionMethods List", campusConMethodsList);
            }
            return retVal;
        }

        /// <summary>
        /// With no adapter, the caller's ref value is left as it was.
        /// </summary>
        public bool GetCampusConMethod(string campusConMethodName, ref CampusConMethod campusConMethod)
        {
            var wifiAdapter = GetWiFiAdapter();
            return (wifiAdapter != null && 
                    wifiAdapter.GetCampusConMethod(campusConMethodName, ref campusConMethod) == EnumErrorCode.ERROR_SUCCESS);
        }

        public bool DeleteCampusConMethod(string campusConMethod)
        {
            var wifiAdapter = GetWiFiAdapter();
            return (wifiAdapter != null &&
                    (wifiAdapter.DeleteCampusConMethod(campusConMethod) == EnumErrorCode.ERROR_SUCCESS));
        }

        /// <summary>
        /// Returns the protocol elements the adapter offers, keeping only those whose Name appears
        /// in ConfigManager's supported list. For example, if the adapter offers PEAP, TTLS and TLS
        /// and the configuration lists PEAP and TLS, the result is PEAP and TLS in the adapter's
        /// order. With no adapter, the result is an empty list.
        /// </summary>
        public List<CampusAuthProtocol> GetSupportedCampusAuthProtocolList()
        {
            var campusAuthProtocolList = new List<CampusAuthProtocol>();

            var wifiAdapter = GetWiFiAdapter();
            if (wifiAdapter != null)
            {
                var supportedProtocolList = ConfigManager.ConfigManagerInstance.GetCampusWiFiAuthProtocolList();
                campusAuthProtocolList.AddRange(wifiAdapter.GetAuthProtocolElementsList().
                                                 Where(o => supportedProtocolList.Contains(o.Name)) );
            }

            return campusAuthProtocolList;
        }

        /// <summary>
        /// Collects the names of accounts owned by ADMIN. It returns an empty list, never null,
        /// when the account manager returns null or no accounts.
        /// </summary>
        private List<string >GetAdminAccountNames()
        {
            var accountNames = new List<string>();
            
            var accountList =  MultiAccountMgr.Instance.GetAccounts(ENUMACCOUNTOWNER.ADMIN);
            if (accountList != null && accountList.Count > 0)
                accountNames.AddRange( accountList.Select(o => o.m_AccountName));
     
            return accountNames;
        }

        /// <summary>
        /// Always succeeds. The account names come from the admin account list, and the only
        /// offered format is "Username@Domain".
        /// </summary>
        public bool GetOuterTunnelIdentityList(out List<string> accountNames, out List<string> outerTunnelFormats)
        {
            accountNames = GetAdminAccountNames();
            outerTunnelFormats = new List<string> { "Username@Domain" };
            return true;
        }

        /// <summary>
        /// Produces the same values as GetOuterTunnelIdentityList: the admin account names and a
        /// single "Username@Domain" format.
        /// </summary>
        public bool GetInnerTunnelIdentityList(out List<string> accountNames, out List<string> innerTunnelFormats)
        {
            accountNames = GetAdminAccountNames();
            innerTunnelFormats = new List<string> { "Username@Domain" };
            return true;
        }

        /// <summary>
        /// Export succeeds only when an adapter exists and reports success for the given location.
        /// </summary>
        public bool ExportCampusConfigData(string exportLocation)
        {
            var wifiAdapter = GetWiFiAdapter();
            return (wifiAdapter != null &&
                wifiAdapter.ExportCampusConfigData(exportLocation) == EnumErrorCode.ERROR_SUCCESS);
        }

        public bool ConvertToOmCampusNetwork(ref CampusNetworkProfile campusProfile, out CampusConMethod connectionMethod)
        {
            var wifiAdapter = GetWiFiAdapter();
            // The out parameter must be assigned on every path. When there is no adapter, the
            // short-circuit skips the adapter call, and this null is what the caller receives.
            connectionMethod = null;
            return (wifiAdapter != null &&
                    wifiAdapter.ConvertToOmCampusNetwork(ref campusProfile, out connectionMethod) == EnumErrorCode.ERROR_SUCCESS);
        }

        #endregion Campus Wifi Functions

        #endregion WiFi network
        #region Data Plan Management

        public bool SetMBNetworkPreferred(bool preferMBNetwork)
        {
            // Pure pass-through to ConfigManager; no adapter is involved.
            return ConfigManager.ConfigManagerInstance.SetMBNetworkPreferred(preferMBNetwork);
        }
        public bool IsMBNetworkPreferred()
        {
            return ConfigManager.ConfigManagerInstance.IsMBNetworkPreferred();
        }


        public bool UpdateUserUsageLimits(List<UserUsageAlert> userUsageAlerts)
        {
            // The list is handed to ConfigManager as given, and the result is its bool.
            return ConfigManager.ConfigManagerInstance.UpdateUserUsageLimits(userUsageAlerts);
        }
        public bool GetUserUsageLimits(out List<UserUsageAlert> userUsageAlerts)
        {
            // Whatever ConfigManager assigns to the out list, including null, reaches the caller
            // unchanged.
            return ConfigManager.ConfigManagerInstance.GetUserUsageLimits(out userUsageAlerts);
        }

        public bool UsageUpdateRegistered()
        {
            // Announces the registration with flag true and returns true without waiting for any
            // handler.
            MobilityEngineEventDispatcher.DispatchEvent(new UsageMeterRegEventArg(true));
            return true;
        }

        public bool UsageUpdateUnRegistered()
        {
            // Mirrors UsageUpdateRegistered, with flag false.
            MobilityEngineEventDispatcher.DispatchEvent(new UsageMeterRegEventArg(false));
            return true;
        }

        #endregion  Data Plan Management

        #region user plans
        /// <summary>
        /// This and the following user-profile methods forward to ConfigManager and return its
        /// result unchanged.
        /// </summary>
        public bool IsUserNtwkProfsEnabled()
        {
            return ConfigManager.ConfigManagerInstance.IsUserNtwkProfsEnabled();
        }

        public bool GetUserNtwkProfNames(out List<string> userNPs)
        {
            return ConfigManager.ConfigManagerInstance.GetUserNtwkProfNames(out userNPs);
        }

        public EnumErrorCode GetUserNtwkProf(string npName, out UserNtwkProf userNP)
        {
            // Maps to ConfigManager's by-name lookup.
            return ConfigManager.ConfigManagerInstance.GetUserNtwkProfByName(npName, out userNP);
        }

        public EnumErrorCode AddUserNtwkProf(UserNtwkProf userNP)
        {
            return ConfigManager.ConfigManagerInstance.AddUserNtwkProf(userNP);
        }

        public EnumErrorCode ModifyUserNtwkProf(string name, UserNtwkProf prof)
        {
            // The profile is located by the separate name argument, not by the object passed in.
            return ConfigManager.ConfigManagerInstance.ModifyUserNtwkProf(name, prof);
        }

        public EnumErrorCode DeleteUserNtwkProf(string npName)
        {
            return ConfigManager.ConfigManagerInstance.DeleteUserNtwkProf(npName);
        }

        public EnumErrorCode GetNtwkProfForNetwork(string networkName, EnumMediaType media,
                                                   out string npName)
        {
            // Resolves which profile name applies to a network on the given media type. The out
            // name is whatever ConfigManager assigns.
            return ConfigManager.ConfigManagerInstance.GetNtwkProfForNetwork(networkName, media, out npName);
        }

        public EnumErrorCode SetNtwkProfRule(NtwkProfRule rule)
        {
            return ConfigManager.ConfigManagerInstance.SetNtwkProfRule(rule);
        }

        public EnumErrorCode DeleteNtwkProfRule(NtwkProfRule rule)
        {
            return ConfigManager.ConfigManagerInstance.DeleteNtwkProfRule(rule);
        }

        public EnumErrorCode GetUserNtwkProfRules(out List<NtwkProfRule> userRules)
        {
            // The rule list comes from ConfigManager and carries its error code unchanged.
            return ConfigManager.ConfigManagerInstance.GetUserNtwkProfRules(out userRules);
        }

        #endregion
        #endregion
    }
}
