/*
 * Builds one process-wide ConfigManager in the static constructor. It loads the active profile,
 * the engine configuration, the per-user and common user-preference stores and the client
 * preference store, then answers queries against them. Initialize opens these stores in a fixed
 * order. CreateEngineStore then deserializes every mapped engine item into _engineStore, rebuilds
 * the directory and policy dictionaries and publishes bus variables. Nearly every getter reads
 * through GetEngineStoreItem, which returns null until _isInitialized is set, so calls made before
 * a successful load get defaults. User-preference reads and writes use the per-user store when it
 * exists and the common store otherwise; SENS logon and logoff events recreate or drop the
 * per-user store. Admin, user and network-profile policies are merged, and overlapping usage
 * limits are settled by ComparePolicy.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using sydeTix.AcaUtils;
using sydeTix.AmIOn;
using sydeTix.BasicStructs;
using sydeTix.ConfigMgr.BrownList;
using sydeTix.ConfigMgr.NPCfg;
using sydeTix.Constants;
using sydeTix.DataStoreHelpers;
using sydeTix.EngineConfigData;
using sydeTix.EngineDefinitions;
using sydeTix.EPcmdHelper;
using sydeTix.Localizer;
using sydeTix.Logger;
using sydeTix.MB;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.SENSWrapper;
using sydeTix.SystemSettingsHelper;
using sydeTix.galroLor;
using Microsoft.Win32;
using EnumSessionChangeReason = sydeTix.SENSWrapper.EnumSessionChangeReason;
using SENS = sydeTix.SENSWrapper.SENS;
using SessionChangeDelegate = sydeTix.SENSWrapper.SessionChangeDelegate;
using System;
using System.Collections.Generic;
using sydeTix.EventDispatchAndSink;
using System.Net;

namespace sydeTix.ConfigMgr
{
    /// <summary>
    ///     Manages the configuration of the ECS client.
    /// </summary>
    public class ConfigManager
    {
        #region Fields

        /// <summary>
        /// Source of admin and user policies. Initialize calls its Initialize; GetAllUniquePolicies
        /// and ReloadEngineStore call ReInitialize so the lists match the files currently on disk.
        /// </summary>
        private readonly PolicyManager _policyManager = new PolicyManager();
        private readonly UsageLimitsHelper _usageLimitsHelper = new UsageLimitsHelper();
        private readonly NotificationsHelper _notificationsHelper = new NotificationsHelper();
        //Contains helper to access NP data from ConfigManager.
        private readonly sydeTix.ConfigMgr.NPCfg.ConfigHelper _npCfgHelper = new ConfigHelper();
        /// <summary>
        /// Keyed by integer priority and filled only by ReloadPolicyDictionary. SortedList
        /// enumerates in ascending key order, so the lowest-priority policy comes first in
        /// IsValidPolicyFile and GetAllPolicyVersions. Add throws on a duplicate key.
        /// </summary>
        SortedPolicyList _policyDictionary = new SortedPolicyList();

        // <summary>
        // containing thresholds for all/any configured media
        // </summary>
        private ThresholdPolicies _thresholdPolicies;

        // <summary>
        // flag indicating shared object is in use
        // </summary>
        private readonly object _thresholdPolicyInUse = new object();

        /// <summary>
        /// Every log line from this class carries the "ConfigMgr:" prefix.
        /// </summary>
        private readonly IAppLog _log = new AppLog("ConfigMgr:", true);
        /// <summary>
        /// Owns config-update downloads and callbacks; the update, activation and subscription
        /// members of this class forward to it.
        /// </summary>
        private readonly ConfigUpdateHelper _configUpdateHelper = new ConfigUpdateHelper();

        /// <summary>
        /// File name of the profile's own policy. ReloadPolicyDictionary always appends it at
        /// priority 101, above every listed policy. GetAllPolicyVersions leaves it out of the
        /// policyid bus value.
        /// </summary>
        public const string ProfileCMPolicyFileName = "CMPolicy.xml";

        /// <summary>
        /// Names of the engine data store and of the map store that says how to load it.
        /// CreateEngineStore reads both.
        /// </summary>
        private const string engineStoreName = "EngineConfig";
        private const string engineConfigMap = "EngineMap";
        /// <summary>
        /// XPaths inside the engine map: one holds the name of the assembly that defines the config
        /// classes, the other lists every ConfigItem to load.
        /// </summary>
        private const string keyEngineConfigMapAssemblyName = "EngineMap/Assembly";
        private const string keyEngineConfigMapConfigItemsConfigItem = "EngineMap/ConfigItems/ConfigItem";

        /// <summary>
        /// The profile store is opened read-only. Its "Profile" element is deserialized by
        /// GetProfileProperties.
        /// </summary>
        private const string profileStoreName = "ProfileConfig";
        private const string keyProfile = "Profile";

        /// <summary>
        /// Per-user and machine-wide (common) user preference stores. Preference helpers use the
        /// per-user store when it is open and the common store otherwise.
        /// </summary>
        private const string userprefStoreName = "EngineUserPrefConfig";
        private const string userprefCommonStoreName = "EngineCommonUserPrefConfig";
        private const string clientpreferenceStoreName = "ClientPreferenceStore";

        /// <summary>
        /// Store names for the bundled ServerConfig.xml and ProfileConfig.xml that
        /// LoadBundledConfigXmls reads through ReadConfigXml.
        /// </summary>
        private const string serverConfigStoreName = "ServerConfig";
        private const string profileConfigStoreName = "ProfileUrlConfig";

        /// <summary>
        /// Unit factors for thresholds: a BytesLimit in megabytes is multiplied by 1024*1024, so
        /// "5" becomes 5,242,880 bytes; a TimeLimit in seconds is multiplied by 1000, so "30"
        /// becomes 30000 ms.
        /// </summary>
        private const long KILOBYTES_IN_MB = 1024L;
        private const long BYTES_IN_KB = 1024L;
        private const long MILLISECONDS_IN_SECOND = 1000L;

        /// <summary>
        /// Inner XML of a PreferredAdapters/Media node. {0} is the adapter id's string form and {1}
        /// the description; neither is escaped.
        /// </summary>
        private const string keyUserProfileDeviceInnerXml = "  <DeviceId>{0}</DeviceId> <Description>{1}</Description>";
        /// <summary>
        /// Media record selected by its type attribute, for example type="WiFi" once formatted.
        /// SetActiveAdapter updates it, or creates it under PreferredAdapters when the update
        /// fails.
        /// </summary>
        private const string keyUserProfileAdapterNode = "EngineUserPref/PreferredAdapters/Media [@type=\"{0}\"]";
        private const string keyUserProfileNewAdapterNode = "EngineUserPref/PreferredAdapters";
        private const string keyUserProfileNewDeviceElementName = "Media";
        private const string keyUserProfileAvailableNetworksAdapter = "EngineUserPref/PreferredAdapters/Media [@type=\"{0}\"]/DeviceId";

        /// <summary>
        /// Auto-connect flags hold bool.ToString() text ("True"/"False") when editable and an empty
        /// string when not; GetAutoConnectToNetworks treats empty as unset.
        /// </summary>
        private const string userPrefAutoConnectToWifiEnabled = "EngineUserPref/Networks/AutoConnect/WIFI/ConnectToWiFiEnabled";
        private const string userPrefAutoConnectToWifiEdit = "EngineUserPref/Networks/AutoConnect/WIFI/AllowToEdit";
        private const string userPrefAutoConnectToMBEnabled = "EngineUserPref/Networks/AutoConnect/MobileData/ConnectToMBEnabled";
        private const string userPrefAutoConnectToMBEdit = "EngineUserPref/Networks/AutoConnect/MobileData/AllowToEdit";
        private const string userPrefWiFiPreferred = "EngineUserPref/Networks/AutoConnect/WiFiPreferredOverMB";

        /// <summary>
        /// {0} receives a bool, which string.Format writes as "True" or "False"; {1} is the
        /// encrypted PIN, or empty when cleared.
        /// </summary>
        private const string keyUserProfileSimPinRecordInnerXml = "  <IsPINSaved>{0}</IsPINSaved> <PIN>{1}</PIN>";
        /// <summary>
        /// Each SIM PIN record is keyed by an IMEI attribute, so one user store can hold PINs for
        /// several modems.
        /// </summary>
        private const string keyUserProfileSimPinRecordNode = "EngineUserPref/SIMPINSettings/SimPinRecord [@IMEI=\"{0}\"]";
        private const string keyUserProfileNewSIMPINSettingsNode = "EngineUserPref/SIMPINSettings";
        private const string keyUserProfileNewSimPinRecordElementName = "SimPinRecord";
        private const string keyUserProfileIsPINSaved = "EngineUserPref/SIMPINSettings/SimPinRecord [@IMEI=\"{0}\"]/IsPINSaved";
        private const string keyUserProfilePIN = "EngineUserPref/SIMPINSettings/SimPinRecord [@IMEI=\"{0}\"]/PIN";

        /// <summary>
        /// Parent node and element name used when SetMBNetworkPreferred has to create
        /// ShowMBPreferred because it is absent.
        /// </summary>
        private const string SHOW_MB_PREFERRED_PARENT_NODE = "EngineUserPref/Networks";
        private const string keyShowMBPreferredNode = "ShowMBPreferred";
        /// <summary>
        /// Holds "yes" or "no"; readers trim, lower-case and compare against "yes".
        /// </summary>
        private const string NETWORKS_SHOW_SYDETIX_ONLY = "EngineUserPref/Networks/ShowiPassOnly";
        private const string NETWORKS_SHOW_MB_PREFERRED = "EngineUserPref/Networks/ShowMBPreferred";

        /// <summary>
        /// APN records live under APNConfiguration, one APN element per NetworkNumber attribute.
        /// </summary>
        private const string APN_MAIN_NODE = "EngineUserPref/APNConfiguration";
        private const string APN_KEY_NODE = "APN";
        private const string APN_MAIN_KEY_NODE = "EngineUserPref/APNConfiguration/APN";
        private const string APN_RECORD_NODE = "EngineUserPref/APNConfiguration/APN [@NetworkNumber=\"{0}\"]";
        /// <summary>
        /// Main APN fields in the order SetUserDefinedAPNInfo writes them; optional DNS and IP
        /// fragments follow, then APN_RECORD_CLOSING_INNER_XML.
        /// </summary>
        private const string APN_RECORD_INNER_XML = " <AccessPointName>{0}</AccessPointName> <DialNumber>{1}</DialNumber> <Domain>{2}</Domain> <UserName>{3}</UserName> <Password>{4}</Password> <NetworkName>{5}</NetworkName> <QOSLevel>{6}</QOSLevel>";
        /// <summary>
        /// Closing fields, appended after any optional DNS and IP fragments so they end the record.
        /// </summary>
        private const string APN_RECORD_CLOSING_INNER_XML = "<PDPType>{0}</PDPType><AuthType>{1}</AuthType><UseSydeTixCredentials>{2}</UseSydeTixCredentials>";
        private const string APN_INNER_XML_IPADDRESS = " <IpAddress>{0}</IpAddress> ";
        private const string APN_INNER_XML_QoSLevel = " <QOSLevel>{0}</QOSLevel> ";
        private const string APN_INNER_XML_DNS1 = "<DNS1>{0}</DNS1> ";
        private const string APN_INNER_XML_DNS2 = "<DNS2>{0}</DNS2> ";
        /// <summary>
        /// Default file name used by import and export when no file name, or only a directory, is
        /// given.
        /// </summary>
        private const string DEFAULT_APN_EXPORT_FILE = "ApnConfigurationExport.xml";
        /// <summary>
        /// Temporary store name registered during ImportUserDefinedApnInfo and removed once the
        /// file has been processed.
        /// </summary>
        private const string APN_CONFIG_MAP_STORE_NAME = "apnConfigMapStore";
        /// <summary>
        /// XPath into an exported file. Its root is APNConfiguration because export writes the
        /// outer XML of that node.
        /// </summary>
        private const string APN_EXPORT_FILE_KEY = "APNConfiguration/APN";

        /// <summary>
        /// The shared connection profile is stored as one node whose inner XML is rewritten whole
        /// on each save; the key is encrypted before it is stored.
        /// </summary>
        private const string SHAREDCONNECTION_MAIN_NODE = "EngineUserPref/SharedConnectionProfile";
        private const string SHAREDCONNECTION_RECORD_INNER_XML = " <SSID>{0}</SSID> <SecurityType>{1}</SecurityType> <Key>{2}</Key>";
        private const string keySCSsid = "EngineUserPref/SharedConnectionProfile/SSID";
        private const string keySCSecurityType = "EngineUserPref/SharedConnectionProfile/SecurityType";
        private const string keySCNetworkKey = "EngineUserPref/SharedConnectionProfile/Key";

        /// <summary>
        /// "Yes"/"No" in the common store; read by HasUserEnabledClientRunOnStartup and the
        /// "user_option" client mode.
        /// </summary>
        private const string KEY_USERPREF_ALWAYSRUN_PATH = "EngineUserPref/MiscSettings/AlwaysRunEnabled";

        /// <summary>
        /// The RTN node's inner XML is replaced whole, holding only the encrypted symmetric key.
        /// </summary>
        private const string KEY_USERPREF_RTN_NODE = "EngineUserPref/RTN";
        private const string KEY_USERPREF_RTN_SYMMETRICKEY = "EngineUserPref/RTN/SymmetricKey";
        private const string KEY_USERPREF_RTN_SYMMETRICKEY_inner_xml = "<SymmetricKey>{0}</SymmetricKey>";

        /// <summary>
        /// Two layouts for mobile-data preferences: the older single-device MobileData paths and
        /// the MobileDataEx paths keyed by device Id. Readers try the per-device path first and
        /// fall back to the older one.
        /// </summary>
        private const string MOBILEDATA_MAIN_NODE = "EngineUserPref/MobileData";
        private const string MOBILEDATA_MAIN_NODE_EX = "EngineUserPref/MobileDataEx";
        private const string MOBILEDATA_EX_key = "MobileDataEx";
        private const string MOBILEDATA_MAIN_DEVICE_key = "Device";
        private const string MOBILEDATA_MAIN_DEVICE_NODE_EX = "EngineUserPref/MobileDataEx/Device [@Id=\"{0}\"]";
        private const string MOBILEDATA_BAND_PREFERENCE_KEY_NODE = "Band";
        private const string MOBILEDATA_BAND_PREFERENCE = "EngineUserPref/MobileData/Band";
        private const string MOBILEDATA_BAND_PREFERENCE_EX = "EngineUserPref/MobileDataEx/Device [@Id=\"{0}\"]/Band";
        private const string MOBILEDATA_BEARER_PREFERENCE_KEY_NODE = "Bearer";
        private const string MOBILEDATA_BEARER_PREFERENCE = "EngineUserPref/MobileData/Bearer";
        private const string MOBILEDATA_BEARER_PREFERENCE_EX = "EngineUserPref/MobileDataEx/Device [@Id=\"{0}\"]/Bearer";
        private const string MOBILEDATA_MBRADIO_PREFERENCE_KEY_NODE = "MBRadio";
        private const string MOBILEDATA_RADIO_PREFERENCE = "EngineUserPref/MobileData/MBRadio";
        private const string MOBILEDATA_RADIO_PREFERENCE_EX = "EngineUserPref/MobileDataEx/Device [@Id=\"{0}\"]/MBRadio";
        private const string MOBILEDATA_NETWORKMODE_KEY_NODE = "NetworkMode";
        private const string MOBILEDATA_NETWORKMODE = "EngineUserPref/MobileData/NetworkMode";
        private const string MOBILEDATA_NETWORKMODE_EX = "EngineUserPref/MobileDataEx/Device [@Id=\"{0}\"]/NetworkMode";
        private const string MOBILEDATA_NETWORKMODE_SCANPREFERENCE = "EngineUserPref/MobileData/NetworkMode/Type";
        private const string MOBILEDATA_NETWORKMODE_SCANPREFERENCE_EX = "EngineUserPref/MobileDataEx/Device [@Id=\"{0}\"]/NetworkMode/Type";
        private const string MOBILEDATA_NETWORKMODE_NETWORKNUMBER = "EngineUserPref/MobileData/NetworkMode/NetworkNumber";
        private const string MOBILEDATA_NETWORKMODE_NETWORKNUMBER_EX = "EngineUserPref/MobileDataEx/Device [@Id=\"{0}\"]/NetworkMode/NetworkNumber";
        /// <summary>
        /// Inner XML for a NetworkMode node; {1} holds the network number only when the mode is
        /// Manual, otherwise it is empty.
        /// </summary>
        private const string MOBILEDATA_NETWORKMODE_INNERXML = "  <Type>{0}</Type> <NetworkNumber>{1}</NetworkNumber>";

        /// <summary>
        /// Root element of the user preference document; CreateDeviceNode and
        /// SetUserPrefDSLServiceName create child nodes directly under it.
        /// </summary>
        private const string ENGINE_PREF_MAIN_NODE = "EngineUserPref";
        private const string DSL_SERVICENAME = "EngineUserPref/DSL/ServiceName";
        private const string DSL_SERVICENAME_PREFERENCE_KEY_NODE = "ServiceName";
        private const string DSL_PREFERENCE_KEY_NODE = "DSL";
        private const string keyDSLInnerXml = "<ServiceName>{0}</ServiceName>";

        /// <summary>
        /// The read path includes the EngineUserPref root and is used with GetAttribute;
        /// keySupportedMedia below omits the root and is used with SetAttribute. Both target the
        /// "Enabled" attribute.
        /// </summary>
        private const string keyUserPrefSupportedMedia = "EngineUserPref/Networks/SupportedMedia/{0}";
        private const string keySupportedMedia = "Networks/SupportedMedia/{0}";
        private const string attributeEnabled = "Enabled";

        private const string keyUserPrefSmartPhoneShowElement = "EngineUserPref/SmartPhone/Show";

        /// <summary>
        /// Store handles. _userPrefStore is null when no user is logged in or after logoff. Each of
        /// the others is set by Initialize or by a reload method.
        /// </summary>
        private IXML _userPrefStore;
        private IXML _userCommonPrefStore;
        private IMap _engineStore;
        private IXML _engineMapStore;
        private IXML _profileStore;
        private IXML _serverConfigStore;
        private IXML _profileConfigStore;
        private IClientPreferenceStore _clientPreferenceStore;

        /// <summary>
        /// Set true only by CreateEngineStore after a full load, by ReloadProfileStore and by
        /// ReloadUserPreferences. Reload methods clear it first, and most public APIs return a
        /// default while it is false.
        /// </summary>
        private bool _isInitialized;

        /// <summary>
        /// Assembly named in the engine map; CreateEngineStore resolves each ConfigItem's ClassPath
        /// against it.
        /// </summary>
        private Assembly _engineDataAssembly;
        /// <summary>
        /// DirectoryID to DirectoryProperties. Rebuilt by ReloadDirectoryDictionary and read by the
        /// directory lookup methods and GetAllMBConfigurations.
        /// </summary>
        private Dictionary<string, DirectoryProperties> _directoryDictionary = new Dictionary<string, DirectoryProperties>();

        /// <summary>
        /// Deserialized bundled configs; they stay null when the files are missing or fail to
        /// parse.
        /// </summary>
        private global::ServerConfig _serverConfig;
        private global::ProfileConfig _profileConfig;

        #endregion

        #region Directory.EPolicy methods

        /// <summary>
        /// Gets policy items by event type.
        /// </summary>
        public bool GetPoliciesByEventType(EventType e, out Collection<Policy> policyList)
        {
            return _policyManager.GetPoliciesByEventType(e, out policyList);
        }

        /// <summary>
        /// Gets the admin and user policies.
        /// </summary>
        public bool GetAllPolicies(out Collection<Policy> adminPolicyList, out Collection<Policy> userPolicyList)
        {
            return _policyManager.GetAllPolicies(out adminPolicyList, out userPolicyList);
        }

        /// <summary>
        /// Gets the timeout policies.
        /// </summary>
        public bool GetTimeoutPolicies(out List<Timeout> timeoutPolicies)
        {
            return _policyManager.GetTimeoutPolicies(out timeoutPolicies);
        }

        /// <summary>
        /// Result of comparing one user policy with one admin policy. Retain keeps both, the Remove
        /// values drop the named side, and the Update values rename overlapping network names in
        /// the named side through UpdatePolicy.
        /// </summary>
        private enum PolicyStatus
        {
            Retain,
            UserRemove,
            AdminRemove,
            UserUpdate,
            AdminUpdate,
        }

        /// <summary>
        /// Filter the duplicate network names from admin and user policies and prioritize the admin policies
        /// </summary>
        private bool FilterUniquePolicies(ref Collection<Policy> adminList,
            ref Collection<Policy> userList)
        {
            // Returns false at once for null input. Otherwise returns true when either filtered
            // list is non-empty, and replaces both ref lists with the filtered copies.
            var b = false;
            if (adminList == null || userList == null)
            {
                _log.Error("Invalid input...");
                return b;
            }

            // Removals go to copies so the original collections can be enumerated below without
            // being changed during the loops.
            Collection<Policy> updatedUserPolicies = new Collection<Policy>();
            Collection<Policy> updatedAdminPolicies = new Collection<Policy>();
            foreach (var policy in adminList)
            {
                updatedAdminPolicies.Add(policy);
            }

            foreach (var policy in userList)
            {
                updatedUserPolicies.Add(policy);
            }

            // Each user policy is compared with the admin policies in order. The first non-Retain
            // result is acted on and ends the inner loop for that user policy.
            foreach (var userPolicy in userList)
            {
                // A removed admin policy still sits in adminList, so later user policies may
                // compare against it again. Collection.Remove of an item already gone returns
                // false and changes nothing.
                foreach (var adminPolicy in adminList)
                {
                    try
                    {
                        PolicyStatus status = ComparePolicy(userPolicy, adminPolicy);

                        // update
                        Policy updatePolicy = null;
                        switch (status)
                        {
                            case PolicyStatus.AdminRemove:
                                updatedAdminPolicies.Remove(adminPolicy);
                                break;
                            case PolicyStatus.UserRemove:
                                updatedUserPolicies.Remove(userPolicy);
                                break;
                            case PolicyStatus.AdminUpdate:
                                updatePolicy = adminPolicy;
                                // For AdminUpdate the admin policy is edited in place, getting the
                                // user's overlapping network names suffixed; for UserUpdate below
                                // the user policy is edited instead.
                                UpdatePolicy(status, userPolicy, adminPolicy, ref updatePolicy);
                                break;
                            case PolicyStatus.UserUpdate:
                                updatePolicy = userPolicy;
                                UpdatePolicy(status, userPolicy, adminPolicy, ref updatePolicy);
                                break;
                            default:
                                // Retain: try the next admin policy for the same user policy.
                                continue; // check next policy
                        }
                        // Reached only for non-Retain results; stops comparing this user policy.
                        break;
                    }
                    catch (Exception e)
                    {
                        // A failure on one pair is logged and the scan moves on to the next admin
                        // policy.
                        _log.Error(e);
                    }
                }
            }

            if ((updatedAdminPolicies != null && updatedAdminPolicies.Count > 0)
                || (updatedUserPolicies != null && updatedUserPolicies.Count > 0))
            {
                b = true;
            }

            // Both ref arguments are replaced on every non-null path, even when nothing was
            // filtered.
            adminList = updatedAdminPolicies;
            userList = updatedUserPolicies;
            return b;
        }

        /// <summary>
        /// Gets all unique policies.
        /// 1. Get admin and user policies
        /// 2. Check for the network name in the conditions for usage based policies
        /// 3. if same network recommendation found, filter policies
        /// 4. get all NP policies
        /// 5. gather all the policies and send
        /// </summary>
        public bool GetAllUniquePolicies(out List<Policy> allUniquePolicies)
        {
            // Output order is admin policies, then user policies, then network-profile policies.
            // The result is true when the combined list is non-empty, not taken from the
            // individual steps.
            bool b = false;
            allUniquePolicies = new List<Policy>();
            Collection<Policy> adminPolicies = null;
            Collection<Policy> userPolicies = null;
            List<Policy> npPolicies = null;

            // Re-read policies so the merge reflects the current policy files.
            _policyManager.ReInitialize();
            // When this fails, the method returns false with an empty list and no NP policies are
            // fetched.
            b = _policyManager.GetAllPolicies(out adminPolicies, out userPolicies);

            if (b)
            {
                // Also strips NP-type policies out of adminPolicies through the ref parameter, so
                // they never reach FilterUniquePolicies. result is true only when network profiles
                // are enabled and at least one NP policy was found.
                bool result = GetAllNPPolicies(ref adminPolicies, out npPolicies);
                // b is overwritten here; the method's return value comes from the final count at
                // the end.
                b = FilterUniquePolicies(ref adminPolicies, ref userPolicies);

                if (adminPolicies != null && adminPolicies.Count > 0)
                {
                    allUniquePolicies.AddRange(adminPolicies);
                    _log.Info("Admin policies  found ... adding them, Count = {0}", adminPolicies.Count);
                }

                if (userPolicies != null && userPolicies.Count > 0)
                {
                    allUniquePolicies.AddRange(userPolicies);
                    _log.Info("User policies  found ... adding them, Count = {0}", userPolicies.Count);
                }

                if (result)
                {
                    // Appended only when GetAllNPPolicies reported NP policies, so npPolicies is
                    // populated here.
                    allUniquePolicies.AddRange(npPolicies);
                    _log.Info("Network profile policies  found ... adding them, Count = {0}", npPolicies.Count);
                }
            }

            return (allUniquePolicies.Count > 0);
        }

        private void UpdatePolicy(PolicyStatus status, Policy userPolicy, Policy adminPolicy, ref Policy updatePolicy)
        {
            // Extracts the usage limit from each policy; if either policy has no limit, or either
            // side has no network names, the policy is left untouched.
            IUsagePolicy usagePolicy = new UserDefinedUsagePolicy();
            UserUsageAlert userUsageLimit = usagePolicy.GetUsageLimitFromPolicy(userPolicy);
            if (userUsageLimit == null)
            {
                return;
            }

            usagePolicy = new AdminDefinedUsagePolicy();
            UserUsageAlert adminUsageLimit = usagePolicy.GetUsageLimitFromPolicy(adminPolicy);
            if (adminUsageLimit == null)
            {
                return;
            }

            if (userUsageLimit.NetworkNames == null || adminUsageLimit.NetworkNames == null
                || userUsageLimit.NetworkNames.Count <= 0 || adminUsageLimit.NetworkNames.Count <= 0)
            {
                return;
            }

            //
            // Find if netwokName overlaps
            //
            bool isOverlap = false;
            // Case-insensitive overlap test: "Home" and "HOME" count as the same network.
            foreach (var name in userUsageLimit.NetworkNames)
            {
                if (adminUsageLimit.NetworkNames.Exists(obj => string.Compare(obj, name, true) == 0))
                {
                    isOverlap = true;
                    break;
                }
            }

            if (!isOverlap)
            {
                // nothing to change
                return;
            }

            //
            // Remove network name 
            //
            // get operator
            CriteriaType criteriaType = updatePolicy.Criteria;

            //Check that the item is of type LogicalNodeType
            if (criteriaType.Item is LogicalNodeType)
            {
                // Only an AND node is edited; an OR node, or a criteria item that is not a logical
                // node, leaves the policy unchanged.
                var logicalNodeType = criteriaType.Item as LogicalNodeType;

                //if or
                if (logicalNodeType.Type != LogicalOperatorType.AND)
                {
                    return;
                }

                // Visits the Left then the Right operand of the AND node; only direct Condition
                // children are examined, not deeper nesting.
                for (int i = 0; i < 2; i++)
                {
                    CriteriaType criteria;
                    if (i == 0)
                    {
                        criteria = logicalNodeType.Left;
                    }
                    else
                    {
                        criteria = logicalNodeType.Right;
                    }

                    if (criteria != null && criteria.Item is Condition)
                    {
                        var cond = criteria.Item as Condition;
                        // Network names are edited only in INLIST conditions, whose items are
                        // XmlNodes named "Network.Name".
                        if (cond.Operator == OperatorType.INLIST)
                        {
                            if (cond.Items != null && cond.Items.Length > 0)
                            {
                                UserUsageAlert usageAlert;
                                // Names come from the other side: when the admin policy is being
                                // updated, its entries that match any user network name are
                                // renamed, and the reverse for UserUpdate.
                                if (status == PolicyStatus.AdminUpdate)
                                {
                                    usageAlert = userUsageLimit;
                                }else
                                {
                                    usageAlert = adminUsageLimit;
                                }

                                foreach (var networkName in usageAlert.NetworkNames)
                                {
                                    foreach (XmlNode item in cond.Items)
                                    {
                                        if (string.Compare(item.Name, "Network.Name", true) == 0)
                                        {
                                            if (string.Compare(item.InnerText, networkName, true) == 0)
                                            {
                                                // Renames a matching name so it no longer equals the
                                                // network, e.g. "Home" becomes "Home_Override". This
                                                // changes the Policy object in place; updatePolicy
                                                // itself is not reassigned.
                                                item.InnerText = item.InnerText + "_Override";
                                            }
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }
        }

        private PolicyStatus ComparePolicy(Policy userPolicy, Policy adminPolicy)
        {
            // Both admin and user policies should match by event
            if (userPolicy.Event != adminPolicy.Event)
            {
                // Policies on different events never conflict.
                return PolicyStatus.Retain;
            }

            // Only InSession policies, or those with the default event value, are compared; any
            // other shared event is retained.
            if (userPolicy.Event != EventType.InSession && userPolicy.Event != default(EventType))
            {
                return PolicyStatus.Retain;
            }

            // User and admin limits are read through their own usage-policy classes; a policy that
            // yields no limit is kept as is.
            IUsagePolicy usagePolicy = new UserDefinedUsagePolicy();
            UserUsageAlert userUsageLimit = usagePolicy.GetUsageLimitFromPolicy(userPolicy);
            if (userUsageLimit == null)
            {
                return PolicyStatus.Retain;
            }

            usagePolicy = new AdminDefinedUsagePolicy();
            UserUsageAlert adminUsageLimit = usagePolicy.GetUsageLimitFromPolicy(adminPolicy);
            if (adminUsageLimit == null)
            {
                return PolicyStatus.Retain;
            }

            // Limits on different data sources (for example WiFi vs Cellular) don't overlap.
            if (userUsageLimit.UsageDataSource != adminUsageLimit.UsageDataSource)
            {
                return PolicyStatus.Retain;
            }

            if (userUsageLimit.UsageDataSource == EnumUsageDataSource.WiFi ||
                userUsageLimit.UsageDataSource == EnumUsageDataSource.Cellular)
            {
                //
                // if left.LimitPerMonth >= right.LimitPerMonth && left.InitialWarning >= right.InitialWarning && left.IncrementalWarning >= right.IncrementalWarning
                //      right is useless and can be removed
                // else if
                //     both can be retained and a merged policy be made
                bool removeAdmin = IsAdminPolicyNeedRemoval(adminUsageLimit, userUsageLimit);
                // WiFi and Cellular limits cover the whole medium, so exactly one of the two
                // survives. Example: admin limit 500 vs user 1000 gives false, so the user policy
                // goes and the admin 500 stays; admin 2000 vs user 1000 removes the admin policy.
                if (removeAdmin)
                {
                    return PolicyStatus.AdminRemove;
                }
                return PolicyStatus.UserRemove;
            }
            // else
            {
                // For other sources the first shared network name decides the result. If the
                // losing side lists only one network it is removed; otherwise only its overlapping
                // names are renamed through an Update status.
                if (userUsageLimit.NetworkNames != null && adminUsageLimit.NetworkNames != null)
                {
                    foreach (var networkName in userUsageLimit.NetworkNames)
                    {
                        if (adminUsageLimit.NetworkNames.Exists(obj => string.Compare(obj, networkName, true) == 0))
                        {
                            bool removeAdmin = IsAdminPolicyNeedRemoval(adminUsageLimit, userUsageLimit);
                            if (removeAdmin)
                            {
                                if (adminUsageLimit.NetworkNames.Count == 1)
                                {
                                    return PolicyStatus.AdminRemove;
                                }
                                return PolicyStatus.AdminUpdate;
                            }
                            if (userUsageLimit.NetworkNames.Count == 1)
                            {
                                return PolicyStatus.UserRemove;
                            }
                            return PolicyStatus.UserUpdate;
                        }
                    }
                }
                // No shared network name, or a side without names: keep both.
                return PolicyStatus.Retain;
            }
        }

        private bool IsAdminPolicyNeedRemoval(UserUsageAlert admin, UserUsageAlert user)
        {
            // first condition
            if (admin.LimitPerMonth != -1)
            {
                // Fields are compared in order: LimitPerMonth, InitialWarning, IncrementalWarning.
                // The first field that differs decides, and a smaller admin value keeps the admin
                // policy. An admin value of -1 skips that field. Example: admin (1000, 800, 100)
                // vs user (1000, 900, 50): limits tie, and 800 < 900 returns false, so the admin
                // policy stays.
                if (admin.LimitPerMonth < user.LimitPerMonth)
                    return false;
                if (admin.LimitPerMonth > user.LimitPerMonth)
                    return true;
            }

            // second condition
            if (admin.InitialWarning != -1)
            {
                if (admin.InitialWarning < user.InitialWarning)
                    return false;
                if (admin.InitialWarning > user.InitialWarning)
                    return true;
            }

            // third condition
            if (admin.IncrementalWarning != -1)
            {
                if (admin.IncrementalWarning < user.IncrementalWarning)
                    return false;
                if (admin.IncrementalWarning > user.IncrementalWarning)
                    return true;
            }

            // Every compared field tied, or every admin field was -1: the admin policy is removed
            // and the user policy wins.
            return true;
        }

        #endregion

        #region Usage.policy methods

        /// <summary>
        /// Gets all usage policies.
        /// </summary>
        public bool GetUsageLimits(string resourceID, out UsageLimit usageLimitConfig)
        {
            // Looks for an admin-defined limit first and falls back to the user-defined one.
            // Returns true even when both are null, so callers must check usageLimitConfig for
            // null.
            IUsagePolicy usagePolicy = new AdminDefinedUsagePolicy();
            usageLimitConfig = usagePolicy.GetUsageLimitFromConfig(resourceID);
            if (usageLimitConfig == null)
            {
                usagePolicy = new UserDefinedUsagePolicy();
                usageLimitConfig = usagePolicy.GetUsageLimitFromConfig(resourceID);
            }
            return true;
        }

        #endregion

        #region Localize methods

        /// <summary>
        ///     Gets the string value for a resource id from the profie's string resource file (DataStore) file.
        /// </summary>
        /// <param name="id">String resource unique Id</param>
        /// <param name="value">Location to return the string resource value</param>
        /// <returns></returns>
        /// <remarks>
        ///     It is expected that the profile is already installed before we call this API, which is currently how policies do it.
        ///     A better way would be for SM to ask us to install the profile.  For now, this is okay.
        /// </remarks>

        public bool GetResourceByID(string id, out string value)
        {
            // Looks the id up in the active profile's localized resources for the UI locale, then
            // falls back to the user usage policy's resource text. The result is true only when
            // one of them produced text.
            bool returnValue = false;
            value = string.Empty;

            if (!string.IsNullOrEmpty(id))
            {
                var localterName = string.Empty;
                // The locale comes from a bus command; an empty answer falls back to "en-US".
                EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.UI.GetUserLocale", out localterName);
                if (string.IsNullOrEmpty(localterName))
                {
                    localterName = "en-US";
                }

                // A null profile path skips the localized lookup and goes straight to the
                // fallback.
                string activeProfileDir = ActivePath.GetActiveProfilePath();
                if (activeProfileDir != null)
                {
                    var localize = new Localize(activeProfileDir);
                    returnValue = localize.GetResourceByID(localterName, id, out value);
                }

                // Only an empty localized value triggers the fallback, so a localized hit is never
                // overridden.
                if (string.IsNullOrEmpty(value))
                {
                    IUsagePolicy up = new UserDefinedUsagePolicy();
                    value = up.GetResourceId(id);
                    if (!string.IsNullOrEmpty(value))
                    {
                        returnValue = true;
                    }
                }
            }
            // Logged for every call, including a null or empty id, whose value stays empty.
            _log.Info("Message Id: {0}    Message value: {1}", id, value);

            return returnValue;
        }

        #endregion

        #region Policy management

        public SortedPolicyList PolicyDictionary
        {
            get { return _policyDictionary; }
            set { _policyDictionary = value; }
        }

        /// <summary>
        /// Determines whether or not a file is a valid policy given the current installed set of policies.
        /// </summary>
        /// <param name="policyFile">The policy file to check, can contain a fully qualified path or just the filename</param>
        /// <param name="configuredPolicyPath">The configured file path for the input policy. This can be the same as the input path</param>
        /// <returns><c>true</c> if the input file is a valid policy, <c>false</c> otherwise.</returns>
        public bool IsValidPolicyFile(string policyFile, out string configuredPolicyPath)
        {
            // Compares bare file names case-insensitively and ignores directories. Example:
            // "C:\tmp\Foo.xml" matches a configured "...\profile\foo.xml", and
            // configuredPolicyPath receives the configured full path. The first match in ascending
            // priority order wins.
            SortedPolicyList policyDictionary = PolicyDictionary;
            bool isValid = false;
            configuredPolicyPath = string.Empty;

            if (policyDictionary != null)
            {
                string pFile;
                string inputFilename;

                foreach (KeyValuePair<int, PolicyProperties> kv in policyDictionary)
                {
                    if (kv.Value != null)
                    {
                        pFile = Path.GetFileName(kv.Value.File);
                        inputFilename = Path.GetFileName(policyFile);

                        if (!string.IsNullOrEmpty(inputFilename) && inputFilename.Equals(pFile, StringComparison.InvariantCultureIgnoreCase))
                        {
                            configuredPolicyPath = kv.Value.File;
                            isValid = true;
                            break;
                        }
                    }
                }
            }

            _log.Info("IsValidPolicyFile - {0}", isValid);

            return isValid;
        }

        /// <summary>
        /// get the policy id and version for all installed policies, excluding the CWP policy
        /// </summary>
        /// <param name="listPolicyVersions"></param>
        /// <returns></returns>
        private bool GetAllPolicyVersions(out string listPolicyVersions)
        {
            // Returns true in every case. Builds "policyid=<id><delimiter><version>" entries
            // joined with '&', e.g. "policyid=P1-3&policyid=P2-7" when the delimiter is "-". The
            // profile CMPolicy file, and any policy whose info can't be read, are left out.
            bool bSuccess = true;
            StringBuilder sb = new StringBuilder();

            SortedPolicyList policyDictionary = PolicyDictionary;

            if (policyDictionary != null)
            {
                foreach (PolicyProperties p in
                    policyDictionary.Values.Where(p => p != null && !string.Equals(Path.GetFileName(p.File), ProfileCMPolicyFileName, StringComparison.OrdinalIgnoreCase)))
                {
                    string id;
                    string version;
                    string delimit;

                    if (GetPolicyInfo(p.File, out id, out version, out delimit))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append('&');
                        }

                        sb.Append("policyid=");
                        sb.Append(id);
                        sb.Append(delimit);
                        sb.Append(version);
                    }
                }
            }

            listPolicyVersions = sb.ToString();

            return bSuccess;
        }

        /// <summary>
        /// get policy id, version and version delimiter from an xml document.
        /// </summary>
        public bool GetPolicyInfo(XmlDocument doc, out string id, out string version, out string versionDelimiter)
        {
            // Reads the id, version and delimiter attributes of the CMPolicy root. A missing
            // attribute gives an empty string but still counts as success; false comes only from a
            // null document or an exception.
            bool bSuccess = false;

            id = string.Empty;
            version = string.Empty;
            versionDelimiter = string.Empty;

            try
            {
                if (doc != null)
                {
                    XmlNode xmlNode = doc.SelectSingleNode("CMPolicy/@id");
                    id = xmlNode != null ? xmlNode.InnerXml : string.Empty;

                    xmlNode = doc.SelectSingleNode("CMPolicy/@version");
                    version = xmlNode != null ? xmlNode.InnerXml : string.Empty;

                    xmlNode = doc.SelectSingleNode("CMPolicy/@delimiter");
                    versionDelimiter = xmlNode != null ? xmlNode.InnerXml : string.Empty;

                    bSuccess = true;
                }
            }
            catch (Exception oEx)
            {
                _log.Info("Exception occured - {0}", oEx);
            }

            return bSuccess;
        }

        /// <summary>
        /// get policy id, version and version delimiter from a policy xml file.
        /// returns the xml document as a side effect.
        /// </summary>
        public bool GetPolicyInfo(string xmlFilename, out XmlDocument doc, out string ID, out string Version, out string VersionDelimiter)
        {
            // On failure GetValidXMLDocument leaves doc null, so the call below returns false with
            // empty strings.
            GetValidXMLDocument(xmlFilename, out doc);
            return GetPolicyInfo(doc, out ID, out Version, out VersionDelimiter);
        }

        /// <summary>
        /// get policy id, version and delimiter from a policy xml file.
        /// </summary>
        public bool GetPolicyInfo(string xmlFilename, out string ID, out string Version, out string VersionDelimiter)
        {
            XmlDocument doc;
            return GetPolicyInfo(xmlFilename, out doc, out ID, out Version, out VersionDelimiter);
        }

        public void ReloadPolicyDictionary()
        {
            // Clears the dictionary and refills it from the engine's PolicyList. Because
            // GetEngineStoreItem returns null until _isInitialized is true, calling this before
            // initialization leaves only the CMPolicy entry.
            _policyDictionary.Clear();

            //
            // read policies from engine store
            //
            var engine = GetEngineStoreItem<Engine>("Engine");
            // Listed file names are made absolute under this directory. Path.Combine returns the
            // second path unchanged when it is already rooted, so repeated reloads over the same
            // Policy objects don't prefix the path twice.
            string activeProfileDir = ActivePath.GetActiveProfilePath();

            if (engine != null && engine.PolicyList != null)
            {
                int i = 0;
                int count = engine.PolicyList.Count;
                foreach (var policy in engine.PolicyList)
                {
                    // Priorities are spread from 100 downward by integer division. With 4
                    // policies: i=0 gives 100, i=1 gives 75, i=2 gives 50, i=3 gives 25. Listed
                    // policies therefore range from 100 down to about 100/count.
                    policy.Priority = ((count - i) * 100) / count;
                    policy.File = Path.Combine(activeProfileDir, policy.File);
                    _policyDictionary.Add(policy.Priority, policy);
                    i++;
                }
            }

            // The profile's own CMPolicy.xml gets priority 101, above the highest listed policy
            // (100).
            var item = new PolicyProperties { Priority = 101, File = Path.Combine(activeProfileDir, ProfileCMPolicyFileName) };
            _policyDictionary.Add(item.Priority, item);
        }

        #endregion

        #region Update methods

        /// <summary>
        /// filePath is ignored; every installed policy is reloaded and the result is true.
        /// </summary>
        public bool UpdatePolicy(string filePath)
        {
            ReloadPolicyDictionary();
            return true;
        }

        public bool UpdateUserUsageLimits(List<UserUsageAlert> userUsageAlerts)
        {
            // Saves through the user-defined usage policy and returns true regardless of the save.
            IUsagePolicy usagePolicy = new UserDefinedUsagePolicy();
            usagePolicy.SaveUserUsageLimits(userUsageAlerts);
            return true;
        }

        public bool GetUserUsageLimits(out List<UserUsageAlert> userUsageAlerts)
        {
            // Returns each user alert with the matching admin limit values copied in. Non-combined
            // sources are matched by data source; Wifi_And_MB alerts are matched on a shared
            // network name (case-insensitive), and the first matching name's admin values are
            // used.
            IUsagePolicy usagePolicy = new UserDefinedUsagePolicy();
            usagePolicy.GetUsageLimitsData(out userUsageAlerts);

            List<UserUsageAlert> adminPolicyUsageAlerts;
            IUsagePolicy policy = new AdminDefinedUsagePolicy();
            policy.GetUsageLimitsData(out adminPolicyUsageAlerts);

            foreach (var usage in userUsageAlerts)
            {
                if (usage.UsageDataSource == EnumUsageDataSource.Wifi_And_MB)
                {
                    // Find returns the first admin alert for the combined source; any later admin
                    // alerts for that source are not considered.
                    var admin = adminPolicyUsageAlerts.Find(o => o.UsageDataSource == EnumUsageDataSource.Wifi_And_MB);
                    if (admin != null && usage.NetworkNames != null && usage.NetworkNames.Count > 0)
                    {
                        foreach (var networkName in usage.NetworkNames)
                        {
                            if (admin.NetworkNames.Find(p => string.Compare(p, networkName, true) == 0) != null)
                            {
                                usage.AdminLimitPerMonth = admin.LimitPerMonth;
                                usage.AdminInitialWarning = admin.InitialWarning;
                                usage.AdminIncrementalWarning = admin.IncrementalWarning;
                                usage.AdminStartBillingPeriod = admin.StartBillingPeriod;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    var admin = adminPolicyUsageAlerts.Find(o => o.UsageDataSource == usage.UsageDataSource);
                    if (admin != null)
                    {
                        usage.AdminLimitPerMonth = admin.LimitPerMonth;
                        usage.AdminInitialWarning = admin.InitialWarning;
                        usage.AdminIncrementalWarning = admin.IncrementalWarning;
                        usage.AdminStartBillingPeriod = admin.StartBillingPeriod;
                    }
                }
            }
            return true;
        }

        #endregion

        #region Network discovery methods

        public bool IsNtwkProfsEnabled()
        {
            return _npCfgHelper.IsEnabled;
        }

        public bool IsUserNtwkProfsEnabled()
        {
            return _npCfgHelper.AllowUserProfiles;
        }

        //
        // Remove NPPolicy type policies from admin policies.
        //
        private List<Policy> FilterNPPolicies(ref Collection<Policy> adminPolicies)
        {
            // Splits admin policies into NP-type ones, which are returned, and the rest, which
            // replace the ref list.
            List<Policy> filteredPolicies = new List<Policy>();
            Collection<Policy> updatedAdminPolicies = new Collection<Policy>();

            foreach (var policy in adminPolicies)
            {
                if (EnumPolicyType.NP == policy.Type)
                {
                    filteredPolicies.Add(policy);
                }
                else
                {
                    updatedAdminPolicies.Add(policy);
                }
            }
            adminPolicies = updatedAdminPolicies;
            return filteredPolicies;
        }

        // Gets network profiles policies.
        // "adminPolicyList" can be sent as a "ref" if already admin policies were fetched in the call.
        //
        public bool GetAllNPPolicies(ref Collection<Policy> adminPolicyList, out List<Policy> npPoliciesList)
        {
            // A null adminPolicyList is fetched here, so callers can pass one they already hold or
            // let this method load it.
            bool b = false;
            if (adminPolicyList == null)
            {
                _policyManager.GetAdminPolicies(out adminPolicyList);
            }

            //
            // Remove NPPolicy type policies from admin policies.
            //
            List<Policy> adminNPPolicies = FilterNPPolicies(ref adminPolicyList);
            npPoliciesList = new List<Policy>();
            // Order when enabled: user-profile policies (only if user profiles are allowed), then
            // admin NP policies, then policies for the default profile. The result is true only
            // when that list ends up non-empty.
            if (IsNtwkProfsEnabled())
            {
                if (IsUserNtwkProfsEnabled())
                {
                    _npCfgHelper.GetPoliciesForUserProfiles(out npPoliciesList);
                }
                //add admin policies
                npPoliciesList.AddRange(adminNPPolicies);

                // add policy for default profile.
                List<Policy> policyForDefault;
                if (_npCfgHelper.GetPoliciesForDefaultProfile(out policyForDefault))
                {
                    npPoliciesList.AddRange(policyForDefault);
                }

                b = npPoliciesList.Count > 0;
            }

            return b;
        }
        #endregion

        #region Initialization

        public bool IsInitialized
        {
            get { return _isInitialized; }
        }

        /// <summary>
        /// Holds one of "WebWizardRequired", "AcaDeactivated", "UserSuspendedDeactivated",
        /// "DeviceUnregisteredDeactivated", "ProfileCorruptOrNotFound" or "ProfileValid"; it is
        /// also published as the ProfileStatus bus variable.
        /// </summary>
        public string ProfileStatus
        {
            get;
            private set;
        }

        public bool IsConfigUpdateInProgress
        {
            get { return _configUpdateHelper.IsConfigUpdateInProgress; }
        }


        /// <summary>
        /// </summary>
        /// <returns></returns>
        public bool Initialize()
        {
            // Returns _isInitialized rather than status. A successful run ends with it true
            // because CreateEngineStore sets it; any exception forces it false.
            var status = true;

            try
            {
                // The bundled server and profile configs are loaded before the activation check,
                // so GetServerConfig and GetProfileConfig work even on a deactivated client.
                LoadBundledConfigXmls();

                EnumActivationState clientActivationState;
                // A deactivated client maps its activation state to a ProfileStatus string and
                // stops initializing. The exception is CredentialsImportRequired: a successful
                // import activates the client, and initialization continues.
                if (ActivePath.IsDeactivated(out clientActivationState))
                {
                    _log.Info("ActivationState={0}", clientActivationState);

                    status = false;
                    _isInitialized = false;

                    switch (clientActivationState)
                    {
                        case EnumActivationState.WebWizardDeactivated:
                            ProfileStatus = "WebWizardRequired";
                            break;

                        case EnumActivationState.AcaDeactivated:
                            ProfileStatus = "AcaDeactivated";
                            break;

                        case EnumActivationState.UserSuspendedDeactivated:
                            ProfileStatus = "UserSuspendedDeactivated";
                            break;

                        case EnumActivationState.DeviceUnregisteredDeactivated:
                            ProfileStatus = "DeviceUnregisteredDeactivated";
                            break;

                        case EnumActivationState.CredentialsImportRequired:
                            _log.Info("Importing assigned credentials...");
                            // A successful import writes the Activated state and resets the ACA
                            // state through ActivateClient; the local state is then set so the
                            // check below lets initialization continue.
                            if (MultiAccountMgr.Instance.ImportAssignedCredentials())
                            {
                                ActivateClient();
                                clientActivationState = EnumActivationState.Activated;
                            }
                            else
                            {
                                ProfileStatus = "DeviceUnregisteredDeactivated";
                            }
                            break;

                        case EnumActivationState.ProfileCorruptOrNotFound:
                            ProfileStatus = "ProfileCorruptOrNotFound";
                            break;
                    }

                    // Published before the decision below, so listeners see the deactivation
                    // reason even though no stores are opened.
                    EPCmdProxy.Instance.SetBusVariable(new BusVariable("ProfileStatus", ProfileStatus), true);

                    _log.Info("ProfileStatus:{0}", ProfileStatus);

                    if (clientActivationState != EnumActivationState.Activated)
                    {
                        // _isInitialized is false here, so the caller gets false.
                        return _isInitialized;
                    }                    
                }

                //
                // Profile Setting
                //
                var factory = new DataStoreFactory();

                // Profile store is opened read-only; its schema is checked below, before any other
                // store is opened.
                factory.CreateStore(profileStoreName);
                factory.DataStore.Open(accessType.ReadOnly);
                _profileStore = factory.DataStore as IXML;

                string activeProfileId = ActivePath.GetActiveProfileId();
                // Seeds the registry LastUpdated value from the profile file's write time only
                // when it is missing. ReloadProfileStore, by contrast, always writes the current
                // time.
                if (!IsProfileLastUpdateSet(activeProfileId))
                {
                    SetProfileLastUpdate(activeProfileId,
                        new FileInfo(factory.DataStore.DatastoreInfo.PhysicalResource).LastWriteTime);
                }

                Exception exception;
                // A schema error is rethrown so the outer catch marks the profile as
                // ProfileCorruptOrNotFound.
                _profileStore.IsSchemaValid(out exception);
                if (exception != null)
                {
                    throw exception;
                }
                //
                // User Preference Setting
                // Make sure there was someone logged in
                //
                string u = galroLor.CurrentUserUtils.GetCurrentLoggedInUsername();

                //
                // Making assumption here device setting doesn't fail
                //
                if (!string.IsNullOrEmpty(u))
                {
                    // A per-user store is opened only when someone is logged in; otherwise
                    // user-preference reads and writes go to the common store.
                    _log.Verbose("Creating user preferences for logged on user");
                    try
                    {
                        factory = new DataStoreFactory();
                        factory.CreateStore(userprefStoreName);
                        _userPrefStore = factory.DataStore as IXML;

                        // Runs before Open so an invalid file is replaced from the template first.
                        // When the replacement fails it throws a plain Exception, which the
                        // NotFoundException handler does not catch, so the outer catch marks the
                        // profile corrupt.
                        ValidateAndFixUserPref(userprefStoreName);

                        (_userPrefStore as IDataStore).Open(accessType.ReadWrite);
                    }
                    catch (NotFoundException)
                    {
                        // per user storage has not be setup, create it.
                        _log.Info(
                            "User logged in but descriptor doesn't exist, going to initialize and create user pref store");
                        // NotFoundException means the descriptor for the per-user store doesn't
                        // exist yet; it is created, validated and opened here.
                        InitializeuserPrefStoreOnLogon();
                    }
                }
                else
                {
                    _log.Info("Not creating user preferences since no user logged in");
                }

                // The common preference store is opened read-write on every successful path; it is
                // the fallback store for user preferences.
                factory = new DataStoreFactory();
                factory.CreateStore(userprefCommonStoreName);
                _userCommonPrefStore = factory.DataStore as IXML;

                ValidateAndFixUserPref(userprefCommonStoreName);

                (_userCommonPrefStore as IDataStore).Open(accessType.ReadWrite);

                //
                // Client preference store (also device setting)
                //
                var descriptor = new DatastoreDescriptor {AllowedAccess = accessType.ReadWrite, StorageMedia = storageType.ClientPreferenceStore, StoreName = clientpreferenceStoreName};

                // Registers the client preference store's descriptor before the factory creates it
                // by name.
                var manager = new DataStoreManager();
                if (manager != null)
                {
                    manager.AddStore(clientpreferenceStoreName, descriptor);
                }

                factory = new DataStoreFactory();
                factory.CreateStore(clientpreferenceStoreName);
                factory.DataStore.Open(accessType.ReadWrite);
                _clientPreferenceStore = factory.DataStore as IClientPreferenceStore;

                //
                // Engine settings
                // Initialize the MAP from XML file
                //
                factory = new DataStoreFactory();
                // The engine map is opened read-only; CreateEngineStore takes the assembly name
                // and the ConfigItem list from it.
                factory.CreateStore(engineConfigMap);
                factory.DataStore.Open(accessType.ReadOnly);
                _engineMapStore = factory.DataStore as IXML;

                //
                // Engine settings
                //
                factory = new DataStoreFactory();
                factory.CreateStore(engineStoreName);
                // The engine store's descriptor is passed on so CreateEngineStore can open the
                // same XML through its own XMLStore for schema checking and XPath reads.
                IDatastoreDescriptor engineStoreDescriptor = factory.DataStore.DatastoreInfo;
                _engineStore = factory.DataStore as IMap;
                // status becomes the engine load result; a successful load also sets
                // _isInitialized, so the steps below run with getters already live.
                status = CreateEngineStore(engineStoreDescriptor);

                // Policy, usage-limit, notification and network-profile helpers are initialized
                // only after the engine store is loaded.
                _policyManager.Initialize();

                var fhDatabase = new FHDatabase();
                fhDatabase.Initialize();

                _usageLimitsHelper.Initialize();
                _notificationsHelper.Initialize();
                _npCfgHelper.Initialize();

                // Configures AmIOn from the Connectivity element; GetAmIOnConfig returns null when
                // that element is missing.
                SetAmIOnURLs();
                // Built without the lock here; ReloadEngineStore rebuilds it under
                // _thresholdPolicyInUse.
                _thresholdPolicies = GetThresholdPolicies();

                // SENSHanlder registers at most once per process, so calling Initialize again
                // doesn't add a second session handler.
                RegisterSENSEvents();

                // Initialize the Custom directory path for EPC clients
                EPCmdProxy.Instance.SetBusVariable(new BusVariable("CustomDir", Path.Combine(ActivePath.GetActiveProfilePath(), "Custom")), true);

                // Initialized last, after the engine store is loaded and the earlier helpers have
                // been set up.
                BrownListUpdater.Instance.Initialize();
            }
            catch (Exception e)
            {
                // Any failure in the steps above sets the client to ProfileCorruptOrNotFound in
                // memory, on the bus and in the ActivationState registry value. _isInitialized is
                // forced false even if CreateEngineStore had set it.
                status = false;
                _isInitialized = false;
                ProfileStatus = "ProfileCorruptOrNotFound";
                EPCmdProxy.Instance.SetBusVariable(new BusVariable("ProfileStatus", ProfileStatus), true);
                _log.Info("setting activationstate = ProfileCorruptOrNotFound");
                ActivePath.SetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "ActivationState", (int)EnumActivationState.ProfileCorruptOrNotFound);
                _log.Info("Profile information not found. Exception occurred - {0}", e);
            }

            if (status)
            {
                // "ProfileValid" is published only when the engine load succeeded and nothing
                // threw.
                ProfileStatus = "ProfileValid";
                EPCmdProxy.Instance.SetBusVariable(new BusVariable("ProfileStatus", "ProfileValid"), true);
            }

            return _isInitialized;
        }

        private void LoadBundledConfigXmls()
        {
            try
            {
                // Both files must exist in the AppDataPath folder from the registry before either
                // is read. Any failure is logged and leaves _serverConfig and _profileConfig as
                // they were.
                var clientPath = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath");
                var serverConfigPath = Path.Combine(clientPath, "ServerConfig.xml");
                var profileConfigPath = Path.Combine(clientPath, "ProfileConfig.xml");

                if (File.Exists(serverConfigPath) && File.Exists(profileConfigPath))
                {
                    // Reads the ServerConfig root element and deserializes it; a failed read or a
                    // parse error gives null.
                    var serverConfigXml = ReadConfigXml(serverConfigStoreName, "ServerConfig.xml", serverConfigStoreName, ref _serverConfigStore);
                    _serverConfig = DeserializeFromXml<global::ServerConfig>(serverConfigXml as string);

                    // The root element name is taken from the profileStoreName constant
                    // ("ProfileConfig"), matching the ProfileConfig root.
                    var profileConfigXml = ReadConfigXml(profileConfigStoreName, "profileconfig.xml", profileStoreName, ref _profileConfigStore);
                    _profileConfig = DeserializeFromXml<global::ProfileConfig>(profileConfigXml as string);
                }
                else
                {
                    _log.Error("ServerConfig/ProfileConfig do not exist");
                }
            }
            catch (Exception e)
            {
                _log.Error("Exception occured while loading serverconfig/profileconfig xmls: {0}", e);
            }
        }

        /// <summary>
        /// Reads the configuration xml file using FSD (which would be user files take precendence over program files)
        /// </summary>
        /// <param name="storeName">The store name.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="rootNode">The root node.</param>
        /// <param name="store">The store.</param>
        private object ReadConfigXml(string storeName, string fileName, string rootNode, ref IXML store)
        {
            // An existing descriptor for storeName is reused. Otherwise a read-only XML descriptor
            // for fileName in the application's base directory is registered. The opened store is
            // returned through store, and the root element's outer XML is the result.
            var descriptorMgr = new DataStoreManager();
            IDatastoreDescriptor descriptor = descriptorMgr.FindStore(storeName);
            if (descriptor == null)
            {
                var beDir = AppDomain.CurrentDomain.BaseDirectory;
                var serverConfigPath = Path.Combine(beDir, fileName);
                descriptor = new DatastoreDescriptor
                             {
                                 AllowedAccess = accessType.ReadOnly,
                                 StorageMedia = storageType.XML,
                                 StoreName = storeName,
                                 PhysicalResource = serverConfigPath
                             };
                descriptorMgr.AddStore(storeName, descriptor);
            }

            var factory = new DataStoreFactory();
            factory.CreateStore(storeName);
            factory.DataStore.Open(accessType.ReadOnly);
            store = factory.DataStore as IXML;

            // The out value is returned as object; callers cast it with "as string", so a failed
            // read reaches deserialization as null and yields null.
            store.GetItemAsOuterXml(rootNode, out object xml);
            return xml;
        }

        #endregion
        #region SENS SessionChange handler

        private void RegisterSENSEvents()
        {
            // OnSessionChanged is a method of the singleton, so the registration stays bound to
            // this one instance.
            SENSHanlder.Register(OnSessionChanged);
            _log.Info("Registered for Logon/Logoff events");
        }

        private class SENSHanlder
        {
            /// <summary>
            /// Static flag that makes Register a no-op after the first call.
            /// </summary>
            public static bool IsRegistered { get; private set; }

            public static void Register(SessionChangeDelegate del)
            {
                if (!IsRegistered)
                {
                    SENS.Register(del);
                    IsRegistered = true;
                }
            }
        }

        private void OnSessionChanged(object sender, SENSEventArgs e)
        {
            // Logon rebuilds the per-user store and logoff drops it; other session reasons are
            // ignored.
            switch (e.Reason)
            {
                case EnumSessionChangeReason.SessionLogon:
                    UpdateUserPreferencesOnLogon();
                    break;
                case EnumSessionChangeReason.SessionLogoff:
                    RemoveUserPreferencesOnLogoff();
                    break;

                default:
                    return;
            }
        }

        private void RemoveUserPreferencesOnLogoff()
        {
            _log.Info("Logoff event: User logged off");

            // Drops the descriptor and the field, so later preference reads and writes fall back
            // to the common store until the next logon.
            if (_userPrefStore != null)
            {
                var storeManager = new DataStoreManager();
                storeManager.RemoveStore(userprefStoreName);
                _userPrefStore = null;

                _log.Info("Removed user preferences store related to the logged off user");
            }
        }

        private void UpdateUserPreferencesOnLogon()
        {
            _log.Info("Logon event: initializing user preferences store for logged on user");
            InitializeuserPrefStoreOnLogon();
        }

        private void InitializeuserPrefStoreOnLogon()
        {
            // InitializeStore creates the per-user store and its descriptor. On success the file
            // is validated (replaced from the template if invalid) and opened read-write; on
            // failure the field keeps its previous value.
            var factory = new DataStoreFactory();
            var store = factory.InitializeStore(userprefStoreName, StoreType.USER_PREF_STORE);
            if (store != null)
            {
                _log.Info("User preferences store for the current user initialized successfully");
                _userPrefStore = store as IXML;
                ValidateAndFixUserPref(userprefStoreName);
                (_userPrefStore as IDataStore).Open(accessType.ReadWrite);
            }
            else
            {
                _log.Info("Failed to initialize user preferences store for the current user");
            }
        }

        #endregion

        #region Profile.xml methods

        /// <summary>
        /// Returns the profile properties.
        /// </summary>
        /// <returns>
        /// The profile properties.
        /// </returns>
        public Profile GetProfileProperties()
        {
            // Null before initialization or when deserialization fails; errors are logged, not
            // thrown.
            if (!_isInitialized)
            {
                return null;
            }

            Profile profile = null;

            try
            {
                _profileStore.GetItemAsOuterXml(keyProfile, out object xml);
                var xmlstr = xml as string;
                profile = DeserializeFromXml<Profile>(xmlstr);
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return profile;
        }

        /// <summary>
        /// Returns the XML structure of profile.xml
        /// </summary>
        /// <returns> string containing profile.xml. exception if any as empty string </returns>
        public string GetProfilePropertiesAsXmlBlob()
        {
            // Returns null before initialization but an empty string when the read throws, so
            // callers must check for both.
            if (!_isInitialized)
            {
                return null;
            }

            object xmlDoc = null;
            string xmlDocstring = string.Empty;
            try
            {
                _profileStore.GetItemAsOuterXml(keyProfile, out xmlDoc);
                xmlDocstring = xmlDoc as string;
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return xmlDocstring;
        }

        #endregion
        #region Engine.xml methods
        private bool CreateEngineStore(IDatastoreDescriptor engineDataStoreDescriptor)
        {
            // Loads the engine configuration. The map names an assembly and a list of ConfigItems;
            // each item's XPath is read from the engine XML and stored in _engineStore under its
            // Key, deserialized into the assembly's class when the item requires it. Schema and
            // load exceptions propagate to the caller.
            var isSuccess = false;
            object assemblyName = null;
            // Without an assembly name in the map nothing is loaded; the method still calls
            // NotifyBusPlugins and returns false.
            if (_engineMapStore.GetItem(keyEngineConfigMapAssemblyName, out assemblyName))
            {
                var assembly = assemblyName as string;
                // The same variable is reused as the out holder for the next read.
                assemblyName = null;
                if (_engineMapStore.GetItemsAsOuterXml(keyEngineConfigMapConfigItemsConfigItem, out assemblyName))
                {
                    // The list of ConfigItem outer-XML blobs, deserialized one by one below.
                    var strConfigItems = assemblyName as List<string>;
                    var configItems = new List<ConfigItem>();
                    foreach (var item in strConfigItems)
                    {
                        var ci = DeserializeFromXml<ConfigItem>(item);
                        configItems.Add(ci);
                    }

                    var xmlstore = new XMLStore(engineDataStoreDescriptor, _log);
                    {
                        Exception exception;
                        // A schema failure is thrown before anything is stored, so a bad engine
                        // file leaves _engineStore unchanged.
                        xmlstore.IsSchemaValid(out exception);
                        if (exception != null)
                        {
                            throw exception;
                        }

                        xmlstore.Open(accessType.ReadOnly);

                        // The assembly is loaded from the folder where iMobilityService.exe is
                        // installed, combined with the file name from the map.
                        IDataStorePath path = new FromApplicationInstalledPath(@"iMobilityService.exe");
                        var syspath = path.GetStorePath();

                        var dllpath = Path.Combine(syspath, assembly);

                        _engineDataAssembly = Assembly.LoadFrom(dllpath);

                        if (_engineDataAssembly != null)
                        {
                            foreach (var item in configItems)
                            {
                                assemblyName = null;
                                // The out holder is reused for each item's outer XML; a failed
                                // read leaves it null.
                                xmlstore.GetItemAsOuterXml(item.XPath, out assemblyName);
                                var output = assemblyName as string;

                                // Items that need deserialization become instances of their
                                // ClassPath type; when the type is not found in the assembly, the
                                // item is skipped and never stored.
                                if (item.NeedsDeserialization())
                                {
                                    var classToLoad = _engineDataAssembly.GetType(item.ClassPath);

                                    if (classToLoad != null)
                                    {
                                        ProcessGenericTypes(ref output, classToLoad);

                                        // The instance from CreateInstance is replaced at once by
                                        // the deserialized object; a deserialization failure
                                        // stores null under the key.
                                        var o = Activator.CreateInstance(classToLoad);
                                        o = DeserializeFromXML(output, classToLoad);

                                        _engineStore.SetItem(item.Key, o);
                                    }
                                }
                                else
                                {
                                    // Items that don't need deserialization are stored as the raw
                                    // outer-XML string; GetEngineStoreItem<string> reads them that
                                    // way.
                                    _engineStore.SetItem(item.Key, assemblyName);
                                }
                            }

                            // Must be set before the two reloads below, because they read the
                            // Engine item through GetEngineStoreItem, which returns null while
                            // _isInitialized is false.
                            _isInitialized = true;
                            isSuccess = true;

                            //Reload the policies based on the Priority
                            this.ReloadDirectoryDictionary();
                            this.ReloadPolicyDictionary();

                            // Client-mode setup and the full network directory import each run on
                            // their own thread, in parallel with the rest of initialization.
                            System.Threading.Thread alwaysRunThread =
                                ManagedThread.CreateThread("Always Run Policy",
                                   new System.Threading.ThreadStart(this.SetClientMode));
                            alwaysRunThread.Start();

                            System.Threading.Thread ntwkImportThread =
                                ManagedThread.CreateThread("NtwkImport",
                                   new System.Threading.ThreadStart(this.ImportNetworks));
                            ntwkImportThread.Start();
                        }

                        // Disposed once items are read; when an exception is thrown earlier, it
                        // propagates to the caller without reaching this line.
                        xmlstore.Dispose();
                    }
                }
            }

            // Runs whether or not the load succeeded, so bus variables are refreshed after every
            // attempt.
            NotifyBusPlugins();
            return isSuccess;
        }

        //If a url is specified ensure that the previous run open mode is cleaned   
        private void CleanStartupFolder()
        {
            // Deletes "<product title>.lnk" from the Windows Startup folder so launch-at-logon is
            // left to the Run registry value set by SetClientMode. Errors are logged.
            try
            {
                string startup = FileUtilities.WindowsStartupFolderPath();
                string productstring = WinProgram.GetProductTitle();
                string productShortcut = string.Format("{0}.lnk", productstring);
                string prevfilename = Path.Combine(startup, productShortcut);
                if (File.Exists(prevfilename))
                {
                    File.Delete(prevfilename);
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        public string GetClientMode()
        {
            // Returns the value of the first non-null platform property, or null when there is no
            // Engine item or no property list.
            string clientMode = null;

            var engine = GetEngineStoreItem<Engine>("Engine");

            if (engine != null && engine.PlatformConfig != null && engine.PlatformConfig.Properties != null)
            {
                var item = engine.PlatformConfig.Properties.FirstOrDefault(o => o != null);
                clientMode = item == null ? null : item.Value;
            }
            return clientMode;
        }

        private void SetClientMode()
        {
            // Runs on its own thread. It turns the configured ClientMode into the "OMClient" value
            // under the Windows Run registry key, or clears that value. With no ClientMode
            // configured, it points the value at iMobility.exe with " /s".
            try
            {
                CleanStartupFolder();

                var clientPath = ActivePath.GetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath");

                var engine = GetEngineStoreItem<Engine>("Engine");
                if (engine != null && engine.PlatformConfig != null && engine.PlatformConfig.Properties != null)
                {
                    // An empty property list falls back to the same default as a missing list:
                    // iMobility.exe with " /s".
                    if (engine.PlatformConfig.Properties.Count == 0)
                    {
                        _log.Info("Client mode not set in config file. Defaulting to open_mobile");

                        var filename = "iMobility.exe";
                        var filepath = Path.Combine(clientPath, filename);
                        if (File.Exists(filepath))
                        {
                            filepath += " /s";
                            _log.Info("Setting client path {0} in run registry ", filepath);
                            ActivePath.SetRegistryValue(Consts.LocalMachine_WindowsRunRegistryPath, "OMClient", filepath);
                        }
                        else
                        {
                            _log.Info("Error setting client launch mode. File {0} not found", filepath);
                        }
                    }
                    else
                    {
                        // Each ClientMode property is processed in turn, so a later one overwrites
                        // the Run value written by an earlier one.
                        foreach (var item in engine.PlatformConfig.Properties)
                        {
                            var clientMode = item as ClientMode;
                            if (clientMode != null)
                            {
                                var filename = string.Empty;
                                var mode = clientMode.Value;

                                if (!string.IsNullOrEmpty(mode))
                                {
                                    _log.Info("Configured Always Run policy mode {0}", mode);
                                    // Mode strings are matched case-sensitively. An unknown mode
                                    // leaves filename empty, so the path below is the AppDataPath
                                    // folder itself; File.Exists is false for a directory, so only
                                    // an error is logged.
                                    switch (mode)
                                    {
                                        case "open_mobile_lite": filename = "OMLite.exe"; break;
                                        case "open_mobile": filename = "iMobility.exe"; break;
                                        case "user_option":
                                            {
                                                // "user_option" clears the Run value first and
                                                // re-adds iMobility.exe only when the user enabled
                                                // run on startup; otherwise the method returns.
                                                DeleteClientModeSetting();
                                                bool userstartup = HasUserEnabledClientRunOnStartup();
                                                if (userstartup)
                                                {
                                                    filename = "iMobility.exe";
                                                    break;
                                                }
                                                _log.Info("User Option Set to not launch client on startup");
                                                // return leaves the whole method, so any later
                                                // ClientMode properties are not processed.
                                                return;
                                            }

                                        case "no_show":
                                            _log.Info("Clearing OM from run registry ");
                                            // "no_show" clears the Run value and ends processing.
                                            DeleteClientModeSetting();
                                            return;
                                        default: break;
                                    }

                                    var filepath = Path.Combine(clientPath, filename);
                                    if (File.Exists(filepath))
                                    {
                                        _log.Info("Setting client path {0} in run registry ", filepath);
                                        // " /s" is added only for iMobility.exe, after File.Exists
                                        // has checked the bare path; an OMLite.exe entry gets no
                                        // switch.
                                        if (filename.Equals("iMobility.exe"))
                                        {
                                            filepath += " /s";
                                        }
                                        ActivePath.SetRegistryValue(Consts.LocalMachine_WindowsRunRegistryPath, "OMClient", filepath);
                                    }
                                    else
                                    {
                                        _log.Info("Error setting client launch mode. File {0} not found", filepath);
                                    }
                                }
                                else
                                {
                                    _log.Info("Error: no value specified in ClientMode");
                                }
                            }
                        }
                    }
                }
                else
                {
                    // No platform properties at all: same default as an empty list.
                    _log.Info("Client mode not set in config file. Defaulting to open_mobile");

                    var filename = "iMobility.exe";
                    var filepath = Path.Combine(clientPath, filename);
                    if (File.Exists(filepath))
                    {
                        filepath += " /s";
                        _log.Info("Setting client path {0} in run registry ", filepath);
                        ActivePath.SetRegistryValue(Consts.LocalMachine_WindowsRunRegistryPath, "OMClient", filepath);
                    }
                    else
                    {
                        _log.Info("Error setting client launch mode. File {0} not found", filepath);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        private void DeleteClientModeSetting()
        {
            try
            {
                // The value is set to an empty string, not deleted; it is written only when it
                // currently holds something.
                var path = ActivePath.GetRegistryValue(
                    Consts.LocalMachine_WindowsRunRegistryPath, "OMClient");
                if (!string.IsNullOrEmpty(path))
                {
                    ActivePath.SetRegistryValue(
                        Consts.LocalMachine_WindowsRunRegistryPath, "OMClient", string.Empty);
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
        }

        private void ImportNetworks()
        {
            // Full directory import; NetworkDirectoryImportDoneEvent(true) marks a full update and
            // is dispatched only on success.
            NetworkDirectoryImporter ndi = new NetworkDirectoryImporter();
            var b = ndi.CompleteUpdate();

            if (b)
            {
                _log.Info("Network directory import completed, full update =  true");
                MobilityEngineEventDispatcher.DispatchEvent(
                    new NetworkDirectoryImportDoneEvent(true));
            }
        }

        public void NotifyBusPlugins()
        {
            // Publishes the profile, directory and policy versions, account, language, OS, product
            // version and FH database version as system bus variables, then a separate "test"
            // variable.
            Profile profile = GetProfileProperties();

            var profileInfo = profile.FormattedProfileVariable;

            //
            // directory ID and version on bus
            //
            string allVersions;
            // Builds "phonebookid=..." entries joined with '&', excluding Dial directories.
            GetAllDirectoryVersions(out allVersions);

            //
            // policy ID and version on bus
            //
            var policyVersions = string.Empty;
            GetAllPolicyVersions(out policyVersions);
            var fhVersion = GetFHDBVersion();

            EPCmdProxy.Instance.SetBusVariables(
                new BusVariable("profileID", profileInfo, EnumVarMode.System),
                new BusVariable("directoryID", allVersions, EnumVarMode.System),
                new BusVariable("policyID", policyVersions, EnumVarMode.System),
                new BusVariable("accountID", profile.AccountID, EnumVarMode.System),
                new BusVariable("language", GetLanguage(), EnumVarMode.System),
                new BusVariable("os", WinVersion.OsShortName, EnumVarMode.System),
                new BusVariable("version", WinProgram.ProductVersion, EnumVarMode.System),
                new BusVariable("fhisv2", fhVersion, EnumVarMode.System));

            string test = string.Empty;
            // "test" is "true" when the profile Status is "test" (any case), otherwise empty.
            if (profile.Status.Equals("test", StringComparison.InvariantCultureIgnoreCase))
            {
                test = "true";
            }

            EPCmdProxy.Instance.SetBusVariable(new BusVariable("test", test, EnumVarMode.System), true);
        }

        private string GetFHDBVersion()
        {
            var fhDbInterface = new FHDatabase();
            return fhDbInterface.GetFHDBVersion();
        }

        // Inform brownlist txn handler to reload paranoid hosts and overdue hosts.
        public void ReLoadBrownListConfig()
        {
            // Uninitialize then Initialize makes the brown-list updater reread its configuration.
            BrownListUpdater.Instance.Uninitialize();
            BrownListUpdater.Instance.Initialize();
        }

        private void ProcessGenericTypes(ref string xmlBlob, Type classToLoad)
        {
            // XmlSerializer needs a root element named after the class, so whatever the store
            // returned for a GenericString or GenericInt item is wrapped in that element. Example:
            // blob B becomes "<GenericInt>B</GenericInt>". Other classes are left alone.
            var startDecl = string.Empty;
            var endDecl = string.Empty;

            if (classToLoad.Name == "GenericString")
            {
                startDecl = "<GenericString>";
                endDecl = "</GenericString>";
                xmlBlob = startDecl + xmlBlob + endDecl;
            }
            else if (classToLoad.Name == "GenericInt")
            {
                startDecl = "<GenericInt>";
                endDecl = "</GenericInt>";
                xmlBlob = startDecl + xmlBlob + endDecl;
            }
        }
        private object DeserializeFromXML(string xml, Type classToLoad)
        {
            // Null or empty XML returns null without trying; any deserialization exception is
            // swallowed and also returns null.
            object o = null;
            try
            {
                if (!string.IsNullOrEmpty(xml))
                {
                    using (TextReader reader = new StringReader(xml))
                    {
                        var serializer = new XmlSerializer(classToLoad);
                        o = serializer.Deserialize(reader);
                    }
                }
            }
            catch
            {
            }
            return o;
        }

        private T DeserializeFromXml<T>(string xml)
        {
            // The cast of a null result works for the reference types this class deserializes.
            return (T)DeserializeFromXML(xml, typeof(T));
        }

        public static ConfigManager ConfigManagerInstance { get; private set; }

        /// <summary>
        /// The static constructor creates the only instance; the private constructor stops other
        /// code from creating more.
        /// </summary>
        static ConfigManager()
        {
            ConfigManagerInstance = new ConfigManager();
        }

        private ConfigManager()
        {
        }

        public bool ReloadEngineStore()
        {
            // Rebuilds the engine map and engine store and re-initializes every dependent helper.
            // It returns the CreateEngineStore result, or false on exception.
            bool status = false;
            try
            {
                var factory = new DataStoreFactory();

                // Cleared first so getters return defaults while the stores are swapped;
                // CreateEngineStore sets it again on success.
                _isInitialized = false;
                _engineMapStore = null;

                factory = new DataStoreFactory();
                factory.CreateStore(engineConfigMap);
                factory.DataStore.Open(accessType.ReadOnly);
                _engineMapStore = factory.DataStore as IXML;
                // Read here, before the new engine store is created, and compared later by
                // ReInitializeDSLServiceName.
                var dslServiceName = GetPrevAdminPrefDSLServiceName();
                _engineStore = null;
                factory = new DataStoreFactory();
                factory.CreateStore(engineStoreName);
                IDatastoreDescriptor engineStoreDescriptor = factory.DataStore.DatastoreInfo;  // Config descriptor
                _engineStore = factory.DataStore as IMap;
                // Also rebuilds the policy and directory dictionaries, restarts the client-mode
                // and import threads, and refreshes the bus.
                status = CreateEngineStore(engineStoreDescriptor);
                _policyManager.ReInitialize();
                _usageLimitsHelper.Initialize();
                var fhDatabase = new FHDatabase();
                fhDatabase.ReInitialize();

                _notificationsHelper.Initialize();
                _npCfgHelper.Initialize();

                SetAmIOnURLs();
                // Rebuilt under the threshold lock so ThresholdReached never sees a half-built
                // object.
                ReloadThresholdConfiguration();
                // Runs last, once the new Connectivity element is loaded.
                ReInitializeDSLServiceName(dslServiceName);
            }
            catch (Exception e)
            {
                _log.Error(e);
                status = false;
            }
            return status;
        }

        private void SetAmIOnURLs()
        {
            // A null config (no AmIOn section) is passed to AmIOnHelper.Configure as is.
            AmIOnConfig cfg = GetAmIOnConfig();
            AmIOnHelper.Configure(cfg);
        }

        private void ReInitializeDSLServiceName(string prevAdminDSLServiceName)
        {
            try
            {
                // Updates the user's DSL service name when the admin value changed. The user value
                // is replaced only when it still equals the old admin value or the old value was
                // empty. Example: old "A", new "B", user "A" becomes "B"; user "C" stays "C".
                if (!IsMediaSupported(EnumMediaType.DSL))
                {
                    // do not need to do anything
                    return;
                }

                // An empty new admin value leaves the user preference untouched.
                var newAdminServiceName = GetAdminConfigDSLServiceName();
                if (string.IsNullOrEmpty(newAdminServiceName))
                {
                    // admin configured dsl service name is invalid
                    return;
                }

                if (newAdminServiceName == prevAdminDSLServiceName)
                {
                    // nothing changed here
                    return;
                }

                var userPrefDslServiceName = "";
                GetUserPrefDSLServiceName(out userPrefDslServiceName);

                if ((userPrefDslServiceName == prevAdminDSLServiceName) ||
                    (String.IsNullOrEmpty(prevAdminDSLServiceName)))
                {
                    // this means that user pref service name was derived from
                    // admin configured dsl service name, so change this userpref as well.
                    SetUserPrefDSLServiceName(newAdminServiceName);
                    _log.Info("The DSL servicename changed to: {0}", newAdminServiceName);
                }
            }
            catch (Exception e)
            {
                _log.Info(e);
            }
        }

        private string GetPrevAdminPrefDSLServiceName()
        {
            // Empty when DSL is not a supported medium or when reading throws.
            string prevAdminPrefDslServiceName = "";
            try
            {
                if (!IsMediaSupported(EnumMediaType.DSL))
                {
                    // do not need to do anything
                    return prevAdminPrefDslServiceName;
                }

                prevAdminPrefDslServiceName = GetAdminConfigDSLServiceName();

                return prevAdminPrefDslServiceName;
            }
            catch (Exception e)
            {
                _log.Info(e);
            }
            return prevAdminPrefDslServiceName;
        }

        public List<string> GetSniffHostNames(AmIOnConfig config)
        {
            var hostnames = new List<string>();
            try
            {
                foreach (var url in config.UrlList)
                {
                    var srv = new Uri(url.Url);
                    var domain = srv.GetComponents(UriComponents.Host, UriFormat.Unescaped);
                    hostnames.Add(domain);
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
            return hostnames;
        }

        public bool ReloadProfileStore()
        {
            // Reopens the profile store and records the current time as LastUpdated for the active
            // profile. _isInitialized ends true only when the schema check passes.
            _isInitialized = false;
            _profileStore = null;
            var factory = new DataStoreFactory();
            factory.CreateStore(profileStoreName);
            factory.DataStore.Open(accessType.ReadOnly);
            _profileStore = factory.DataStore as IXML;
            string activeProfileId = ActivePath.GetActiveProfileId();
            SetProfileLastUpdate(activeProfileId, DateTime.Now);
            Exception exception;
            bool status = _profileStore.IsSchemaValid(out exception);
            if (!status)
            {
                return false;
            }
            _isInitialized = true;
            return true;
        }

        public bool ReloadUserPreferences()
        {
            try
            {
                // Cleared during the reload; when validation, repair or Open throws, it stays
                // false and the method returns false.
                _isInitialized = false;
                ValidateAndFixUserPref(userprefStoreName);
                (_userPrefStore as IDataStore).Open(accessType.ReadWrite);
                _isInitialized = true;
                return true;
            }
            catch
            {
                _log.Info("Failed to reload EngineUserPref.xml");
            }
            return false;
        }
        #region Get methods

        public List<string> GetAvailableNetworkFilters()
        {
            // Null before initialization, empty when there are no filters. Otherwise it holds the
            // outer XML of the first /Filters/Filter node and of every sibling node after it.
            if (!_isInitialized)
            {
                return null;
            }
            // get the list of network filters
            var networkFilters = new List<string>();
            try
            {
                var o = GetEngineStoreItem<string>("Filters");
                if (!string.IsNullOrEmpty(o))
                {
                    var networkMap = o;
                    var doc = new XmlDocument();
                    // A null resolver stops the XmlDocument from fetching external resources while
                    // loading the string.
                    doc.XmlResolver = null;
                    doc.LoadXml(networkMap);
                    var filterNode = doc.SelectSingleNode("/Filters/Filter");
                    while (filterNode != null)
                    {
                        networkFilters.Add(filterNode.OuterXml);
                        filterNode = filterNode.NextSibling;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
            return networkFilters;
        }

        public long GetScanTimerInterval()
        {
            // Returns 0 in all cases.
            return (long)0;
        }
        #endregion
        #endregion

        #region MobileBroadband configuration methods

        /// <summary>
        /// Get all Mobile broadband configuration settings.
        /// This API should be called on client startAm I On Cycle, resume from suspend 
        /// </summary>
        /// <param name="isUpdate">true if this is an update call from C#</param>
        public void ReloadMBConfigurations(bool isUpdate)
        {
            // Built through the singleton, then handed to MBHelper. Only an update call also makes
            // the running MB helper reload.
            MBConfigInfo mbConfigInfo = new MBConfigInfo();

            mbConfigInfo = ConfigManagerInstance.GetAllMBConfigurations();

            MBHelper.SetMBConfigurationParams(mbConfigInfo);
            if (isUpdate)
            {
                sydeTix.MB.MBHelper.Instance.ReloadMBConfig();
            }
        }

        /// <summary>
        /// update the user preference for band, bearer, radio  and scan mode prefference
        /// </summary>
        /// <param name="deviceId"></param>
        public void ReloadUserPrefByDevice(string deviceId)
        {
            // Refreshes only the user-preference fields of the MB configuration MBHelper already
            // holds for this device; the admin fields there are kept.
            MBConfigInfo mbConfigInfo = new MBConfigInfo();

            //Load user preference for Bearer mode
            EnumBearerType userBearerType;
            // Bearer, radio and band readers try the device's MobileDataEx path first and fall
            // back to the older MobileData path. Their out values keep defaults when nothing is
            // stored.
            GetUserPrefMBBearerSelection(out userBearerType, deviceId);
            mbConfigInfo.UserPrefBearer = userBearerType;

            //Load user preference for MB radio
            EnumRadioState configuredMBRadio;
            GetUserPrefMBRadioSelection(out configuredMBRadio, deviceId);
            mbConfigInfo.UserPrefMBRadio = configuredMBRadio;

            //Load user preference for Band
            EnumMBNetworkScanMode UserPrefScanMode;
            EnumBandType userBandType;
            GetUserPrefMBBandSelection(out userBandType, deviceId);
            mbConfigInfo.UserPrefBand = userBandType;

            string UserPrefNetworkNumber;
            // Scan-mode reading falls back to the older path only when the device entry is absent.
            GetUserPrefMBNetworkScanMode(out UserPrefScanMode, out UserPrefNetworkNumber, deviceId);
            mbConfigInfo.UserPrefNetworkNumber = UserPrefNetworkNumber;
            mbConfigInfo.UserPrefScanMode = UserPrefScanMode;

            // Get the existing configuration.
            var existingConfig = sydeTix.MB.MBHelper.GetMBConfigurationParams();
            existingConfig.UserPrefBand = userBandType;
            existingConfig.UserPrefBearer = userBearerType;
            existingConfig.UserPrefMBRadio = configuredMBRadio;
            existingConfig.UserPrefNetworkNumber = UserPrefNetworkNumber;
            existingConfig.UserPrefScanMode = UserPrefScanMode;

            // Writes back the object fetched above with only the five user fields replaced.
            sydeTix.MB.MBHelper.SetMBConfigurationParams(existingConfig);
        }

        /// <summary>
        /// Get the admin & UserPref settings for Mobile Broadband Settings from ConfigMgr
        /// </summary>
        /// <returns> MBConfigInfo : Object containing the  MB Settings</returns>
        private MBConfigInfo GetAllMBConfigurations()
        {
            // Collects the admin MB permissions, the MobileData APN directories, the user-defined
            // APN list and the MB enable state into one MBConfigInfo.
            MBConfigInfo cfgInfo = new MBConfigInfo();

            var dictionary = new Dictionary<string, MBNetworkDirectory>();
            var allowedMBNetworkScanType =
                EnumMBNetworkScanType.AllNetworks;
            cfgInfo.IsBearerSelectionAllowed = IsBearerSelectionAllowed();
            cfgInfo.IsMBRadioSelectionAllowed = IsMBRadioSelectionAllowed();
            cfgInfo.IsBandSelectionAllowed = IsBandSelectionAllowed();
            cfgInfo.IsUserAllowedAPNEdit = IsUserAPNEditAllowed();
            cfgInfo.IsRoamingAllowed = IsRoamingAllowed();
            // allowedMBNetworkScanType is set only from the configuration's Manual value; it stays
            // AllNetworks when selection is not allowed.
            cfgInfo.IsNetworkModeSelectionAllowed = IsMBNetworkSelectionAllowed(out allowedMBNetworkScanType);
            cfgInfo.AllowedManualNetworks = allowedMBNetworkScanType;
            cfgInfo.IsSMSAllowed = IsSMSAllowed();
            cfgInfo.IsMEPUnlockAllowed = IsMEPUnlockAllowed();
            cfgInfo.DisplayCausecodesAllowed = DisplayCausecodesAllowed();
            cfgInfo.SetRestrictedCausecodeList(GetRestrictedCausecodeList());

            // Get all the settings from VDB of APN directories.
            var directories = new Dictionary<string, DirectoryProperties>();
            // Only directories with a file name are kept, keyed by DirectoryID; the first
            // directory seen wins when an id repeats.
            var ret = GetDirectoriesByMedia(EnumMediaType.MobileData, ref directories);
            if (ret)
            {
                foreach (var kvp in directories)
                {
                    DirectoryProperties dirProperties = kvp.Value;
                    if (string.IsNullOrEmpty(dirProperties.DirectoryFileName))
                    {
                        continue;
                    }
                    var networkDir = new MBNetworkDirectory();
                    networkDir.AccountName = dirProperties.Account != null ? dirProperties.Account.Name : string.Empty;
                    networkDir.DirectoryFileName = dirProperties.DirectoryFileName;
                    networkDir.DirectoryIcon = dirProperties.Icon;
                    if (!dictionary.ContainsKey(dirProperties.DirectoryID))
                    {
                        dictionary.Add(dirProperties.DirectoryID, networkDir);
                    }
                }
                cfgInfo.SetAPNDirectories(dictionary);
            }

            //Load user defined APN List
            var apnInfoList = new List<ApnInfo>();
            // The APN list is set only when the user store held APN data.
            if (GetUserDefinedAPNList(ref apnInfoList))
            {
                cfgInfo.GetAPNList = apnInfoList;
            }
            
            //Get MB Media is enabled flag, if not provided admin config... default to true
            if (IsMediaSupported(EnumMediaType.MobileData))
            {
                if (AllowUserToDisableMedia(EnumMediaType.MobileData))
                {
                    cfgInfo.EnableMBSupport = IsMBFunctionalityEnabled();
                }
                else
                {
                    cfgInfo.EnableMBSupport = true;
                }
            }
            else
            {
                cfgInfo.EnableMBSupport = false;
            }

            return cfgInfo;
        }

        public bool IsMBFunctionalityEnabled()
        {
            // True unless the MobileData preference is "no" (any case). GetAllWirelessPreferences
            // turns an empty preference into "Yes", and a read exception also gives true.
            bool bEnabled = true;

            try
            {
                List<ClientPreference> userPrefList = GetAllWirelessPreferences();

                foreach (ClientPreference pref in userPrefList)
                {
                    if (pref.PreferenceName == EnumMediaType.MobileData.ToString())
                    {
                        string strPref = pref.PreferenceValue as string;
                        if (string.Equals(strPref, "no", StringComparison.OrdinalIgnoreCase))
                        {
                            bEnabled = false;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
                bEnabled = true;
            }

            return bEnabled;
        }

        public bool IsUserAPNEditAllowed()
        {
            var mb = GetSupportedMediaMobileBroadband();
            // Passes true to IsEnabled where the other MB flags pass false.
            return mb != null && mb.EndUserNetworkConfig.IsEnabled(true);
        }

        private AbstractSupportedMediaType GetSupportedMedia(EnumMediaType media)
        {
            // Maps a media type to its SupportedMedia section; an unmapped type, or missing
            // Connectivity or SupportedMedia, gives null.
            Connectivity connectivity = GetConnectivityObject();
            AbstractSupportedMediaType supportedMedia = null;

            if (connectivity != null && connectivity.SupportedMedia != null)
            {
                switch (media)
                {
                    case EnumMediaType.WiFi:
                        supportedMedia = connectivity.SupportedMedia.WiFi;
                        break;
                    case EnumMediaType.Ethernet:
                        supportedMedia = connectivity.SupportedMedia.Ethernet;
                        break;
                    case EnumMediaType.MobileData:
                        supportedMedia = connectivity.SupportedMedia.MobileBroadband;
                        break;
                    case EnumMediaType.Dial:
                        supportedMedia = connectivity.SupportedMedia.Dial;
                        break;
                    case EnumMediaType.DSL:
                        supportedMedia = connectivity.SupportedMedia.DSL;
                        break;
                    default:
                        break;
                }
            }

            return supportedMedia;
        }

        private SupportedMediaMobileBroadband GetSupportedMediaMobileBroadband()
        {
            Connectivity connectivity = GetConnectivityObject();

            if ((connectivity == null) || (connectivity.SupportedMedia == null))
            {
                return null;
            }

            return connectivity.SupportedMedia.MobileBroadband;
        }

        private SupportedMediaWiFi GetSupportedMediaWiFi()
        {
            Connectivity connectivity = GetConnectivityObject();

            if ((connectivity == null) || (connectivity.SupportedMedia == null))
            {
                return null;
            }

            return connectivity.SupportedMedia.WiFi;
        }

        public bool IsClientStartupManagedByUser()
        {
            // True when any platform property has the value "user_option".
            var engine = GetEngineStoreItem<Engine>("Engine");

            if (engine != null && engine.PlatformConfig != null && engine.PlatformConfig.Properties != null)
            {
                return engine.PlatformConfig.Properties.Any(o => o != null && o.Value == "user_option");
            }
            return false;
        }

        public Dictionary<EnumMediaType, bool> GetUserControlledMedia() 
        {
            // Only MobileData and WiFi are reported, each with whether users may disable it.
            var media = new [] { EnumMediaType.MobileData, EnumMediaType.WiFi };
            return media.ToDictionary(o => o, o => AllowUserToDisableMedia(o));
        }

        private bool AllowUserToDisableMedia(EnumMediaType media)
        {
            var supportedMedia = GetSupportedMedia(media);
            // True unless the section's AllowUserToDisable is "no" (any case); a missing section
            // gives false.
            return supportedMedia != null && ! string.Equals(supportedMedia.AllowUserToDisable, "no", StringComparison.OrdinalIgnoreCase);
        } 

        public bool IsBearerSelectionAllowed()
        {
            var mb = GetSupportedMediaMobileBroadband();
            return mb != null && mb.BearerSelection.IsEnabled(false);
        }

        public bool IsMBRadioSelectionAllowed()
        {
            var mb = GetSupportedMediaMobileBroadband();
            // Radio selection is allowed whenever the MB section exists; no separate flag is read.
            return mb != null;
        }

        public bool IsBandSelectionAllowed()
        {
            var mb = GetSupportedMediaMobileBroadband();
            return mb != null && mb.BandSelection.IsEnabled(false);
        }

        public bool DisplayCausecodesAllowed()
        {
            var mb = GetSupportedMediaMobileBroadband();
            return mb != null && mb.DisplayCausecodes.IsEnabled(false);
        }

        public Dictionary<string, List<string>> GetRestrictedCausecodeList()
        {
            // Groups cause codes by category ID, e.g. categories "A" {1,2} and "A" {3} merge into
            // "A" → [1,2,3]. It is empty when the MB section or its categories are missing.
            var causeCodes = new Dictionary<string, List<string>>();
            var mb = GetSupportedMediaMobileBroadband();
            if (mb != null && mb.RestrictedCauseCodes != null && mb.RestrictedCauseCodes.Categories != null)
            {
                foreach (var category in mb.RestrictedCauseCodes.Categories)
                {
                    foreach (var modemCauseCode in category.CauseCode)
                    {
                        List<string> causeCodeAndReasonList;
                        var exist = causeCodes.TryGetValue(category.ID, out causeCodeAndReasonList);
                        if (exist)
                        {
                            causeCodeAndReasonList.Add(modemCauseCode);
                        }
                        else
                        {
                            causeCodes.Add(category.ID, new List<string> { modemCauseCode });
                        }
                    }
                }
            }
            return causeCodes;
        }

        public bool IsSMSAllowed()
        {
            var mb = GetSupportedMediaMobileBroadband();
            return mb != null && mb.SMS.IsEnabled(false);
        }

        public bool IsMEPUnlockAllowed()
        {
            var mb = GetSupportedMediaMobileBroadband();
            return mb != null && mb.NetworkLock != null && mb.NetworkLock.UnlockAllowed.IsEnabled(false);
        }

        public bool IsRoamingAllowed()
        {
            var mb = GetSupportedMediaMobileBroadband();
            return mb != null && mb.Roaming.IsEnabled(false);
        }

        public bool IsCampusWiFiNetworkSettingsEnabled()
        {
            return true;
        }

        public bool ThresholdReached(EnumMediaType media, long bytesSent, long bytesRcvd, ref bool byTimeInterval)
        {
            // Takes the lock that ReloadThresholdConfiguration takes, so a check never sees the
            // policies while they are being swapped. Returns false when no policies were built.
            lock (_thresholdPolicyInUse)
            {
                return _thresholdPolicies != null && _thresholdPolicies.ThresholdReached(media, bytesSent, bytesRcvd, ref byTimeInterval);
            }
        }

        private void ReloadThresholdConfiguration()
        {
            lock (_thresholdPolicyInUse)
            {
                // update the threshold policies
                _thresholdPolicies = GetThresholdPolicies();
            }
        }

        private ThresholdPolicies GetThresholdPolicies()
        {
            // Builds WiFi, MB and Ethernet threshold policies from the profile. Byte limits are
            // converted from MB to bytes and time limits from seconds to milliseconds. An
            // exception part-way returns the policies added so far.
            var thresholdPolicies = new ThresholdPolicies();
            try
            {
                //
                // Create Wi-fi threshold configuration
                //
                List<Threshold> thresholds = GetUsageThresholdByMedia(EnumMediaType.WiFi);
                if (thresholds != null && thresholds.Count > 0)
                {
                    foreach (Threshold threshold in thresholds)
                    {
                        var wifiPolicy = new WiFiThresholdPolicy();

                        // Anything other than ByBytesUsed is treated as a time-interval threshold.
                        if (threshold.ThresholdFilter == ThresholdType.ByBytesUsed)
                        {
                            wifiPolicy.PolicyByDataUsage = true;
                            long bytesUsed;
                            // "10" gives 10*1024*1024 = 10,485,760 bytes. Text that doesn't parse
                            // turns byte-based checking off for this policy instead of using 0.
                            if (long.TryParse(threshold.BytesLimit, out bytesUsed))
                            {
                                wifiPolicy.BytesUsed = bytesUsed*KILOBYTES_IN_MB*BYTES_IN_KB;
                            }
                            else
                            {
                                wifiPolicy.PolicyByDataUsage = false;
                            }
                        }
                        else // Time Interval
                        {
                            wifiPolicy.PolicyByTimeInterval = true;
                            long interval;
                            if (long.TryParse(threshold.TimeLimit, out interval))
                            {
                                // "60" gives 60*1000 = 60000 ms; text that doesn't parse turns
                                // time-based checking off.
                                wifiPolicy.TimeInterval = interval*MILLISECONDS_IN_SECOND;
                            }
                            else
                            {
                                wifiPolicy.PolicyByTimeInterval = false;
                            }
                        }

                        if (!string.IsNullOrEmpty(threshold.ProvisionerType))
                        {
                            // Matching is case-insensitive; an unknown value or an empty one maps
                            // to UNKNOWN.
                            switch (threshold.ProvisionerType.ToLower())
                            {
                                case "personal":
                                    wifiPolicy.ProvisionerType = sydeTix.SQM.SQMRecord.ConditionProvisionerType.PERSONAL;
                                    break;
                                case "provisioned":
                                    wifiPolicy.ProvisionerType = sydeTix.SQM.SQMRecord.ConditionProvisionerType.PROVISIONED;
                                    break;
                                case "unknown":
                                    wifiPolicy.ProvisionerType = sydeTix.SQM.SQMRecord.ConditionProvisionerType.UNKNOWN;
                                    break;
                                default:
                                    wifiPolicy.ProvisionerType = sydeTix.SQM.SQMRecord.ConditionProvisionerType.UNKNOWN;
                                    break;
                            }
                        }
                        else
                        {
                            wifiPolicy.ProvisionerType = sydeTix.SQM.SQMRecord.ConditionProvisionerType.UNKNOWN;
                        }

                        thresholdPolicies.AddWiFiPolicy(wifiPolicy);
                    }
                }

                //
                // Create MB threshold configuration
                //
                thresholds = GetUsageThresholdByMedia(EnumMediaType.MobileData);
                if (thresholds != null && thresholds.Count > 0)
                {
                    foreach (Threshold threshold in thresholds)
                    {
                        var mbPolicy = new MBThresholdPolicy();

                        if (threshold.ThresholdFilter == ThresholdType.ByBytesUsed)
                        {
                            mbPolicy.PolicyByDataUsage = true;
                            long bytesUsed = 0;
                            if (long.TryParse(threshold.BytesLimit, out bytesUsed))
                            {
                                mbPolicy.BytesUsed = bytesUsed*KILOBYTES_IN_MB*BYTES_IN_KB;
                            }
                            else
                            {
                                mbPolicy.PolicyByDataUsage = false;
                            }
                        }
                        else // Time Interval
                        {
                            mbPolicy.PolicyByTimeInterval = true;
                            long interval;
                            if (long.TryParse(threshold.TimeLimit, out interval))
                            {
                                mbPolicy.TimeInterval = interval*MILLISECONDS_IN_SECOND;
                            }
                            else
                            {
                                mbPolicy.PolicyByTimeInterval = false;
                            }
                        }

                        if (!string.IsNullOrEmpty(threshold.RoamingNetworks))
                        {
                            // Only "yes" (any case) marks the threshold as applying to roaming;
                            // anything else, or no value, gives false.
                            switch (threshold.RoamingNetworks.ToLower())
                            {
                                case "yes":
                                    mbPolicy.ForRoaming = true;
                                    break;
                                case "no":
                                    mbPolicy.ForRoaming = false;
                                    break;
                                default:
                                    mbPolicy.ForRoaming = false;
                                    break;
                            }
                        }
                        else
                        {
                            mbPolicy.ForRoaming = false;
                        }

                        thresholdPolicies.AddMBPolicy(mbPolicy);
                    }
                }

                //
                // Create Ethernet threshold configuration
                //
                thresholds = GetUsageThresholdByMedia(EnumMediaType.Ethernet);
                if (thresholds != null && thresholds.Count > 0)
                {
                    foreach (Threshold threshold in thresholds)
                    {
                        var enetPolicy = new EthernetThresholdPolicy();

                        if (threshold.ThresholdFilter == ThresholdType.ByBytesUsed)
                        {
                            enetPolicy.PolicyByDataUsage = true;
                            long bytesUsed;
                            if (long.TryParse(threshold.BytesLimit, out bytesUsed))
                            {
                                enetPolicy.BytesUsed = bytesUsed*KILOBYTES_IN_MB*BYTES_IN_KB;
                            }
                            else
                            {
                                enetPolicy.PolicyByDataUsage = false;
                            }
                        }
                        else // Time Interval
                        {
                            enetPolicy.PolicyByTimeInterval = true;
                            long interval;
                            if (long.TryParse(threshold.TimeLimit, out interval))
                            {
                                enetPolicy.TimeInterval = interval*MILLISECONDS_IN_SECOND;
                            }
                            else
                            {
                                enetPolicy.PolicyByTimeInterval = false;
                            }
                        }

                        thresholdPolicies.AddEnetPolicy(enetPolicy);
                    }
                }
            } //try
            catch (Exception)
            {
                //something wrong in profile
            }

            return thresholdPolicies;
        }

        private List<Threshold> GetUsageThresholdByMedia(EnumMediaType media)
        {
            // Returns the section's list, which may be null; an unsupported medium gives an empty
            // list. Both callers check for null and empty.
            AbstractSupportedMediaType supportedMedia = GetSupportedMedia(media);
            if (supportedMedia != null)
            {
                return supportedMedia.Thresholds;
            }
            return new List<Threshold>();
        }

        public HashSet<string> GetCampusWiFiAuthProtocolList()
        {
            var supportedMedia = GetSupportedMediaWiFi();
            if (supportedMedia != null && supportedMedia.CampusNetworkSettings != null && supportedMedia.CampusNetworkSettings.AuthProtocols != null)
            {
                // Names are stored upper-cased in a case-insensitive set, so lookups with any
                // casing match.
                return new HashSet<string>(supportedMedia.CampusNetworkSettings.AuthProtocols.Select(o => o.Name.ToUpper()), StringComparer.OrdinalIgnoreCase);
            }
            return new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        public EnumCampusNetworksPermissionLevel GetCampusNetworks_PermissionLevel()
        {
            var supportedMedia = GetSupportedMediaWiFi();
            var permissionLevel = EnumCampusNetworksPermissionLevel.None;
            // Parses the configured permission level, case-insensitively. ViewEditExport is
            // reduced to ViewEdit when no user is logged on; without a section or value the result
            // is None.
            if (supportedMedia != null && supportedMedia.CampusNetworkSettings != null && !string.IsNullOrEmpty(supportedMedia.CampusNetworkSettings.PermissionLevel) && EnumUtil.TryParse(supportedMedia.CampusNetworkSettings.PermissionLevel, true, out permissionLevel) &&
                permissionLevel == EnumCampusNetworksPermissionLevel.ViewEditExport && String.IsNullOrEmpty(CurrentUserUtils.GetCurrentLoggedInUsername()))
            {
                permissionLevel = EnumCampusNetworksPermissionLevel.ViewEdit;
            }
            return permissionLevel;
        }

        public bool IsMBNetworkSelectionAllowed(out EnumMBNetworkScanType allowedNetworks)
        {
            allowedNetworks = EnumMBNetworkScanType.AllNetworks;
            var mb = GetSupportedMediaMobileBroadband();
            // isAllowed needs both the MB section and an enabled NetworkModeSelection;
            // allowedNetworks stays AllNetworks otherwise.
            bool isAllowed = mb != null && mb.NetworkModeSelection.IsEnabled(false);

            if (isAllowed)
            {
                // A null Manual value is read as empty. "prn" limits scans to preferred networks,
                // "hen" to home networks; "all" and unknown values allow all networks.
                switch ((mb.NetworkModeSelection.Manual ?? string.Empty).ToLower())
                {
                    case "all":
                        break;
                    case "prn":
                        allowedNetworks = EnumMBNetworkScanType.PreferredNetworks;
                        break;
                    case "hen":
                        allowedNetworks = EnumMBNetworkScanType.HomeNetworks;
                        break;
                    default:
                        allowedNetworks = EnumMBNetworkScanType.AllNetworks;
                        break;
                }
            }

            return isAllowed;
        }

        public AutoConnectSettings GetEngineAutoConnectSettings()
        {
            // Derives auto-connect defaults from the profile's AutoConnectNetworks. Without that
            // list every field keeps the default of a new AutoConnectSettings.
            var autoConnectSettings = new AutoConnectSettings();
            Connectivity connectivity = GetConnectivityObject();

            if ((connectivity != null) && (connectivity.AutoConnectNetworks != null))
            {
                autoConnectSettings.ConnectToRoamingMBNetworks = false;

                List<NetworkProperties> autoConnectNetworks = connectivity.AutoConnectNetworks;
                foreach (NetworkProperties net in autoConnectNetworks)
                {
                    // A WiFi entry turns on provisioned or personal auto-connect depending on its
                    // ProvisionerType; other types add nothing.
                    if (net.Media.Equals(EnumMediaType.WiFi.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        if (net.ProvisionerType.Equals("provisioned", StringComparison.OrdinalIgnoreCase))
                        {
                            autoConnectSettings.ConnectToProvisionedNetworks = true;
                        }
                        else if (net.ProvisionerType.Equals("personal", StringComparison.OrdinalIgnoreCase))
                        {
                            autoConnectSettings.ConnectToPersonalNetworks = true;
                        }
                    }
                    else if (net.Media.Equals(EnumMediaType.MobileData.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        // Any MobileData entry enables MB auto-connect; roaming is added only for
                        // "yes".
                        autoConnectSettings.AutoConnectToMBNetworksEnabled = true;

                        // ConnectToRoamingMBNetworks is set only when MBRoamingAllowed is
                        // "yes".
                        if (string.Equals(net.MBRoamingAllowed, "yes", StringComparison.OrdinalIgnoreCase))
                        {
                            autoConnectSettings.ConnectToRoamingMBNetworks = true;
                        }
                    }
                }

                // Campus networks are never set by the profile, so WiFi auto-connect is enabled
                // only by a provisioned or personal entry.
                autoConnectSettings.ConnectToCampusNetworks = false;

                //
                // What if  user has not selected any network for auto connect
                //
                if (!autoConnectSettings.ConnectToProvisionedNetworks &&
                    !autoConnectSettings.ConnectToPersonalNetworks &&
                    !autoConnectSettings.ConnectToCampusNetworks)
                {
                    autoConnectSettings.AutoConnectToWiFiNetworksEnabled = false;
                    autoConnectSettings.AllowEditWiFiSetting = false;
                }
                else
                {
                    autoConnectSettings.AutoConnectToWiFiNetworksEnabled = true;
                    autoConnectSettings.AllowEditWiFiSetting = true;
                }

                // Users may edit the MB setting only when the profile enabled MB auto-connect.
                autoConnectSettings.AllowEditMBSetting = autoConnectSettings.AutoConnectToMBNetworksEnabled;
            }

            return autoConnectSettings;
        }

        public HashSet<EnumMediaType> GetSupportedMedia()
        {
            var connectivity = GetConnectivityObject();
            if (connectivity != null && connectivity.SupportedMedia != null)
            {
                // Empty set when Connectivity or SupportedMedia is missing, so IsMediaSupported is
                // then false for every medium.
                return connectivity.SupportedMedia.GetSupportedMediaList();
            }
            return new HashSet<EnumMediaType>();
        }

        /// <summary>
        /// Gets the service name configured by admin for DSL.
        /// </summary>
        /// <returns></returns>
        public string GetAdminConfigDSLServiceName()
        {
            //
            // Get the Service Name
            //
            var dslServiceName = "";
            // Empty when Connectivity, SupportedMedia or the DSL section is missing; otherwise the
            // configured value, which may itself be null or empty.
            Connectivity connectivity = GetConnectivityObject();
            if ((connectivity == null) || (connectivity.SupportedMedia == null))
            {
                //
                // something wrong config file
                //
                return dslServiceName;
            }

            SupportedMediaDSL dlElement = connectivity.SupportedMedia.DSL;
            if (dlElement != null)
            {
                dslServiceName = dlElement.ServiceName;
            }
            return dslServiceName;
        }

        public bool IsMediaSupported(EnumMediaType media)
        {
            HashSet<EnumMediaType> supportedMedia = GetSupportedMedia();
            return supportedMedia.Contains(media);
        }

        /// <summary>
        /// True when a DSL section exists, even without an Account; the name and format are filled
        /// in only when an Account is present.
        /// </summary>
        public bool GetAdminConfigDSLAccounInfo(out string accountName, out string authFormat)
        {
            accountName = string.Empty;
            authFormat = string.Empty;
            var ret = false;

            var connectivity = GetConnectivityObject();
            if (connectivity == null || connectivity.SupportedMedia == null)
            {
                _log.Info("GetAdminConfigDSLAccountInfo:either connectivity object is invalid or supportedMedia is null");
                return ret;
            }

            var dlElement = connectivity.SupportedMedia.DSL;

            if (dlElement != null)
            {
                if (((AbstractSupportedMediaType)dlElement).Account != null)
                {
                    accountName = ((AbstractSupportedMediaType)dlElement).Account.Name;
                    authFormat = ((AbstractSupportedMediaType) dlElement).Account.AuthFormat;
                }

                ret = true;
            }
            return ret;
        }

        private bool AddxPath(string xPath)
        {
            // Creates every missing element along a slash-separated path in _userPrefStore, from
            // the root down. Example: "A/B/C" checks "A/B"; if that is missing it recurses to
            // check "A", then creates "B" under "A" and finally "C" under "A/B". An empty path
            // returns false.
            var retVal = false;
            var attribs = new List<Dictionary<string, string>>();
            if (xPath.Length > 0)
            {
                var lastIndex = xPath.LastIndexOf('/');
                if (lastIndex < 0)
                {
                    // A single-segment path is created with an empty parent key.
                    retVal = _userPrefStore.CreateStoreItem("", xPath, attribs, "");
                }
                else
                {
                    string key = xPath.Substring(0, lastIndex);
                    string tag = xPath.Substring(lastIndex + 1);
                    object temp = null;
                    if (!_userPrefStore.GetItem(key, out temp) || temp == null)
                    {
                        // If an ancestor can't be created, the whole call fails before the leaf is
                        // attempted.
                        if (!AddxPath(key)) return false;
                    }
                    retVal = _userPrefStore.CreateStoreItem(key, tag, attribs, "");
                }
            }
            return retVal;
        }

        private void ObscurePIN(ref string PIN)
        {
            // Empty or null values pass through unchanged; others are replaced by their
            // KeyCrypto-encrypted form. RevealPIN reverses it, and the shared-connection key uses
            // the same pair.
            if (!string.IsNullOrEmpty(PIN))
            {
                PIN = KeyCrypto.Encrypt(PIN, false);
            }
        }

        private void RevealPIN(ref string PIN)
        {
            if (!string.IsNullOrEmpty(PIN))
            {
                PIN = KeyCrypto.Decrypt(PIN, false);
            }
        }

        public bool GetSIMPinRecord(string IMEI, out bool isPINSaved, out string PIN)
        {
            // Returns true when an IsPINSaved entry exists for this IMEI, even if the PIN itself
            // is then missing. In that case isPINSaved is reset to false.
            var ret = false;
            isPINSaved = false;
            PIN = "";

            if (!_isInitialized)
            {
                return false;
            }

            var keyPath = string.Format(keyUserProfileIsPINSaved, IMEI);
            object o = null;
            if (_userPrefStore.GetItem(keyPath, out o) && o != null)
            {
                ret = true;
                var str = o as string;
                // Any value other than "false" (any case) counts as saved; SaveSIMPIN writes
                // "True".
                isPINSaved = (str.ToLower() == "false" ? false : true);

                if (isPINSaved)
                {
                    keyPath = string.Format(keyUserProfilePIN, IMEI);
                    o = null;
                    if (_userPrefStore.GetItem(keyPath, out o) && o != null)
                    {
                        PIN = o as string;
                        RevealPIN(ref PIN);
                    }
                    else
                    {
                        _log.Info(string.Format("Saved Pin is not present for IMEI {0}", IMEI));
                        isPINSaved = false;
                    }
                }
            }
            else
            {
                _log.Info(string.Format("Pin is not saved for IMEI {0}", IMEI));
            }

            return ret;
        }

        public bool SaveSIMPIN(string IMEI, string PIN)
        {
            if (!_isInitialized)
            {
                return false;
            }

            // Encrypts before storing, so the user store never holds the plain PIN.
            ObscurePIN(ref PIN);

            string savePinDataInnerXML = string.Format(keyUserProfileSimPinRecordInnerXml, true, PIN);
            string savePinKeyPath = string.Format(keyUserProfileSimPinRecordNode, IMEI);

            // Tries to update an existing record first. Failing that, it creates a SimPinRecord
            // with an IMEI attribute. If that also fails it creates the SIMPINSettings path and
            // tries once more.
            var bOk = _userPrefStore.SetStoreItem(savePinKeyPath, savePinDataInnerXML);
            if (!bOk)
            {
                var attribs = new List<Dictionary<string, string>>();
                var tagattrib = new Dictionary<string, string>();
                tagattrib.Add("name", "IMEI");
                tagattrib.Add("value", IMEI);
                attribs.Add(tagattrib);

                bOk = _userPrefStore.CreateStoreItem(
                    keyUserProfileNewSIMPINSettingsNode,
                    keyUserProfileNewSimPinRecordElementName,
                    attribs,
                    savePinDataInnerXML);

                if (!bOk && AddxPath(keyUserProfileNewSIMPINSettingsNode))
                {
                    bOk = _userPrefStore.CreateStoreItem(
                        keyUserProfileNewSIMPINSettingsNode,
                        keyUserProfileNewSimPinRecordElementName,
                        attribs,
                        savePinDataInnerXML);
                }
            }

            return bOk;
        }

        public bool ClearSIMPIN(string IMEI)
        {
            if (!_isInitialized)
            {
                return false;
            }

            // Clearing writes IsPINSaved "False" and an empty PIN rather than removing the record;
            // it uses the per-user store when open, otherwise the common one.
            string savePinDataInnerXML = string.Format(keyUserProfileSimPinRecordInnerXml, false, "");
            string savePinKeyPath = string.Format(keyUserProfileSimPinRecordNode, IMEI);

            var bOk = false;

            if (_userPrefStore != null)
            {
                bOk = _userPrefStore.SetStoreItem(savePinKeyPath, savePinDataInnerXML);
            }
            else if (_userCommonPrefStore != null)
            {
                bOk = _userCommonPrefStore.SetStoreItem(savePinKeyPath, savePinDataInnerXML);
            }
            return bOk;
        }
        #endregion

        #region Annotations API's

        public Dictionary<string, object> GetAnnotationTable()
        {
            // Annotation APIs return fixed values: null table, empty strings, and "en-US" as the
            // global default locale.
            return null;
        }

        public string GetUserPreferredLocale()
        {
            return string.Empty;
        }

        public string GetGlobalDefaultLocale()
        {
            return "en-US";
        }

        public string GetDefaultLocaleForAnnotation(string annotationID)
        {
            return string.Empty;
        }

        public string GetAnnotationTextForLocale(string annotationID, string localeID)
        {
            return string.Empty;
        }

        public string GetAnnotationImage(string annotationID)
        {
            return string.Empty;
        }

        public string GetAnnotationType(string annotationID)
        {
            return string.Empty;
        }

        #endregion annotations

        #region Client specific API's

        public bool AddClientEntry(CookieInfo cookie, List<ClientPreference> clientPreferenceList)
        {
            // Client entry changes go to the client preference store only after initialization;
            // each successful change broadcasts the current client views.
            bool retVal = false;

            if (_isInitialized)
            {
                retVal = _clientPreferenceStore.AddNewClientEntry(cookie, clientPreferenceList);
            }

            if (retVal)
            {
                NotifyClientViewUpdated();
            }
            return retVal;
        }

        public bool RemoveClientEntry(CookieInfo cookie)
        {
            bool retVal = false;

            if (_isInitialized)
            {
                retVal = _clientPreferenceStore.DeleteClientEntry(cookie);
            }

            if (retVal)
            {
                NotifyClientViewUpdated();
            }
            return retVal;
        }

        public bool ReadClientEntry(CookieInfo cookie, ref List<ClientPreference> clientPreference)
        {
            bool retVal = false;

            if (_isInitialized)
            {
                retVal = _clientPreferenceStore.ReadClientEntry(cookie, ref clientPreference);
            }
            return retVal;
        }

        public string ReadClientLocale(CookieInfo cookie)
        {
            string locale = string.Empty;

            if (_isInitialized)
            {
                locale = _clientPreferenceStore.ReadUserPrefSubEntry<string>(cookie, "ClientLocale", string.Empty);
                _log.Info("Client locale from cookie is {0}", locale);
            }
            return locale;
        }

        public string ReadClientName(CookieInfo cookie)
        {
            string clientName = string.Empty;

            if (_isInitialized)
            {
                clientName = _clientPreferenceStore.ReadUserPrefSubEntry<string>(cookie, "ClientName", string.Empty);
                _log.Info("Client name from cookie is {0}", clientName);
            }
            return clientName;
        }

        public bool UpdateClientPreference(CookieInfo cookie, List<ClientPreference> clientPreferenceList)
        {
            bool retVal = false;

            if (_isInitialized)
            {
                retVal = _clientPreferenceStore.UpdateClientEntry(cookie, clientPreferenceList);
            }

            if (retVal)
            {
                NotifyClientViewUpdated();
            }
            return retVal;
        }

        public bool UpdateClientView(CookieInfo cookie, EnumClientView view)
        {
            bool retVal = false;

            if (_isInitialized)
            {
                // Updates ClientView for this cookie, or adds it when the update fails because the
                // entry doesn't exist.
                retVal = _clientPreferenceStore.UpdateNewUserPrefSubEntry(cookie, "ClientView", view);
                if (!retVal)
                {
                    retVal = _clientPreferenceStore.AddNewUserPrefSubEntry(cookie, new ClientPreference("ClientView", view));
                }

            }

            if (retVal)
            {
                NotifyClientViewUpdated();
            }
            return retVal;
        }

        private void NotifyClientViewUpdated()
        {
            // Dispatches every client's ClientView value, using Networks for clients that have
            // none stored.
            if (_isInitialized)
            {
                MobilityEngineEventDispatcher.DispatchEvent(
                    new ClientViewEvent(_clientPreferenceStore.ReadUserPrefSubEntries<EnumClientView>("ClientView", EnumClientView.Networks)));
            }
        }

        public bool ContainsClientEntry(CookieInfo cookie)
        {
            bool retVal = false;

            if (_isInitialized)
            {
                retVal = _clientPreferenceStore.ContainsClientEntry(cookie);
            }
            return retVal;
        }

        public byte[] GetClientPublicKey(CookieInfo cookie)
        {
            // Null before initialization or when the client has no stored key.
            if (!_isInitialized)
            {
                return null;
            }
            return _clientPreferenceStore.ReadUserPrefSubEntry<byte[]>(cookie, "ClientPublicKey", null);
        }

        public byte[] GetServicePublicKey()
        {
            if (!_isInitialized)
            {
                return null;
            }
            // Null before initialization; otherwise the Remote key held by the CDR manager
            // singleton.
            return CDRLib.CDRManager.CDRManagerInstance.Remote;
        }

        public string GetVenueDiscoveryNode()
        {
            // Empty when the item is missing or not stored as a string.
            var strVDNode = GetEngineStoreItem<string>("VenueDiscovery");
            if (string.IsNullOrEmpty(strVDNode))
            {
                _log.Info("VenueDiscovery string not available in the engine configuration");
                return string.Empty;
            }
            return strVDNode;
        }

        public bool AllowPersonalWiFiNetworks()
        {
            // True only when PersonalNetwork is "allow" (any case); missing WiFi section or value
            // gives false.
            var supportedMedia = GetSupportedMediaWiFi();
            var allow = false;

            if (supportedMedia != null)
            {
                var personalNetwork = supportedMedia.PersonalNetwork;
                if (!string.IsNullOrEmpty(personalNetwork))
                {
                    _log.Info("Personal WiFi network allowed : {0} ", personalNetwork);
                    allow = personalNetwork.Equals("allow", StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    _log.Info("Personal WiFi network option not available in the configuration");
                }
            }
            return allow;
        }

        public bool AllowNetworkRecommendation()
        {
            // True only when RecommendedNetwork is "yes" (any case).
            bool bAllow = false;
            Connectivity conn = GetConnectivityObject();

            if ((conn != null) && (conn.NetworkDetection != null))
            {
                string strNtwkRecommend = conn.NetworkDetection.RecommendedNetwork;

                if (!string.IsNullOrEmpty(strNtwkRecommend))
                {
                    _log.Info("Network Recommendation allowed : {0} ", strNtwkRecommend);
                    bAllow = strNtwkRecommend.Equals("yes", StringComparison.OrdinalIgnoreCase);
                }
                else
                {
                    _log.Info("Network Recommendation option not available in the configuration");
                }
            }
            return bAllow;
        }

        public string GetONNATTolerance()
        {
            // Empty when Connectivity, ONAAT or its Tolerance is missing; the value is returned as
            // configured text.
            string str = string.Empty;
            Connectivity conn = GetConnectivityObject();

            if ((conn != null) && (conn.ONAAT != null))
            {
                str = conn.ONAAT.Tolerance ?? string.Empty;

                if (!string.IsNullOrEmpty(str))
                {
                    _log.Info("ONNAT Tolerance : {0} ", str);
                }
                else
                {
                    _log.Info("ONNAT Tolerance not available in the configuration");
                }
            }

            return str;
        }

        public bool AllowAdhocNetworks()
        {
            var supportedMedia = GetSupportedMediaWiFi();
            // False when the WiFi section is missing; otherwise the AdhocNetwork flag with false
            // as its default.
            return supportedMedia != null && supportedMedia.AdhocNetwork.IsEnabled(false);
        }
        #endregion

        #region Password API

        public bool SavePassword(string password)
        {
            // Writes the value "Data" under the client's HKLM key. Returns true when the key
            // doesn't exist (nothing written) and false only on exception.
            var ret = true;
            try
            {
                using (RegistryKey localMachineKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath, true))
                {
                    if (localMachineKey != null)
                    {
                        localMachineKey.SetValue("Data", password);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
                ret = false;
            }

            return ret;
        }

        public bool RemovePassword()
        {
            // True when the key opened, even if "Data" was absent (DeleteValue's ArgumentException
            // is caught). False when the key is missing or another exception occurs.
            var ret = false;
            try
            {
                using (RegistryKey localMachineKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath, true))
                {
                    if (localMachineKey != null)
                    {
                        try
                        {
                            localMachineKey.DeleteValue("Data");
                        }
                        catch (ArgumentException e)
                        {
                            _log.Error(e);
                            _log.Info("Key not found to remove password.");
                        }

                        ret = true;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
                //something wrong!!!
            }
            return ret;
        }

        public string GetLanguage()
        {
            // Reads "Language" from the current user's registry hive and falls back to "en-US"
            // when it is missing, empty or unreadable.
            string language = null;

            try
            {
                using (RegistryKey userKey = Registry.CurrentUser.OpenSubKey(Consts.CurrentUser_MobilityPreferencesRegistryPath))
                {
                    if (userKey != null)
                    {
                        language = userKey.GetValue("Language") as string;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            if (string.IsNullOrEmpty(language))
            {
                language = "en-US";
            }
            return language;
        }

        public bool GetPassword(ref string savedPassword)
        {
            // True unless an exception occurs; when the key or value is missing, savedPassword is
            // left unchanged or set to null.
            var ret = true;
            try
            {
                using (RegistryKey localMachineKey = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientRegistryPath))
                {
                    if (localMachineKey != null)
                    {
                        savedPassword = localMachineKey.GetValue("Data") as string;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
                //something wrong!!!
                ret = false;
            }
            return ret;
        }

        #region Config Update from CWP Server

        public bool GetConfigUpdate()
        {
            // The config-update and activation members in this region forward to
            // _configUpdateHelper unchanged.
            return _configUpdateHelper.GetConfigUpdate();
        }

        public bool CopyDownloadedUpdate(string filename)
        {
            return _configUpdateHelper.CopyConfigUpdate(filename);
        }

        public bool ProcessDownloadedUpdate(string parameter)
        {
            return _configUpdateHelper.ProcessConfigUpdate(parameter);
        }

        public bool ProcessActivationData(string activationXml)
        {
            return _configUpdateHelper.ProcessActivationData(activationXml);
        }

        public void SubcribeClientUpdateProgressEvent(ClientUpdateCallback updateCallback)
        {
            _configUpdateHelper.SubcribeClientUpdateProgressEvent(updateCallback);
        }

        public void UnSubcribeClientUpdateProgressEvent(ClientUpdateCallback updateCallback)
        {
            _configUpdateHelper.UnSubcribeClientUpdateProgressEvent(updateCallback);
        }

        public void SubscribeConfigFileUpdatedEvent(ConfigFileUpdatedEventCallback configUpdatedCallback)
        {
            _configUpdateHelper.SubscribeConfigFileUpdatedEvent(configUpdatedCallback);
        }

        public void UnSubscribeConfigFileUpdatedEvent(ConfigFileUpdatedEventCallback configUpdatedCallback)
        {
            _configUpdateHelper.UnSubscribeConfigFileUpdatedEvent(configUpdatedCallback);
        }

        private string GetStoreValue<T>(T storeObject, Func<T, string> getValue, string valueName)
            where T : class
        {
            // Null when the object is missing or the value is empty, so callers see one "not
            // configured" value. Exceptions thrown by getValue, such as a missing nested element,
            // reach the caller.
            string value = null;
            if (storeObject != null)
            {
                value = getValue(storeObject);
                if (!string.IsNullOrEmpty(value))
                {
                    _log.Info("{0} : {1}", valueName, value);
                }
                else
                {
                    _log.Info("{0} not available in the profile", valueName);
                    value = null;
                }
            }

            return value;
        }

        #endregion

        public void SubscribeWebWizardActivatedEvent(WebWizardActivationDataLoadedCallback callback)
        {
            _configUpdateHelper.SubscribeWebWizardActivatedEvent(callback);
        }

        public void UnSubscribeWebWizardActivatedEvent(WebWizardActivationDataLoadedCallback callback)
        {
            _configUpdateHelper.UnSubscribeWebWizardActivatedEvent(callback);
        }

        public string GetDialerIdServerURL()
        {
            // Engine item "sydeTixServerInterface"; its ClientIDService URL, or null when either
            // is missing.
            var serverIntf = GetEngineStoreItem<sydeTixServerInterface>("sydeTixServerInterface");
            return GetStoreValue(serverIntf, o => o.ClientIDService.URL, "Server URL");
        }

        public string GetEnableUSIDFlag()
        {
            // The Authentication getters below read USID and ISEEL values through GetStoreValue,
            // so each returns null when the item or value is absent.
            var auth = GetAuthenticationObject();
            return GetStoreValue(auth, o => o.USID.Enabled, "Enable USID");
        }

        public string GetISEELPublicKey()
        {
            var auth = GetAuthenticationObject();
            return GetStoreValue(auth, o => o.ISEEL.PublicKey, "PublicKey");
        }

        public string GetISEELAlgorithm()
        {
            var auth = GetAuthenticationObject();
            return GetStoreValue(auth, o => o.ISEEL.Algorithm, "Algorithm");
        }

        public string GetISEELKeyVersion()
        {
            var auth = GetAuthenticationObject();
            return GetStoreValue(auth, o => o.ISEEL.KeyVersion, "KeyVersion");
        }

        public string GetUseISEELFlag()
        {
            var auth = GetAuthenticationObject();
            return GetStoreValue(auth, o => o.ISEEL.Enabled, attributeEnabled);
        }

        public AmIOnConfig GetAmIOnConfig()
        {
            // Null when Connectivity or its AmIOn section is missing or the projection throws.
            // Each URL entry keeps its user agent and expected response substring.
            AmIOnConfig cfg = null;

            try
            {
                var conn = GetConnectivityObject();
                if (conn == null || conn.AmIOn == null)
                {
                    _log.Error("AmIOn IS NULL");
                }
                else
                {
                    cfg = new AmIOnConfig(conn.AmIOn.UrlList
                                                .Select(o => new AmIOnURL(o.Url, o.UserAgent, o.ResponseSubstring))
                                                .ToList());
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return cfg;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Checks if the EngineUserPref.xml exists and is correct
        /// </summary>
        /// <param name="storeName">Name of the EngineUserPreference datastore</param>
        public void ValidateAndFixUserPref(string storeName)
        {
            // Replaces an invalid user preference file with the template. It throws a plain
            // Exception when the replacement fails; Initialize, InitializeuserPrefStoreOnLogon and
            // ReloadUserPreferences rely on that to detect the failure.
            if (!IsValidUserPrefStore(storeName))
            {
                // Schema validation of userpref file failed
                _log.Info("Invalid xml file for {0}, now restoring with empty template", storeName);

                // Replace contents of the userpref file with contents of the template
                if (!ReplaceUserPrefWithTemplate(storeName))
                {
                    _log.Info("Failed restoring EngineUserPref.xml");
                    throw new Exception();
                }
            }
        }

        public bool IsValidUserPrefStore(string storeName)
        {
            // Validates against EngineUserPref.xsd in the service's install folder. Any failure is
            // logged and returns false.
            bool status = false;
            try
            {
                var factory = new DataStoreFactory();
                factory.CreateStore(storeName);
                var store = factory.DataStore as IXML;

                IDataStorePath path = new FromApplicationInstalledPath(@"iMobilityService.exe");
                var syspath = path.GetStorePath();
                var schemaPath = syspath + @"\EngineUserPref.xsd";

                Exception exception;
                bool schemaValidationStatus = store.IsSchemaValid(out exception, schemaPath);

                if (!schemaValidationStatus || exception != null)
                {
                    _log.Info("Failed validating EngineUserPref schema");
                    // When validation fails without an exception, this throws null; that raises
                    // NullReferenceException, which the same catch turns into false.
                    throw exception;
                }

                status = true;
            }

            catch (Exception e)
            {
                _log.Error(e);
            }

            return status;
        }

        public bool ReplaceUserPrefWithTemplate(string userPrefStorename)
        {
            var status = false;

            try
            {
                var factory = new DataStoreFactory();
                factory.CreateStore(userPrefStorename);
                var userprefpath = factory.DataStore.DatastoreInfo.PhysicalResource;

                var applPath = GetApplicationPath();
                var templatePath = applPath + @"\TemplateEngineUserPref.xml";

                if (!File.Exists(templatePath))
                {
                    _log.Info("Could not find Template for EngineUserPref");
                }
                else
                {
                    status = FileUtilities.SafeFileReplace(templatePath, userprefpath, userprefpath + ".Backup");
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }

            return status;
        }

        public void SetProfileLastUpdate(string activeProfileId, DateTime dtLastModified)
        {
            // Writes LastUpdated under a per-profile subkey in the "u" format (yyyy-MM-dd
            // HH:mm:ssZ) after converting to UTC; an empty profile id writes nothing.
            if (!string.IsNullOrEmpty(activeProfileId))
            {
                using (RegistryKey profile = Registry.LocalMachine.CreateSubKey(Consts.LocalMachine_MobilityClientConfigRegistryPath + "\\" + activeProfileId))
                {
                    profile.SetValue("LastUpdated", dtLastModified.ToUniversalTime().ToString("u"));
                }
            }
        }

        public bool IsProfileLastUpdateSet(string activeProfileId)
        {
            // True only when the per-profile subkey exists and its LastUpdated value is a
            // non-empty string.
            bool isLastUpdateSet = false;
            if (!string.IsNullOrEmpty(activeProfileId))
            {
                using (RegistryKey profile = Registry.LocalMachine.OpenSubKey(Consts.LocalMachine_MobilityClientConfigRegistryPath + "\\" + activeProfileId))
                {
                    isLastUpdateSet = (profile != null && !string.IsNullOrEmpty(profile.GetValue("LastUpdated") as string));
                }
            }
            return isLastUpdateSet;
        }

        public static string GetApplicationPath()
        {
            // When the registry AppDataPath holds a value, it is overwritten with the service's
            // install path and that path is returned. When it is empty, the path is read through
            // the registry-backed object instead.
            var registryPath = new FromRegistry(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath");
            var path = new FromApplicationInstalledPath(@"iMobilityService.exe");
            IDataStorePath dataStorePath = path;

            if (registryPath != null)
            {
                if (String.IsNullOrEmpty(registryPath.GetStorePath()))
                {
                    dataStorePath = registryPath;
                }
                else
                {
                    registryPath.SetStorePath(path.GetStorePath());
                }
            }

            return dataStorePath.GetStorePath();
        }

        #endregion
        #region ConfigFile

        public bool ReadConfigurationFile(string filename, ref StringBuilder contents)
        {
            try
            {
                // Tries the name as given, then relative to the active profile folder. On success
                // contents is replaced with a new builder holding every line; otherwise it is
                // false and contents is unchanged.
                var filepath = filename;
                if (!File.Exists(filepath))
                {
                    filepath = Path.Combine(ActivePath.GetActiveProfilePath(), filename);
                }

                if (File.Exists(filepath))
                {
                    contents = new StringBuilder();
                    using (TextReader stream = SecuredXML.ReadXMLWithReader(filepath, SecuredXML.UnSecureOption.None))
                    {
                        string line;
                        while ((line = stream.ReadLine()) != null)
                        {
                            // AppendLine ends every line with Environment.NewLine, whatever line
                            // endings the file used.
                            contents.AppendLine(line);
                        }
                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                _log.Error(e);
            }
            return false;
        }
        #endregion

        #region Connection sharing

        public void GetConnectionSharingSettings(out bool sharingEnabled, out bool isEnabledOnCND)
        {
            // connSharing is null when Connectivity is missing; it is still passed to the
            // IsEnabled extension. The CND flag is evaluated only when sharing is enabled.
            var connSharing = GetConnectivityObject()?.ConnectionSharing;
            sharingEnabled = connSharing.IsEnabled(false);
            isEnabledOnCND = sharingEnabled && connSharing.CND.IsEnabled(false);
        }

        public EnumSQMUsernameAlternates GetSQMUsernameAlternates()
        {
            // Only the exact text "None" disables alternates; a missing or unknown value gives
            // WindowsORDeviceUsername.
            SQMConfig sqmConfig = null;
            Connectivity connectivity = GetConnectivityObject();
            if (connectivity != null)
            {
                sqmConfig = connectivity.SQM;
            }

            if ((sqmConfig != null) && (sqmConfig.UsernameAlternates != null))
            {
                switch (sqmConfig.UsernameAlternates)
                {
                    case "WindowsORDeviceUsername": 
                        return EnumSQMUsernameAlternates.WindowsORDeviceUsername;

                        case "None":
                            return EnumSQMUsernameAlternates.None;

                        default:
                            break;
                        }
                    }

            return EnumSQMUsernameAlternates.WindowsORDeviceUsername;
        }

        public bool IsMNAATEnabledForAnyMedia()
        {
            // True when MNAAT is "yes" for Ethernet, WiFi or MobileData; evaluation stops at the
            // first match.
            var mediaTypes = new[] { EnumMediaType.Ethernet, EnumMediaType.WiFi, EnumMediaType.MobileData };
            return mediaTypes.Any(IsMNAATEnabled);
        }

        public bool IsMNAATEnabled(EnumMediaType mediaType)
        {
            bool isEnabled = false;
            AbstractSupportedMediaType supportedMedia = GetSupportedMedia(mediaType);
            if (supportedMedia != null)
            {
                isEnabled = string.Equals(supportedMedia.MNAATEnabled, "yes", StringComparison.OrdinalIgnoreCase);
            }

            return isEnabled;
        }

        public bool GetAuthInfoByMedia(EnumMediaType mediaType, out string accountName, out string authFormat) 
        {
            // True when the medium's Account has a non-empty name; the format may still be empty.
            authFormat = string.Empty;
            accountName = string.Empty;

            var media = GetSupportedMedia(mediaType);
            var acc = media == null ? null : media.Account;
            if (acc != null)
            {
                    accountName = media.Account.Name;
                    authFormat = media.Account.AuthFormat;
            }
            return !string.IsNullOrEmpty(accountName);
        }

        public bool GetUsidflagByMedia(EnumMediaType mediaType, out bool useUsid)
        {
            // The return value reports whether the medium is configured, not the USID flag itself.
            var media = GetSupportedMedia(mediaType);
            useUsid = media != null && media.Usid.IsEnabled(false);
            return media != null;
        }
       #endregion Connection sharing

        #region Profile inner classes
        private T GetEngineStoreItem<T>(string id) where T : class
        {
            // Null before initialization, when the key is absent, or when the stored object is not
            // of type T.
            if (!_isInitialized
                || _engineStore == null
                || !_engineStore.GetItem(id, out var item))
            {
                return null;
            }

            return item as T;
        }

        private Connectivity GetConnectivityObject()
        {
            return GetEngineStoreItem<Connectivity>("Connectivity");
        }

        /// <summary>
        /// Priority-ordered policies; keys must be unique.
        /// </summary>
        public class SortedPolicyList : SortedList<int, PolicyProperties>
        {
        }

        private EngineConfigData.Authentication GetAuthenticationObject()
        {
            return GetEngineStoreItem<EngineConfigData.Authentication>("Authentication");
        }

        private TokenAuthentication GetTokenAuthenticationConfig()
        {
            return GetEngineStoreItem<TokenAuthentication>("TokenAuthentication");
        }

        #region Token Authentication

        public bool IsTokenAuthenticationEnabled()
        {
            // A missing TokenAuthentication item is passed to IsEnabled as null, with false as the
            // default.
            return GetTokenAuthenticationConfig().IsEnabled(false);
        }

        /// <summary>
        /// Get the token provider name
        /// </summary>
        /// <returns>List of token provider name else empty list</returns>
        public List<string> GetTokenProviderNames()
        {
            // Returns a copy, so callers can change the list without touching the stored
            // configuration.
            var tokenProviderConfig = GetTokenAuthenticationConfig();
            var tokenProviderName = new List<string>();

            if ((tokenProviderConfig != null) && (tokenProviderConfig.TokenProviderName != null))
            {
                tokenProviderName = new List<string>(tokenProviderConfig.TokenProviderName);
            }

            return tokenProviderName;
        }

        #endregion

        #region Notification API's

        public bool AreSmartPhoneNotificationsEnabled()
        {
            // The smartphone notification flag and message text come from _notificationsHelper.
            return _notificationsHelper.AreSmartPhoneNotificationsEnabled;
        }

        public void GetSmartPhoneNotificationMessage(string smartphonePlatform, out string displayText, out string titleText)
        {
            _notificationsHelper.GetNotificationResource(smartphonePlatform, out displayText, out titleText);
        }

        #endregion

        #region NetworkProfiles.
        private NtwkProfsEnabled GetNtwkProfsEnabledObject()
        {
            // Reads the NtwkProfsEnabled element of the Engine item; GetEngineStoreItem returns
            // null before initialization.
            var engineInfo = GetEngineStoreItem<Engine>("Engine");
            return engineInfo.NtwkProfsEnabled;
        }

        public bool GetNtwkProfsEnabledStatus()
        {
            // Network profiles count as enabled when the element merely exists.
            return (GetNtwkProfsEnabledObject() != null);
        }

        public bool GetUserNtwkProfsEnabledStatus()
        {
            var obj = GetNtwkProfsEnabledObject();
            // User profiles count as allowed when AllowUserProfiles is present, whatever its
            // value.
            if (obj != null)
                return (obj.AllowUserProfiles != null);
            return false;
        }

        public bool GetUserNtwkProfNames(out List<string> npNames)
        {
            // The network-profile methods below forward to _npCfgHelper unchanged.
            return _npCfgHelper.GetProfileNames(out npNames);
        }

        public EnumErrorCode GetUserNtwkProfByName(string name, out UserNtwkProf userNp)
        {
            return _npCfgHelper.GetProfile(name, out userNp);
        }

        public bool GetNtwkProfFromStore(string name, EnumNtwkProfStore store, out NtwkProfConfig profile)
        {
            return _npCfgHelper.GetProfile(name, store, out profile);
        }

        public EnumErrorCode AddUserNtwkProf(UserNtwkProf np)
        {
            return _npCfgHelper.AddProfile(np);
        }

        public EnumErrorCode ModifyUserNtwkProf(string name, UserNtwkProf prof)
        {
            return _npCfgHelper.ModifyProfile(name, prof);
        }

        public EnumErrorCode DeleteUserNtwkProf(string name)
        {
            return _npCfgHelper.DeleteProfile(name);
        }

        public EnumErrorCode SetNtwkProfRule(NtwkProfRule rule)
        {
            return _npCfgHelper.SetRule(rule);
        }

        public EnumErrorCode DeleteNtwkProfRule(NtwkProfRule rule)
        {
            return _npCfgHelper.DeleteRule(rule);
        }

        public EnumErrorCode GetUserNtwkProfRules(out List<NtwkProfRule> userRules)
        {
            return _npCfgHelper.GetUserNtwkProfRules(out userRules);
        }

        public bool GetDefaultNtwkProf(out NtwkProfConfig defaultProfile)
        {
            EnumNtwkProfStore? store;
            // The store the default profile came from is discarded.
            return _npCfgHelper.GetDefaultProfile(out defaultProfile, out store);
        }

        public EnumErrorCode GetNtwkProfForNetwork(string networkName,
                                                   EnumMediaType media,
                                                   out string mappedProfile)
        {
            return _npCfgHelper.GetProfileForNetwork(networkName, media, out mappedProfile);
        }

        #endregion NetworkProfiles.

        public bool GetInstalledPrinters(out List<PrinterInfo> printers)
        {
            // Printers are listed while impersonating the logged-on user, and the finally block
            // always undoes a successful impersonation. Returns false when impersonation fails.
            var cu = new CurrentUserUtils();
            var impersonated = false;
            var b = false;

            try
            {
                printers = new List<PrinterInfo>();
                impersonated = cu.ImpersonateCurrentLoggedOnUser();
                if (impersonated)
                {
                    List<WinspoolInterop.PRINTER_INFO_1W> pInfo;
                    b = PrinterServices.GetInstalledPrinters(out pInfo);
                    foreach (WinspoolInterop.PRINTER_INFO_1W pt in pInfo)
                    {
                        printers.Add(new PrinterInfo(pt.pName));
                    }
                }
                else
                {
                    _log.Error("Could not get installed printers as impersonation failed...");
                }
            }
            finally
            {
                if (impersonated)
                {
                    cu.UndoImpersonateCurrentLoggedOnUser();
                }
            }

            return b;
        }

        /// <summary>
        ///     Checks if user can configure VPN.
        /// </summary>
        /// <returns>True if user is authorized to perform configuration otherwise false.</returns>
        public bool IsVPNConfigurationAllowed()
        {
            // Reads the bus variable; only "yes" (any case) allows VPN configuration.
            string appControl =
                EPCmdProxy.Instance.GetBusVariableValue("userdefinedVPNConfigAllowed", false);
            return string.Equals(appControl, "yes", StringComparison.OrdinalIgnoreCase);
        }

        public IFHDatabase GetFHDatabase()
        {
            // A new FHDatabase object is returned on every call.
            return new FHDatabase();
        }

        public global::ServerConfig GetServerConfig()
        {
            return _serverConfig;
        }

        public global::ProfileConfig GetProfileConfig()
        {
            return _profileConfig;
        }

        public void DeactivateClient(EnumActivationState state)
        {
            // Blanks the "Active" value with a single space in both client keys and records the
            // given deactivation state.
            _log.Info("Deactivating client...");

            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientRegistryPath, "Active", " ");
            ActivePath.SetRegistryValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active", " ");
            ActivePath.SetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "ActivationState", (int)state);
        }

        public void ActivateClient()
        {
            // Writes Activated to the registry, then lets the ACA utility record success and reset
            // its state. Exceptions are logged, not thrown.
            _log.Info("Activating client");

            try
            {
                ActivePath.SetRegistryIntValue(Consts.LocalMachine_MobilityClientConfigRegistryPath, "ActivationState", (int)EnumActivationState.Activated);

                var acaUtil = new AcaRegistryUtil(_log);
                acaUtil.OnActivationSucceeded();
                acaUtil.ResetACAState();
            }
            catch (Exception e)
            {
                _log.Info("Exception occured during activation");
                _log.Info(e);
            }
        }

        #endregion Profile inner classes

        #region Directory.VDX and Directory.AmIOn methods

        public Dictionary<string, DirectoryProperties> DirectoryDictionary 
        { 
            get { return _directoryDictionary; } 
            set { _directoryDictionary = value; }
        }

        /// <summary>
        /// Retrieve a list of directories configured for a target media.
        /// </summary>
        /// <param name="targetMedia">The target media to retrieve directories for.</param>
        /// <param name="directories">A mapping between Directory Id and Directory File Name for directories configured with the target media.</param>
        /// <returns>true if directories were found, else false</returns>
        public bool GetDirectoryFilesByMedia(EnumMediaType targetMedia, ref Dictionary<string, string> directories)
        {
            // Maps DirectoryID to file path for one medium, creating the dictionary when null and
            // skipping entries without a file name. The result is true when the medium has any
            // directory, even if all were skipped.
            bool found = false;

            if (directories == null)
            {
                directories = new Dictionary<string, string>();
            }


            var directoryDictionaryByMedia = new Dictionary<string, DirectoryProperties>();

            found = GetDirectoriesByMedia(targetMedia, ref directoryDictionaryByMedia);
            if (found)
            {
                foreach (var kvp in directoryDictionaryByMedia)
                {
                    DirectoryProperties dirProperties = kvp.Value;
                    if (string.IsNullOrEmpty(dirProperties.DirectoryFileName) == false)
                    {
                        if (!directories.ContainsKey(kvp.Key))
                            directories.Add(kvp.Key, dirProperties.DirectoryFileName);
                    }
                }
            }

            return found;
        }

        public bool GetDirectoriesByMedia(EnumMediaType targetMedia, ref Dictionary<string, DirectoryProperties> directories)
        {
            // Media is compared case-insensitively with the enum name, so "mobiledata" matches
            // MobileData. Entries already in the caller's dictionary are kept.
            bool found = false;

            if (directories == null)
            {
                directories = new Dictionary<string, DirectoryProperties>();
            }

            foreach (var pair in _directoryDictionary)
            {
                DirectoryProperties dirProperties = pair.Value;
                if(string.IsNullOrEmpty(dirProperties.Media) == false)
                {
                    if (dirProperties.Media.ToLower() == targetMedia.ToString().ToLower())
                    {
                        found = true;
                        if (!directories.ContainsKey(pair.Key))
                            directories.Add(pair.Key, dirProperties);
                    }
                }
            }

            return found;
        }

        public void ReloadDirectoryDictionary()
        {
            // Same priority scheme as ReloadPolicyDictionary: with 3 directories, priorities are
            // 100, 66, 33. File names are made absolute under the active profile folder.
            // Dictionary.Add throws on a repeated DirectoryID.
            _directoryDictionary.Clear();

            //
            // read directories from engine store
            //
            var engine = GetEngineStoreItem<Engine>("Engine");
            if (engine != null && engine.DirectoryList != null)
            {
                var i = 0;
                var count = engine.DirectoryList.Count;
                var activeProfileDir = ActivePath.GetActiveProfilePath();
                foreach (var directory in engine.DirectoryList)
                {
                    directory.Priority = ((count - i) * 100) / count;
                    directory.DirectoryFileName = Path.Combine(activeProfileDir, directory.DirectoryFileName);
                    _directoryDictionary.Add(directory.DirectoryID, directory);
                    i++;
                }
            }
        }

        /// <summary>
        /// Gets the DirectoryProperties for a directory.
        /// </summary>
        /// <returns>
        /// The directory properties for the target directory.
        /// </returns>
        public DirectoryProperties GetDirectory(string directoryID)
        {
            // Null when the id is absent; a null id makes Dictionary.TryGetValue throw
            // ArgumentNullException.
            _directoryDictionary.TryGetValue(directoryID, out DirectoryProperties dirProperties);
            return dirProperties;
        }

        /// <summary>
        /// Gets the Directory filename.
        /// </summary>
        /// <returns>
        /// The directory file name for the target directory.
        /// </returns>
        public string GetDirectoryFileName(string directoryID)
        {
            var fileName = string.Empty;
            var dirProperties = GetDirectory(directoryID);
            if(dirProperties != null)
            {
                fileName = dirProperties.DirectoryFileName;
            }

            return fileName;
        }

        /// <summary>
        /// Gets the DirectoryAccount (name).
        /// </summary>
        /// <returns>
        /// The account name for the target directory.
        /// </returns>
        public string GetDirectoryAccount(string directoryID)
        {
            // Falls back to "InternetAccount" when the directory or its Account is missing.
            var dirProperties = GetDirectory(directoryID);
            if (dirProperties == null || dirProperties.Account == null)
            {
                return "InternetAccount";
            }

            return dirProperties.Account.Name;
        }

        /// <summary>
        /// Gets the DirectoryPriority.
        /// </summary>
        /// <returns>
        /// The priority for the directory, 0 if the directory does not exist
        /// </returns>
        public int GetDirectoryPriority(string directoryID)
        {
            // 0 means the directory isn't installed, since installed ones get at least 100/count.
            int priority = 0;
            var dirProperties = GetDirectory(directoryID);

            if (dirProperties != null)
            {
                priority = dirProperties.Priority;
            }

            return priority;
        }

        /// <summary>
        /// Determines whether or not a file is a valid directory given the current installed set of directories.
        /// </summary>
        /// <param name="directoryFile">The directory file to check, can contain a fully qualified path or just the filename</param>
        /// <param name="configuredDirPath">The configured file path for the input directory. This can be the same as the input path</param>
        /// <returns><c>true</c> if the input file is a valid directory, <c>false</c> otherwise.</returns>
        public bool IsValidDirectoryFile(string directoryFile, out string configuredDirPath)
        {
            // Same bare-file-name match as IsValidPolicyFile, returning the first match in the
            // dictionary's enumeration order.
            Dictionary<string, DirectoryProperties> directoryDictionary = DirectoryDictionary;
            bool isValid = false;
            configuredDirPath = string.Empty;

            if (directoryDictionary != null)
            {
                string dirFile;
                string inputFilename;

                foreach (KeyValuePair<string, DirectoryProperties> kv in directoryDictionary)
                {
                    if (kv.Value != null)
                    {
                        dirFile = Path.GetFileName(kv.Value.DirectoryFileName);
                        inputFilename = Path.GetFileName(directoryFile);

                        if (!string.IsNullOrEmpty(inputFilename) && inputFilename.Equals(dirFile, StringComparison.InvariantCultureIgnoreCase))
                        {
                            configuredDirPath = kv.Value.DirectoryFileName;
                            isValid = true;
                            break;
                        }
                    }
                }
            }

            _log.Info("IsValidDirectoryFile - {0}", isValid);

            return isValid;
        }

        /// <summary>
        /// get the directory id and version for all installed directories
        /// </summary>
        /// <param name="listDirectoryVersions"></param>
        /// <returns></returns>
        private bool GetAllDirectoryVersions(out string listDirectoryVersions)
        {
            // Always true. Builds "phonebookid=<id><delimiter><version>" entries joined with '&',
            // skipping Dial directories and files whose info can't be read.
            bool bSuccess = true;
            listDirectoryVersions = string.Empty;

            Dictionary<string, DirectoryProperties> directoryDictionary = DirectoryDictionary;

            if (directoryDictionary != null)
            {
                bool first = true;

                foreach (KeyValuePair<string, DirectoryProperties> kv in directoryDictionary)
                {
                    if (kv.Value != null && !kv.Value.Media.Equals(EnumMediaType.Dial.ToString()))
                    {
                        string directoryId;
                        string directoryVersion;
                        string directoryDelimit;

                        if (GetDirectoryInfo(kv.Value.DirectoryFileName, out directoryId, out directoryVersion, out directoryDelimit))
                        {
                            if (first)
                            {
                                first = false;
                            }
                            else
                            {
                                listDirectoryVersions = listDirectoryVersions + "&";
                            }
                            listDirectoryVersions = listDirectoryVersions + "phonebookid=";
                            listDirectoryVersions = listDirectoryVersions + directoryId + directoryDelimit + directoryVersion;
                        }
                    }
                }
            }

            return bSuccess;
        }

        /// <summary>
        /// Will load the xml in datastore as well as load to datastore
        /// so that we know the file is a valid xml file
        /// </summary>
        /// <param name="xmlFilename"></param>
        /// <returns></returns>
        public bool GetValidXMLDocument(string xmlFilename, out XmlDocument doc)
        {
            // Opening and closing an XMLStore checks that the file loads as a data store before
            // SecuredXML reads it as a document. Any exception leaves doc null and returns false.
            bool bSuccess = false;
            doc = null;

            try
            {
                if (!string.IsNullOrEmpty(xmlFilename))
                {
                    var _xmlStore = new XMLStore(xmlFilename);
                    _xmlStore.Open(accessType.ReadOnly);
                    _xmlStore.Close();

                    doc = SecuredXML.ReadXML(xmlFilename, galroLor.SecuredXML.UnSecureOption.None);

                    bSuccess = true;
                    _xmlStore.Dispose();
                }
            }
            catch (Exception oEx)
            {
                _log.Info("GetValidXMLDocument - exception occured {0}", oEx.Message);
            }

            return bSuccess;
        }

        /// <summary>
        /// get directory id, version and version delimiter from an xml document.
        /// </summary>
        public bool GetDirectoryInfo(XmlDocument doc,
                                     out string directoryID,
                                     out string directoryVersion,
                                     out string directoryVersionDelimiter)
        {
            // Reads a NetworkDirectory root first and an APNDB root otherwise; neither, or a null
            // document, gives false with empty strings.
            bool bSuccess = false;

            directoryID = string.Empty;
            directoryVersion = string.Empty;
            directoryVersionDelimiter = string.Empty;

            try
            {
                if (doc != null)
                {
                    var xmlNode = doc.SelectSingleNode("NetworkDirectory/@id");
                    if (xmlNode != null)
                    {
                        directoryID = xmlNode.InnerXml;

                        xmlNode = doc.SelectSingleNode("NetworkDirectory/@version");
                        directoryVersion = xmlNode != null ? xmlNode.InnerXml : string.Empty;

                        xmlNode = doc.SelectSingleNode("NetworkDirectory/@delimiter");
                        directoryVersionDelimiter = xmlNode != null ? xmlNode.InnerXml : string.Empty;

                        bSuccess = true;
                    }
                    else if((xmlNode = doc.SelectSingleNode("APNDB/@id")) != null)
                    {
                        directoryID = xmlNode.InnerXml;
                        xmlNode = doc.SelectSingleNode("APNDB/@version");
                        directoryVersion = xmlNode != null ? xmlNode.InnerXml : string.Empty;

                        xmlNode = doc.SelectSingleNode("APNDB/@delimiter");
                        directoryVersionDelimiter = xmlNode != null ? xmlNode.InnerXml : string.Empty;

                        bSuccess = true;
                    }
                }
            }
            catch (Exception oEx)
            {
                _log.Info("Exception occured - {0}", oEx);
            }

            return bSuccess;
        }

        /// <summary>
        /// get directory id, version and version delimiter from a directory xml file.
        /// returns the xml document as a side effect.
        /// </summary>
        public bool GetDirectoryInfo(string xmlFilename,
                                     out XmlDocument doc,
                                     out string directoryID,
                                     out string directoryVersion,
                                     out string directoryVersionDelimiter)
        {
            GetValidXMLDocument(xmlFilename, out doc);
            return GetDirectoryInfo(doc, out directoryID, out directoryVersion, out directoryVersionDelimiter);
        }

        /// <summary>
        /// get directory id, version and version delimiter from a directory xml file.
        /// </summary>
        public bool GetDirectoryInfo(string xmlFilename,
                                     out string directoryID,
                                     out string directoryVersion,
                                     out string directoryVersionDelimiter)
        {
            XmlDocument doc;
            return GetDirectoryInfo(xmlFilename, out doc, out directoryID, out directoryVersion, out directoryVersionDelimiter);
        }

        /// <summary>
        /// Updates a directory.
        /// </summary>
        public bool UpdateDirectory(string filePath)
        {
            // Imports just this file as a delta. Bus variables are refreshed even when the import
            // fails; the event's false marks a partial update.
            bool b = false;

            var ndi = new NetworkDirectoryImporter();
            var a = new ArrayList();
            a.Add(filePath);

            // Network director import can update/insert into the database
            b = ndi.DeltaUpdate(a);

            NotifyBusPlugins();

            if (b)
            {
                MobilityEngineEventDispatcher.DispatchEvent(
                    new NetworkDirectoryImportDoneEvent(false));
            }
            return b;
        }

        public bool GetAuthInfoByDirectory(string dirId, out string accountName, out string authFormat) 
        {
            // False for an empty id, an unknown directory, or one without an account name.
            var ret = false;
            authFormat = string.Empty;
            accountName = string.Empty;

            if (!string.IsNullOrEmpty(dirId))
            {
                DirectoryDictionary.TryGetValue(dirId, out var dir);
                var acc = dir?.Account;
                if (acc != null)
                {
                    accountName = acc.Name;
                    authFormat = acc.AuthFormat;
                }

                ret = !string.IsNullOrEmpty(accountName);
            }

            return ret;
        }

        public bool GetUsidflagByDirectory(string dirId, out bool useUsid)
        {
            // True when the directory has a Usid element; useUsid then gives its flag, with false
            // as the default.
            var ret = false;
            useUsid = false;

            if (!string.IsNullOrEmpty(dirId))
            {
                DirectoryDictionary.TryGetValue(dirId, out DirectoryProperties dir);

                if (dir != null && dir.Usid != null)
                {
                    useUsid = dir.Usid.IsEnabled(false);
                    ret = true;
                }
            }

            return ret;
        }
        #endregion ConfigMgr -> .directory Methods
        #region Client specific API's

        #region Preferences

        private object GetEngineUserPreference(string userPrefKey, bool log = true)
        {
            // Reads from the per-user store when open, otherwise from the common store; a key
            // missing from the per-user store is not looked up in the common one. Returns null
            // when neither store is open.
            if (_userPrefStore == null && _userCommonPrefStore == null)
            {
                return null;
            }

            object value;
            if (_userPrefStore != null)
            {
                _userPrefStore.GetItem(userPrefKey, out value);
            }
            else
            {
                _userCommonPrefStore.GetItem(userPrefKey, out value);
            }

            if (value != null)
            {
                // log controls only value logging; a missing entry is logged regardless.
                if (log)
                {
                    _log.Info("UserPreference: Key {0} -- Value {1} ", userPrefKey, value);
                }
            }
            else
            {
                _log.Info("UserPreference: Entry not available for {0}", userPrefKey);
            }

            return value;
        }

        private bool SetEngineUserPreference(string userPrefKey, string value)
        {
            // Writes to the same store that GetEngineUserPreference reads. Callers treat false as
            // a missing node and create it through CreateStoreItem.
            if (_userPrefStore == null && _userCommonPrefStore == null)
            {
                return false;
            }

            bool bSuccess = false;
            if (_userPrefStore != null)
            {
                bSuccess = _userPrefStore.SetStoreItem(userPrefKey, value);
            }
            else
            {
                bSuccess = _userCommonPrefStore.SetStoreItem(userPrefKey, value);
            }

            if (bSuccess)
            {
                _log.Info("UserPreference Saved -> Key: {0} -- Value: {1} ", userPrefKey, value);
            }
            else
            {
                _log.Info("UserPreference ->  Not able to save {0}", userPrefKey);
            }

            return bSuccess;
        }
        #endregion

        #region Active Adapter

        public bool SetActiveAdapter(AdapterId adapterId, string adapterType, string description)
        {
            // Writes the adapter's id and description for an adapter type, creating the Media
            // record with a type attribute when the update fails.
            if (!_isInitialized)
            {
                return false;
            }

            IXML store = null;

            if (_userPrefStore != null)
            {
                store = _userPrefStore;
            }
            else if (_userCommonPrefStore != null)
            {
                store = _userCommonPrefStore;
            }

            var deviceSettingInnerXML = string.Format(keyUserProfileDeviceInnerXml, adapterId, description);
            var deviceSettingKeyPath = string.Format(keyUserProfileAdapterNode, adapterType);

            var bOk = store.SetStoreItem(deviceSettingKeyPath, deviceSettingInnerXML);
            if (!bOk)
            {
                var attribs = new List<Dictionary<string, string>>();
                var tagattrib = new Dictionary<string, string>();
                tagattrib.Add("name", "type");
                tagattrib.Add("value", adapterType);
                attribs.Add(tagattrib);

                bOk = store.CreateStoreItem(
                    keyUserProfileNewAdapterNode,
                    keyUserProfileNewDeviceElementName,
                    attribs,
                    deviceSettingInnerXML);
            }

            return bOk;
        }

        public AdapterId GetAvailableNetworksAdapter(string adapterType)
        {
            // Null before initialization or when no adapter is stored for the type; otherwise an
            // AdapterId built from the stored DeviceId text.
            if (!_isInitialized)
            {
                return null;
            }

            IXML store = null;

            if (_userPrefStore != null)
            {
                store = _userPrefStore;
            }
            else if (_userCommonPrefStore != null)
            {
                store = _userCommonPrefStore;
            }

            AdapterId adapterId = null;
            var adapterIdStr = string.Empty;

            var keyPath = string.Format(keyUserProfileAvailableNetworksAdapter, adapterType);
            object o = null;
            if (store.GetItem(keyPath, out o) && o != null)
            {
                adapterIdStr = o as string;
                adapterId = new AdapterId(adapterIdStr);
            }
            else
            {
                _log.Info("Active Adapter entry not available in the user profile");
            }

            return adapterId;
        }

        #endregion
        
        #region Auto Connect

        public EngineDefinitions.AutoConnectSettings GetAutoConnectToNetworks()
        {
            // Starts from the profile values and applies user preferences on top. A user value can
            // only switch off a medium the profile enabled, never enable one it disabled. Example:
            // profile WiFi on, stored "False" gives off; stored "True" or empty keeps it on.
            if (!_isInitialized)
            {
                return null;
            }

            var autoConnectSettings = GetEngineAutoConnectSettings();

            // Values are read without logging them; the summary line below logs them all at once.
            var connectToWifiEnabledPref = (string)GetEngineUserPreference(userPrefAutoConnectToWifiEnabled, false);
            var connectToMBEnabledPref = (string)GetEngineUserPreference(userPrefAutoConnectToMBEnabled, false);
            var wifiPreferredPref = (string)GetEngineUserPreference(userPrefWiFiPreferred, false);

            _log.Info("AutoConnect Settings User:WiFi={0},MB={1},WiFiPreferredOverMB={2} Profile:WiFi={3},MB={4},WiFiPreferredOverMB={5}",
                connectToWifiEnabledPref, connectToMBEnabledPref, wifiPreferredPref,
                autoConnectSettings.AutoConnectToWiFiNetworksEnabled,
                autoConnectSettings.AutoConnectToMBNetworksEnabled,
                autoConnectSettings.IsWiFiPreferredOverMB);
            
            var isProfileResetRequired = false;

            //
            // We will bypass user preferences if...
            //
            if (connectToWifiEnabledPref == null && connectToMBEnabledPref == null)
            {
                // With neither WiFi nor MB preference stored, the profile settings are returned
                // unchanged, including its WiFi-over-MB preference.
                isProfileResetRequired = true;
            }

            if (!isProfileResetRequired)
            {
                // Any non-empty value other than "false" (any case) keeps the medium enabled.
                if (autoConnectSettings.AutoConnectToWiFiNetworksEnabled)
                    if (!string.IsNullOrEmpty(connectToWifiEnabledPref))
                        autoConnectSettings.AutoConnectToWiFiNetworksEnabled =
                        (connectToWifiEnabledPref.ToLower().Equals("false") ? false : true);
                if (autoConnectSettings.AutoConnectToMBNetworksEnabled)
                    if (!string.IsNullOrEmpty(connectToMBEnabledPref))
                        autoConnectSettings.AutoConnectToMBNetworksEnabled =
                        (connectToMBEnabledPref.ToLower().Equals("false") ? false : true);
                // An empty WiFi-over-MB preference means WiFi is preferred.
                if (!string.IsNullOrEmpty(wifiPreferredPref))
                {
                    autoConnectSettings.IsWiFiPreferredOverMB =
                        (wifiPreferredPref.ToLower().Equals("false") ? false : true);
                }
                else
                {
                    // set WiFi as default when userpreference is not set
                    autoConnectSettings.IsWiFiPreferredOverMB = true;
                }
            }

            return autoConnectSettings;
        }

        public bool SetAutoConnectToNetworks(EngineDefinitions.AutoConnectSettings cSettings)
        {
            // Needs the per-user store; the common store is not used as a fallback here.
            if (!_isInitialized || _userPrefStore == null)
            {
                return false;
            }

            try
            {
                //set autoconnect setting in registry for interop access to dialer
                var winTouchDetector = WinTouchDetector.GetInstance();
                // The combined auto-connect flag is written to the touch interop data before the
                // preferences; a failure there is logged and the preference writes still go ahead.
                var winTouchInteropData = WinTouchInteropData.GetExistingData();
                winTouchInteropData.Autoconnect = cSettings.AutoConnectToWiFiNetworksEnabled ||
                                                  cSettings.AutoConnectToMBNetworksEnabled;
                winTouchDetector.SetData(winTouchInteropData);
            }
            catch (Exception ex)
            {
                _log.Error("Exception in writing autoconnect settings in winTouchDetector,details:{0}", ex.Message);
            }

            // A setting the user may not edit is stored as an empty string, which
            // GetAutoConnectToNetworks treats as unset, so the profile value applies.
            var b = cSettings.AllowEditWiFiSetting ? cSettings.AutoConnectToWiFiNetworksEnabled.ToString() : string.Empty;
            var c = cSettings.AllowEditMBSetting ? cSettings.AutoConnectToMBNetworksEnabled.ToString() : string.Empty;

            SetEngineUserPreference(userPrefAutoConnectToWifiEnabled, b);
            SetEngineUserPreference(userPrefAutoConnectToWifiEdit, cSettings.AllowEditWiFiSetting.ToString());
            SetEngineUserPreference(userPrefAutoConnectToMBEnabled, c);
            SetEngineUserPreference(userPrefAutoConnectToMBEdit, cSettings.AllowEditMBSetting.ToString());

            // The WiFi-over-MB choice is saved when both media are on or when MB is preferred.
            // Otherwise any stored value is left as it is.
            if ((cSettings.AutoConnectToWiFiNetworksEnabled && cSettings.AutoConnectToMBNetworksEnabled) ||
                !cSettings.IsWiFiPreferredOverMB)
            {
                // save when both are enabled or when wifi is not prefrred, lazy save when MB off or wifi off
                SetEngineUserPreference(userPrefWiFiPreferred, cSettings.IsWiFiPreferredOverMB.ToString());
            }

            // Returns true even when individual writes failed.
            return true;
        }
        #endregion

        #region ShowOnlyiPassNetworks

        public bool ShowiPassNetworksOnly()
        {
            if (!_isInitialized)
            {
                return false;
            }

            // True only when the stored value, trimmed, is "yes" in any case.
            var netwConf = GetEngineUserPreference(NETWORKS_SHOW_SYDETIX_ONLY);

            return ((netwConf != null) && (((string)netwConf).ToLower().Trim() == "yes"));
        }

        public bool SetShowiPassNetworksOnly(bool sydeTixNetworksOnly)
        {
            if (!_isInitialized)
            {
                return false;
            }

            // Writes only to an existing node; false when it is absent.
            return SetEngineUserPreference(NETWORKS_SHOW_SYDETIX_ONLY, (sydeTixNetworksOnly ? "yes" : "no"));
        }
        #endregion

        #region MB related

        /// <summary>
        /// Gets the mobile broadband network scan mode preference of the user
        /// </summary>
        /// <param name="scanModePref"></param>
        /// <param name="prefNetworkNumber"></param>
        /// <returns></returns>
        public bool GetUserPrefMBNetworkScanMode(out EnumMBNetworkScanMode scanModePref, out string prefNetworkNumber, string deviceId)
        {
            // Reads the device's NetworkMode; when that entry is absent it falls back to the older
            // single-device path. A Manual mode also returns the stored network number.
            var bRetValue = false;

            scanModePref = EnumMBNetworkScanMode.Automatic;
            prefNetworkNumber = string.Empty;

            if (!_isInitialized)
            {
                return false;
            }

            try
            {
                string keyPath = string.Format(MOBILEDATA_NETWORKMODE_SCANPREFERENCE_EX, deviceId);
                //Get the network type preference
                var oValue = GetEngineUserPreference(keyPath);
                if (oValue != null)
                {
                    var userPrefNetworkType = oValue as string;
                    if (!string.IsNullOrEmpty(userPrefNetworkType))
                    {
                        // A value that doesn't parse becomes Automatic but still counts as found.
                        if (!EnumUtil.TryParse(userPrefNetworkType, out scanModePref))
                        {
                            scanModePref = EnumMBNetworkScanMode.Automatic;
                        }

                        if (scanModePref == EnumMBNetworkScanMode.Manual)
                        {
                            keyPath = string.Format(MOBILEDATA_NETWORKMODE_NETWORKNUMBER_EX, deviceId);
                            //Get the Network number
                            oValue = GetEngineUserPreference(keyPath);
                            if (oValue != null)
                                prefNetworkNumber = oValue as string;
                        }

                        // An empty stored value returns false with Automatic and does not fall
                        // back to the older path.
                        bRetValue = true;
                    }
                }
                else
                {
                    bRetValue = GetUserPrefMBNetworkScanMode(out scanModePref, out prefNetworkNumber);
                }

            }
            catch (Exception e)
            {
                _log.Info("GetUserPrefMBNetworkScanMode. Exception {0}", e);
                bRetValue = false;
            }

            return bRetValue;
        }

        private bool GetUserPrefMBNetworkScanMode(out EnumMBNetworkScanMode scanModePref, out string prefNetworkNumber)
        {
            // Same rules as the per-device overload, using the older MobileData paths; it has no
            // further fallback.
            var bRetValue = false;

            scanModePref = EnumMBNetworkScanMode.Automatic;
            prefNetworkNumber = string.Empty;

            if (!_isInitialized)
            {
                return false;
            }

            try
            {
                string keyPath = MOBILEDATA_NETWORKMODE_SCANPREFERENCE;

                //Get the network type preference
                object oValue = GetEngineUserPreference(keyPath);
                if (oValue != null)
                {
                    var userPrefNetworkType = oValue as string;
                    if (!string.IsNullOrEmpty(userPrefNetworkType))
                    {
                        if (!EnumUtil.TryParse(userPrefNetworkType, out scanModePref))
                        {
                            scanModePref = EnumMBNetworkScanMode.Automatic;
                        }

                        if (scanModePref == EnumMBNetworkScanMode.Manual)
                        {
                            keyPath = MOBILEDATA_NETWORKMODE_NETWORKNUMBER;
                            //Get the Network number
                            oValue = GetEngineUserPreference(keyPath);
                            if (oValue != null)
                                prefNetworkNumber = oValue as string;
                        }

                        bRetValue = true;
                    }
                }

            }
            catch (Exception e)
            {
                _log.Info("GetUserPrefMBNetworkScanMode. Exception {0}", e);
                bRetValue = false;
            }

            return bRetValue;
        }

        /// <summary>
        /// Saves the mobile broadband network scan mode preference of the user
        /// </summary>
        /// <param name="scanModePref"></param>
        /// <param name="prefNetworkNumber"></param>
        /// <returns></returns>
        public bool SaveUserPrefMBNetworkScanMode(EnumMBNetworkScanMode scanModePref, string prefNetworkNumber, string deviceId)
        {
            // Writes the device's NetworkMode; the network number is stored only for Manual with a
            // non-empty number. Example: Manual, "12345" gives "<Type>Manual</Type>
            // <NetworkNumber>12345</NetworkNumber>".
            var bSuccess = false;

            if (!_isInitialized)
            {
                return false;
            }

            try
            {
                var keyInnerXml = string.Empty;
                string desiredNetNumberToWrite = string.Empty;

                if ((scanModePref == EnumMBNetworkScanMode.Manual) && !string.IsNullOrEmpty(prefNetworkNumber))
                {
                    desiredNetNumberToWrite = prefNetworkNumber;
                }

                keyInnerXml = string.Format(
                    MOBILEDATA_NETWORKMODE_INNERXML, scanModePref.ToString(), desiredNetNumberToWrite);

                // When updating fails, the MobileDataEx/Device node is created first, then
                // NetworkMode is created under it.
                string keyPath = string.Format(MOBILEDATA_NETWORKMODE_EX, deviceId);
                bSuccess = SetEngineUserPreference(keyPath, keyInnerXml);

                if (!bSuccess)
                {
                    CreateDeviceNode(deviceId);
                    keyPath = string.Format(MOBILEDATA_MAIN_DEVICE_NODE_EX, deviceId);
                    List<Dictionary<string, string>> attribs = new List<Dictionary<string, string>>();

                    if (_userPrefStore != null)
                    {
                        bSuccess = _userPrefStore.CreateStoreItem(keyPath,
                                                                  MOBILEDATA_NETWORKMODE_KEY_NODE,
                                                                  attribs,
                                                                  keyInnerXml);
                    }
                    else if (_userCommonPrefStore != null)
                    {
                        bSuccess = _userCommonPrefStore.CreateStoreItem(keyPath,
                                                                  MOBILEDATA_NETWORKMODE_KEY_NODE,
                                                                  attribs,
                                                                  keyInnerXml);
                    }
                }

            }
            catch (Exception e)
            {
                _log.Info("SaveUserPrefMBNetworkScanMode. Exception {0}", e);
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Save user preferred Band type
        /// </summary>
        /// <param name="userPrefBandType"></param>
        /// <returns></returns>
        public bool SaveUserPrefBandSelection(EnumBandType userPrefBandType, string deviceId)
        {
            // RADIOBAND_NONE is rejected because readers use it to mean "no user choice".
            var bSuccess = false;

            if (!_isInitialized)
            {
                return false;
            }

            if (userPrefBandType == EnumBandType.RADIOBAND_NONE)
            {
                _log.Info("SaveUserPrefBandSelection. Error invalid band choice specified");
                return false;
            }

            try
            {
                // Same update-or-create sequence as the scan-mode save, creating a Band element
                // under the device node.
                string keyPath = string.Format(MOBILEDATA_BAND_PREFERENCE_EX, deviceId);
                bSuccess = SetEngineUserPreference(keyPath, userPrefBandType.ToString());

                if (!bSuccess)
                {
                    CreateDeviceNode(deviceId);
                    keyPath = string.Format(MOBILEDATA_MAIN_DEVICE_NODE_EX, deviceId);
                    var attribs = new List<Dictionary<string, string>>();
                    string desiredOutputWrite = userPrefBandType.ToString();

                    if (_userPrefStore != null)
                    {
                        bSuccess = _userPrefStore.CreateStoreItem(keyPath, 
                                                                  MOBILEDATA_BAND_PREFERENCE_KEY_NODE, 
                                                                  attribs, 
                                                                  desiredOutputWrite);
                    }
                    else if (_userCommonPrefStore != null)
                    {
                        bSuccess = _userCommonPrefStore.CreateStoreItem(keyPath,
                                                                  MOBILEDATA_BAND_PREFERENCE_KEY_NODE,
                                                                  attribs,
                                                                  desiredOutputWrite);
                    }
                }

            }
            catch (Exception e)
            {
                _log.Info("SaveUserPrefBandSelection. Exception {0}", e);
                bSuccess = false;
            }

            return bSuccess;
        }


        public bool GetUserPrefMBBandSelection(out EnumBandType userPrefBandType, string deviceId)
        {
            // Reads the device path first, then the older path. ProfileController maps to
            // RADIOBAND_NONE so the profile decides. An unparseable value also gives NONE but
            // still returns true.
            var bSuccess = false;
            userPrefBandType = EnumBandType.RADIOBAND_NONE;

            if (!_isInitialized)
            {
                return false;
            }

            try
            {
                //
                // fetch band choice with updated deviceId path
                // 
                string keyPath = string.Format(MOBILEDATA_BAND_PREFERENCE_EX, deviceId);
                var oValue = GetEngineUserPreference(keyPath);
                if (oValue == null)
                {
                    //
                    // if not present fetch band choice with default path
                    //
                    oValue = GetEngineUserPreference(MOBILEDATA_BAND_PREFERENCE);
                }

                if (oValue != null)
                {
                    var savedUserPrefBandType = oValue as string;
                    if (!string.IsNullOrEmpty(savedUserPrefBandType))
                    {
                        if (!EnumUtil.TryParse(savedUserPrefBandType, out userPrefBandType))
                        {
                            userPrefBandType = EnumBandType.RADIOBAND_NONE;
                        }
                        else
                        {
                            switch (userPrefBandType)
                            {
                                //Takes Profile Prec.
                                case EnumBandType.RADIOBAND_NONE:
                                case EnumBandType.ProfileController:
                                    userPrefBandType = EnumBandType.RADIOBAND_NONE;
                                    break;
                            }
                        }
                        bSuccess = true;
                    }
                }

            }
            catch (Exception e)
            {
                _log.Info("GetUserPrefMBBandSelection. Exception {0}", e);
                bSuccess = false;
            }

            return bSuccess;
        }

        public bool GetUserPrefMBBearerSelection(out EnumBearerType userPrefBearerType, string deviceId)
        {
            // Device path, then older path; an unparseable value becomes TYPE_AUTOMATIC and still
            // returns true.
            var bSuccess = false;
            userPrefBearerType = EnumBearerType.TYPE_AUTOMATIC;

            if (!_isInitialized)
            {
                return false;
            }

            try
            {
                string keyPath = string.Format(MOBILEDATA_BEARER_PREFERENCE_EX, deviceId);
                var oValue = GetEngineUserPreference(keyPath);
                if (oValue == null)
                {
                    // First time clients are not having Device path
                    oValue = GetEngineUserPreference(MOBILEDATA_BEARER_PREFERENCE);
                }

                if (oValue != null)
                {
                    var savedUserPrefBearerType = oValue as string;
                    if (!string.IsNullOrEmpty(savedUserPrefBearerType))
                    {
                        if (!EnumUtil.TryParse(savedUserPrefBearerType, out userPrefBearerType))
                        {
                            userPrefBearerType = EnumBearerType.TYPE_AUTOMATIC;
                        };
                        bSuccess = true;
                    }
                }

            }
            catch (Exception e)
            {
                _log.Info("GetUserPrefMBBearerSelection. Exception {0}", e);
                bSuccess = false;
            }

            return bSuccess;
        }

        public bool GetUserPrefMBRadioSelection(out EnumRadioState userPrefMBRadioType, string deviceId)
        {
            // Device path, then older path; an unparseable value becomes Off and still returns
            // true.
            var bSuccess = false;
            userPrefMBRadioType = EnumRadioState.Off;

            if (!_isInitialized)
            {
                return false;
            }

            try
            {
                string keyPath = string.Format(MOBILEDATA_RADIO_PREFERENCE_EX, deviceId);
                var oValue = GetEngineUserPreference(keyPath);
                if (oValue == null)
                {
                    // First time clients are not having Device path
                    oValue = GetEngineUserPreference(MOBILEDATA_RADIO_PREFERENCE);
                }

                if (oValue != null)
                {
                    var savedUserPrefMBRadioType = oValue as string;
                    if (!string.IsNullOrEmpty(savedUserPrefMBRadioType))
                    {
                        if (!EnumUtil.TryParse(savedUserPrefMBRadioType, out userPrefMBRadioType))
                        {
                            userPrefMBRadioType = EnumRadioState.Off;
                        };
                        bSuccess = true;
                    }
                }

            }
            catch (Exception e)
            {
                _log.Info("GetUserPrefMBRadioSelection. Exception {0}", e);
                bSuccess = false;
            }

            return bSuccess;
        }

        private bool CreateDeviceNode(string deviceId)
        {
            // Ensures MobileDataEx exists under the root and a Device element with this Id exists
            // under it. The result comes from the last step: true when the device already existed
            // or was created.
            bool bSuccess = false;

            if (!_isInitialized)
            {
                return bSuccess;
            }

            IXML store = null;

            if (_userPrefStore != null)
            {
                store = _userPrefStore;
            }
            else if (_userCommonPrefStore != null)
            {
                store = _userCommonPrefStore;
            }

            object o = null;
            List<Dictionary<string, string>> attribs = null;
            bSuccess = store.GetItem(MOBILEDATA_MAIN_NODE_EX, out o);

            if (!bSuccess)
            {
                if (attribs == null)
                {
                    attribs = new List<Dictionary<string, string>>();
                }
                bSuccess = store.CreateStoreItem(ENGINE_PREF_MAIN_NODE, MOBILEDATA_EX_key, attribs, "");
            }

            string pathToDevice = string.Format(MOBILEDATA_MAIN_DEVICE_NODE_EX, deviceId);

            bSuccess = store.GetItem(pathToDevice, out o);
            
            if (!bSuccess && o == null)
            {
                if (attribs == null)
                {
                    attribs = new List<Dictionary<string, string>>();
                }
                else
                {
                    attribs.Clear();
                }
                // CreateStoreItem expects each attribute as a dictionary holding "name" and
                // "value".
                Dictionary<string, string> attrib = new Dictionary<string, string>();
                string innerXmlItem = "";
                attrib.Add("name", "Id");
                attrib.Add("value", deviceId);
                attribs.Add(attrib);
                bSuccess = store.CreateStoreItem(MOBILEDATA_MAIN_NODE_EX, MOBILEDATA_MAIN_DEVICE_key, attribs, innerXmlItem);
            }

            return bSuccess;
        }

        public bool SaveUserPrefMBBearerSelection(EnumBearerType userPrefBearerType, string deviceId)
        {
            // Same update-or-create sequence as the band save, creating a Bearer element under the
            // device node.
            var bSuccess = false;

            if (!_isInitialized)
            {
                return false;
            }

            try
            {
                string keyPath = string.Format(MOBILEDATA_BEARER_PREFERENCE_EX, deviceId);
                bSuccess = SetEngineUserPreference(keyPath, userPrefBearerType.ToString());

                if (!bSuccess)
                {
                    CreateDeviceNode(deviceId);
                    keyPath = string.Format(MOBILEDATA_MAIN_DEVICE_NODE_EX, deviceId);
                    var attribs = new List<Dictionary<string, string>>();
                    string desiredOutputWrite = userPrefBearerType.ToString();

                    if (_userPrefStore != null)
                    {
                        bSuccess = _userPrefStore.CreateStoreItem(keyPath,
                                                                  MOBILEDATA_BEARER_PREFERENCE_KEY_NODE,
                                                                  attribs,
                                                                  desiredOutputWrite);
                    }
                    else if (_userCommonPrefStore != null)
                    {
                        bSuccess = _userCommonPrefStore.CreateStoreItem(keyPath,
                                                                  MOBILEDATA_BEARER_PREFERENCE_KEY_NODE,
                                                                  attribs,
                                                                  desiredOutputWrite);
                    }
                }

            }
            catch (Exception e)
            {
                _log.Info("SaveUserPrefBearerSelection. Exception {0}", e);
                bSuccess = false;
            }

            return bSuccess;
        }


        public bool SaveUserPrefMBRadioSelection(EnumRadioState userPrefMBRadioType, string deviceId)
        {
            // Same update-or-create sequence, creating an MBRadio element under the device node.
            var bSuccess = false;

            if (!_isInitialized)
            {
                return false;
            }

            try
            {
                string keyPath = string.Format(MOBILEDATA_RADIO_PREFERENCE_EX, deviceId);
                bSuccess = SetEngineUserPreference(keyPath, userPrefMBRadioType.ToString());

                if (!bSuccess)
                {
                    CreateDeviceNode(deviceId);
                    keyPath = string.Format(MOBILEDATA_MAIN_DEVICE_NODE_EX, deviceId);
                    var attribs = new List<Dictionary<string, string>>();
                    string desiredOutputWrite = userPrefMBRadioType.ToString();

                    if (_userPrefStore != null)
                    {
                        bSuccess = _userPrefStore.CreateStoreItem(keyPath,
                                                                  MOBILEDATA_MBRADIO_PREFERENCE_KEY_NODE,
                                                                  attribs,
                                                                  desiredOutputWrite);
                    }
                    else if (_userCommonPrefStore != null)
                    {
                        bSuccess = _userCommonPrefStore.CreateStoreItem(keyPath,
                                                                  MOBILEDATA_MBRADIO_PREFERENCE_KEY_NODE,
                                                                  attribs,
                                                                  desiredOutputWrite);
                    }
                }

            }
            catch (Exception e)
            {
                _log.Info("SaveUserPrefMBRadioSelection. Exception {0}", e);
                bSuccess = false;
            }

            return bSuccess;
        }

        public EnumErrorCode ImportUserDefinedApnInfo(string importPath)
        {
            // Refuses when APN editing is not allowed. The path is resolved as for export: empty
            // gives the default file in the profile folder, a bare file name goes to the profile
            // folder, and a path without extension is treated as a folder holding the default
            // file. A non-.xml extension is an error.
            if (!_isInitialized)
            {
                return EnumErrorCode.ERROR_FAIL;
            }

            var errorCode = EnumErrorCode.ERROR_FAIL;
            string defaultFilePath = string.Empty;

            try
            {
                //Check if "ALLOW EDIT" is TRUE
                if (!IsUserAPNEditAllowed())
                {
                    _log.Info("ImportUserDefinedApnInfo: Import of MB connection profiles has been disabled by admin.");
                    return EnumErrorCode.ERROR_IMPORT_EXPORT_DISABLED_BY_POLICY;
                }

                if (string.IsNullOrEmpty(importPath))
                {
                    // Example: an empty path gives "<active profile>\ApnConfigurationExport.xml".
                    defaultFilePath = Path.Combine(ActivePath.GetActiveProfilePath(), DEFAULT_APN_EXPORT_FILE);
                }
                else
                {
                    //Get directory 
                    string importDir = Path.GetDirectoryName(importPath);
                    // Example: "apn.xml" has an empty directory part, so it is looked up in the
                    // active profile folder.
                    string fileName = Path.GetFileName(importPath);
                    string ext = Path.GetExtension(importPath);

                    //parse importPath
                    if (importDir != null && importDir.Length == 0)
                    {
                        importDir = ActivePath.GetActiveProfilePath();
                    }
                    else if (importDir == null)
                    {
                        // GetDirectoryName returns null for a root such as "C:\", so the whole
                        // path is used as the folder.
                        importDir = importPath;
                    }

                    if (string.IsNullOrEmpty(fileName))
                    {
                        //filename not specified. Use default
                        _log.Info("Filename not specified. Using Default filename {0} ", DEFAULT_APN_EXPORT_FILE);
                        fileName = DEFAULT_APN_EXPORT_FILE;
                    }
                    else
                    {
                        //check the extenstion
                        if (!string.IsNullOrEmpty(ext))
                        {
                            //if extenstion is there, check if it is .xml.
                            //If not return error
                            if (!ext.ToLower().Equals(".xml"))
                            {
                                _log.Info("Error . Specified Filename {0} has invalid extension.", ext);
                                return EnumErrorCode.ERROR_IMPORT_EXPORT_INVALID_FILE_EXTENSION;
                            }
                        }
                        else
                        {
                            //No extension specified in filename.
                            //Consider "fileName" and "importDir" as directories
                            importDir = importPath;
                            // Example: "D:\backup" has no extension, so
                            // "D:\backup\ApnConfigurationExport.xml" is used.
                            fileName = DEFAULT_APN_EXPORT_FILE;
                        }
                    }

                    defaultFilePath = Path.Combine(importDir, fileName);
                }

                //validate if the file exists
                if (!File.Exists(defaultFilePath))
                {
                    _log.Info("Error : Specified file {0} does not exist", defaultFilePath);
                    return EnumErrorCode.ERROR_IMPORT_FILE_DOES_NOT_EXIST;
                }

                _log.Info("Importing APN information from file {0} ", defaultFilePath);
                IXML tempXMLStore = null;
                IDatastoreDescriptor descriptor = null;

                //create temp file store to export the data.
                var manager = new DataStoreManager();
                // An existing registration under this name is reused as is. Otherwise a read-only
                // XML store for the file is registered, and it is removed once the records are
                // imported.
                descriptor = manager.FindStore(APN_CONFIG_MAP_STORE_NAME);
                if (descriptor == null)
                {
                    descriptor = new DatastoreDescriptor
                                 {
                                     AllowedAccess = accessType.ReadOnly,
                                     StorageMedia = storageType.XML,
                                     StoreName = APN_CONFIG_MAP_STORE_NAME,
                                     PhysicalResource = defaultFilePath
                                 };

                    if (manager != null)
                    {
                        manager.AddStore(APN_CONFIG_MAP_STORE_NAME, descriptor);
                    }
                }

                var factory = new DataStoreFactory();
                factory.CreateStore(APN_CONFIG_MAP_STORE_NAME);
                factory.DataStore.Open(accessType.ReadOnly);
                tempXMLStore = factory.DataStore as IXML;

                //check can get and deserialize??
                object oValue = null;
                // Every APNConfiguration/APN element becomes one outer-XML blob; no match means
                // the file is reported corrupted.
                var bSuccess = tempXMLStore.GetItemsAsOuterXml(APN_EXPORT_FILE_KEY, out oValue);
                if (!bSuccess || oValue == null)
                {
                    _log.Info("Error Importing file {0}. Appears to be corrupted", defaultFilePath);
                    return EnumErrorCode.ERROR_IMPORT_FILE_CORRUPTED;
                }

                List<string> apnXmlBlobList = oValue as List<string>;
                foreach (string apnXmlBlob in apnXmlBlobList)
                {
                    // Records that fail to deserialize or have no network number are skipped;
                    // others overwrite any stored record with the same number.
                    APN savedApn = DeserializeFromXml<APN>(apnXmlBlob);
                    if (savedApn != null)
                    {
                        ApnInfo savedApnInfo = savedApn.GetApnInfo();
                        if ((savedApnInfo != null) &&
                            !string.IsNullOrEmpty(savedApnInfo.NetworkNumber))
                        {
                            SetUserDefinedAPNInfo(savedApnInfo.NetworkNumber, savedApnInfo);
                        }
                    }
                }

                // remove the store
                manager.RemoveStore(APN_CONFIG_MAP_STORE_NAME);

                errorCode = EnumErrorCode.ERROR_SUCCESS;
            }
            catch (Exception ex)
            {
                _log.Info("Exception while importing APN information from file {0}", ex.Message);
                errorCode = EnumErrorCode.ERROR_FAIL;
            }

            return errorCode;
        }

        public EnumErrorCode ExportUserDefinedApnInfo(string exportFilePath)
        {
            if (!_isInitialized)
            {
                return EnumErrorCode.ERROR_FAIL;
            }

            var errorCode = EnumErrorCode.ERROR_FAIL;
            string defaultFilePath = string.Empty;

            try
            {
                // Checks the edit permission and resolves the path as import does. For export a
                // missing folder is created, and an existing file is deleted before writing.
                if (!IsUserAPNEditAllowed())
                {
                    _log.Info("ExportUserDefinedApnInfo: Export of MB connection profiles has been disabled by admin.");
                    return EnumErrorCode.ERROR_IMPORT_EXPORT_DISABLED_BY_POLICY;
                }

                if (string.IsNullOrEmpty(exportFilePath))
                {
                    defaultFilePath = Path.Combine(ActivePath.GetActiveProfilePath(), DEFAULT_APN_EXPORT_FILE);
                }
                else
                {
                    //Get directory 
                    string exportDir = Path.GetDirectoryName(exportFilePath);
                    string fileName = Path.GetFileName(exportFilePath);
                    string ext = Path.GetExtension(exportFilePath);

                    //parse exportFilePath
                    if (exportDir != null && exportDir.Length == 0)
                    {
                        exportDir = ActivePath.GetActiveProfilePath();
                    }
                    else if (!Directory.Exists(exportDir))
                    {
                        // GetDirectoryName returns null for a root path, in which case the whole
                        // path is used as the folder to create.
                        if (exportDir == null)
                        {
                            exportDir = exportFilePath;
                        }
                        _log.Info("Specified directory does not exist. Creating directory");
                        Directory.CreateDirectory(exportDir);
                    }

                    if (string.IsNullOrEmpty(fileName))
                    {
                        //filename not specified. Use default
                        _log.Info("Filename not specified. Using Default filename {0} ", DEFAULT_APN_EXPORT_FILE);
                        fileName = DEFAULT_APN_EXPORT_FILE;
                    }
                    else
                    {
                        //check the extenstion
                        if (!string.IsNullOrEmpty(ext))
                        {
                            //if extenstion is there, check if it is .xml.
                            //If not return error
                            if (!ext.ToLower().Equals(".xml"))
                            {
                                _log.Info("Error . Specified Filename {0} has invalid extension", ext);
                                return EnumErrorCode.ERROR_IMPORT_EXPORT_INVALID_FILE_EXTENSION;
                            }
                        }
                        else
                        {
                            //No extension specified in filename.
                            //Consider "fileName" and "exportDir" as directories
                            exportDir = exportFilePath;
                            fileName = DEFAULT_APN_EXPORT_FILE;
                        }
                    }


                    defaultFilePath = Path.Combine(exportDir, fileName);
                }

                _log.Info("Exporting APN information to filename {0} ", defaultFilePath);

                //
                // if nothing found
                //
                var bSuccess = false;
                var oValue = new object();
                if (_userPrefStore != null)
                {
                    bSuccess = _userPrefStore.GetItemAsOuterXml(APN_MAIN_NODE, out oValue);
                }
                else if (_userCommonPrefStore != null)
                {
                    bSuccess = _userCommonPrefStore.GetItemAsOuterXml(APN_MAIN_NODE, out oValue);
                }
                // A missing APNConfiguration node writes nothing yet still reports success; an
                // empty node reports ERROR_NO_PROFILE_TO_EXPORT.
                if (bSuccess && oValue != null)
                {
                    string xmlBlob = oValue as string;
                    if (xmlBlob.ToLower().Equals("<apnconfiguration></apnconfiguration>"))
                        return EnumErrorCode.ERROR_NO_PROFILE_TO_EXPORT;

                    if (File.Exists(defaultFilePath))
                    {
                        _log.Info("Deleting existing file {0} ", defaultFilePath);
                        File.Delete(defaultFilePath);
                    }

                    // File.CreateText writes UTF-8, matching the declaration written first; the
                    // stored outer XML follows on the next line.
                    StreamWriter fileWriter = File.CreateText(defaultFilePath);
                    using (fileWriter)
                    {
                        // it should be iso-8859-1 but XM Parser h=style Data store 
                        // dosent allow anything more then UTF 8
                        fileWriter.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                        fileWriter.WriteLine(oValue);
                    }
                }

                errorCode = EnumErrorCode.ERROR_SUCCESS;
            }
            catch (Exception ex)
            {
                _log.Info("Exception while exporting APN information to file {0}", ex.Message);
                errorCode = EnumErrorCode.ERROR_FAIL;
            }

            return errorCode;
        }

        public bool GetUserDefinedAPNList(ref List<ApnInfo> apnInfoList)
        {
            // Adds one ApnInfo per stored APN element to the caller's list without clearing it
            // first. Returns false when no store is open or no APN data exists.
            if (_userPrefStore == null && _userCommonPrefStore == null)
            {
                return false;
            }

            var apn = new ApnInfo();
            // string.Format with no arguments returns the path unchanged.
            var keyPath = string.Format(APN_MAIN_KEY_NODE);
            object oValue = null;
            var bSuccess = false;
            if (_userPrefStore != null)
            {
                bSuccess = _userPrefStore.GetItemsAsOuterXml(keyPath, out oValue);
            }
            else if (_userCommonPrefStore != null)
            {
                bSuccess = _userCommonPrefStore.GetItemsAsOuterXml(keyPath, out oValue);
            }

            if (!bSuccess || oValue == null)
            {
                _log.Info("APN data unavailable");
                return false;
            }
            List<string> apnXmlBlobList = oValue as List<string>;
            foreach (string apnXmlBlob in apnXmlBlobList)
            {
                APN savedApn = DeserializeFromXml<APN>(apnXmlBlob);

                if (savedApn != null)
                {
                    apn = savedApn.GetApnInfo();
                }
                apnInfoList.Add(apn);
            }
            return true;
        }

        public bool GetUserDefinedAPNInfo(string networkNumber, ref ApnInfo apnInfo)
        {
            // Finds the APN record by NetworkNumber attribute and copies its child values into the
            // caller's ApnInfo; fields without a child keep their current values. Returns false
            // for an empty number, a missing record or an empty record.
            if (!_isInitialized)
            {
                return false;
            }

            if (string.IsNullOrEmpty(networkNumber))
            {
                return false;
            }

            string keyPath = string.Format(APN_RECORD_NODE, networkNumber);

            object oValue = new object();
            bool bSuccess = false;

            if (_userPrefStore != null)
            {
                bSuccess = _userPrefStore.GetAllChildNodes(keyPath, out oValue);
            }
            else if (_userCommonPrefStore != null)
            {
                bSuccess = _userCommonPrefStore.GetAllChildNodes(keyPath, out oValue);
            }
                
            if (!bSuccess)
            {
                // Falls back to the first five characters of the number, e.g. "310260123" is
                // retried as "31026".
                if (networkNumber.Length >= 5)
                {
                    // Search for truncated network name
                    string ntwkNumber = networkNumber.Substring(0, 5);
                    keyPath = string.Format(APN_RECORD_NODE, ntwkNumber);

                    if (_userPrefStore != null)
                    {
                        bSuccess = _userPrefStore.GetAllChildNodes(keyPath, out oValue);
                    }
                    else if (_userCommonPrefStore != null)
                    {
                        bSuccess = _userCommonPrefStore.GetAllChildNodes(keyPath, out oValue);
                    }
                }
            }
            
            if (bSuccess)
            {
                var apnInfoMap = oValue as Dictionary<string, object>;
                if (apnInfoMap.Count > 0)
                {
                    if (apnInfoMap.ContainsKey("PDPType"))
                    {
                        string strPDPType = apnInfoMap["PDPType"] as string;
                        if (!string.IsNullOrEmpty(strPDPType))
                        {
                            // Enum names are compared case-sensitively; any other text becomes
                            // UNKNOWN, and the same holds for AuthType, which becomes None.
                            if (strPDPType.Equals(EnumMBPDPType.IP.ToString()))
                            {
                                apnInfo.PDPTypeSetting = EnumMBPDPType.IP;
                            }
                            else if (strPDPType.Equals(EnumMBPDPType.IPV6.ToString()))
                            {
                                apnInfo.PDPTypeSetting = EnumMBPDPType.IPV6;
                            }
                            else if (strPDPType.Equals(EnumMBPDPType.Ipv4_Ipv6_Both.ToString()))
                            {
                                apnInfo.PDPTypeSetting = EnumMBPDPType.Ipv4_Ipv6_Both;
                            }
                            else
                            {
                                apnInfo.PDPTypeSetting = EnumMBPDPType.UNKNOWN;
                            }
                        }
                        else
                        {
                            apnInfo.PDPTypeSetting = EnumMBPDPType.UNKNOWN;
                        }
                    }
                    if (apnInfoMap.ContainsKey("AuthType"))
                    {
                        string strAuthType = apnInfoMap["AuthType"] as string;
                        if (!string.IsNullOrEmpty(strAuthType))
                        {
                            if (strAuthType.Equals(EnumMBAuthType.CHAP.ToString()))
                            {
                                apnInfo.AuthenticationType = EnumMBAuthType.CHAP;
                            }
                            else if (strAuthType.Equals(EnumMBAuthType.PAP.ToString()))
                            {
                                apnInfo.AuthenticationType = EnumMBAuthType.PAP;
                            }
                            else
                            {
                                apnInfo.AuthenticationType = EnumMBAuthType.None;
                            }
                        }
                        else
                        {
                            apnInfo.AuthenticationType = EnumMBAuthType.None;
                        }
                    }
                    if (apnInfoMap.ContainsKey("UseSydeTixCredentials"))
                    {
                        string strUseSydeTixCred = apnInfoMap["UseSydeTixCredentials"] as string;
                        apnInfo.UseSydeTixCredentials = false;
                        if (!string.IsNullOrEmpty(strUseSydeTixCred) && (strUseSydeTixCred.ToLower().Equals("true")))
                        {
                            apnInfo.UseSydeTixCredentials = true;
                        }
                    }
                    if (apnInfoMap.ContainsKey("AccessPointName"))
                    {
                        apnInfo.AccessPointName = apnInfoMap["AccessPointName"] as string;
                    }
                    if (apnInfoMap.ContainsKey("NetworkName"))
                    {
                        apnInfo.NetworkName = apnInfoMap["NetworkName"] as string;
                    }

                    if (apnInfoMap.ContainsKey("DialNumber"))
                    {
                        apnInfo.DialNumber = apnInfoMap["DialNumber"] as string;

                    }
                    if (apnInfoMap.ContainsKey("Domain"))
                    {
                        apnInfo.Domain = apnInfoMap["Domain"] as string;

                    }
                    if (apnInfoMap.ContainsKey("UserName"))
                    {
                        apnInfo.UserName = apnInfoMap["UserName"] as string;

                    }
                    if (apnInfoMap.ContainsKey("Password"))
                    {
                        apnInfo.Password = apnInfoMap["Password"] as string;

                    }
                    if (apnInfoMap.ContainsKey("QOSLevel"))
                    {
                        var str = apnInfoMap["QOSLevel"] as string;
                        if (!string.IsNullOrEmpty(str))
                        {
                            byte level;
                            // Text that doesn't parse as a byte (0-255) gives QOS level 0.
                            apnInfo.QOSLevel = byte.TryParse(str, out level) ? level : (byte)0;
                        }
                    }
                    if (apnInfoMap.ContainsKey("IpAddress"))
                    {
                        string strIpAdd = apnInfoMap["IpAddress"] as string;
                        if (!string.IsNullOrEmpty(strIpAdd))
                        {
                            // IPAddress.Parse throws FormatException on bad text; that exception
                            // is not caught in this method.
                            apnInfo.IpAddress = IPAddress.Parse(strIpAdd);
                        }
                    }
                    if (apnInfoMap.ContainsKey("DNS1"))
                    {
                        // A two-slot DNS array is created only when a DNS1 child exists; DNS2 is
                        // read only in that case.
                        apnInfo.DNSAddress = new IPAddress[2];
                        var str = apnInfoMap["DNS1"] as string;
                        if (!string.IsNullOrEmpty(str))
                        {
                            apnInfo.DNSAddress[0] = IPAddress.Parse(str);
                        }
                        if (apnInfoMap.ContainsKey("DNS2"))
                        {
                            str = apnInfoMap["DNS2"] as string;
                            if (!string.IsNullOrEmpty(str))
                            {
                                apnInfo.DNSAddress[1] = IPAddress.Parse(str);
                            }
                        }
                    }
                }
                else
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        public bool SetUserDefinedAPNInfo(string networkNumber, ApnInfo apnInfo)
        {
            // Writes the APN record for networkNumber, updating it or creating it under
            // APNConfiguration with a NetworkNumber attribute. Returns true whenever no exception
            // occurs.
            if (!_isInitialized)
            {
                return false;
            }

            if (string.IsNullOrEmpty(networkNumber) || apnInfo == null)
            {
                return false;
            }
            try
            {

                //
                // build inner XML
                //
                string keyInnerXml = string.Format(APN_RECORD_INNER_XML,
                    SecurityElement.Escape(apnInfo.AccessPointName),
                    SecurityElement.Escape(apnInfo.DialNumber),
                    SecurityElement.Escape(apnInfo.Domain),
                    SecurityElement.Escape(apnInfo.UserName),
                    SecurityElement.Escape(apnInfo.Password),
                    SecurityElement.Escape(apnInfo.NetworkName),
                    SecurityElement.Escape(apnInfo.QOSLevel.ToString()));

                // Every text field is XML-escaped with SecurityElement.Escape, so characters such
                // as '<' and '&' in a password are stored as entities.
                string keyInnerXmlClosing = string.Format(APN_RECORD_CLOSING_INNER_XML,
                    SecurityElement.Escape(apnInfo.PDPTypeSetting.ToString()),
                    SecurityElement.Escape(apnInfo.AuthenticationType.ToString()),
                    SecurityElement.Escape(apnInfo.UseSydeTixCredentials.ToString()));

                // DNS and IP fragments are added only for non-null addresses and go between the
                // main fields and the closing fields.
                if (apnInfo.DNSAddress != null)
                {
                    if (apnInfo.DNSAddress[0] != null)
                    {
                        keyInnerXml += string.Format(APN_INNER_XML_DNS1, apnInfo.DNSAddress[0].ToString());
                    }
                    if (apnInfo.DNSAddress[1] != null)
                    {
                        keyInnerXml += string.Format(APN_INNER_XML_DNS2, apnInfo.DNSAddress[1].ToString());
                    }
                }
                if (apnInfo.IpAddress != null)
                {
                    keyInnerXml += string.Format(APN_INNER_XML_IPADDRESS, apnInfo.IpAddress.ToString());
                }

                keyInnerXml += keyInnerXmlClosing;
                string keyPath = string.Format(APN_RECORD_NODE, networkNumber);

                var bSuccess = false;
                if (_userPrefStore != null)
                {
                    bSuccess = _userPrefStore.SetStoreItem(keyPath, keyInnerXml);
                }
                else if (_userCommonPrefStore != null)
                {
                    bSuccess = _userCommonPrefStore.SetStoreItem(keyPath, keyInnerXml);
                }
                if (!bSuccess)
                {
                    var attribs = new List<Dictionary<string, string>>();
                    var tagattrib = new Dictionary<string, string>();
                    tagattrib.Add("name", "NetworkNumber");
                    tagattrib.Add("value", networkNumber);
                    attribs.Add(tagattrib);

                    if (_userPrefStore != null)
                    {
                        bSuccess = _userPrefStore.CreateStoreItem(APN_MAIN_NODE, APN_KEY_NODE, attribs, keyInnerXml);
                    }

                    else if (_userCommonPrefStore != null)
                    {
                        bSuccess = _userCommonPrefStore.CreateStoreItem(APN_MAIN_NODE, APN_KEY_NODE, attribs, keyInnerXml);
                    }
                }
            }
            catch (Exception e)
            {
                _log.Info(@"ConfigMgr :Exception in SetUserDefinedAPNInfo: {0}", e.Message);
                return false;
            }

            return true;
        }
        #endregion

        #region ClientRunOnStartup
        public bool HasUserEnabledClientRunOnStartup()
        {
            // Reads only the common store; true only for "yes" (any case).
            bool bRetValue = false;

            try
            {
                if (!_isInitialized)
                {
                    return false;
                }

                string keyPath = KEY_USERPREF_ALWAYSRUN_PATH;
                object oValue = null;
                if (_userCommonPrefStore != null && _userCommonPrefStore.GetItem(keyPath, out oValue))
                {
                    if (oValue != null)
                    {
                        string strPref = oValue as string;
                        if (strPref.ToLower().Equals("yes"))
                        {
                            bRetValue = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _log.Info(@"ConfigMgr :Exception in GetSharedConnectionProfile: {0}", e.Message);
            }

            return bRetValue;
        }

        public void SaveUserPrefClientRunOnStartup(bool runOnStartup)
        {
            // Writes "Yes" or "No" to the common store. Enabling also points the Run registry
            // value at iMobility.exe with " /s" when it exists; disabling blanks that value.
            try
            {
                if (!_isInitialized)
                {
                    return;
                }

                string strRunOnStartup = runOnStartup ? "Yes" : "No";
                string keyPath = KEY_USERPREF_ALWAYSRUN_PATH;

                if (_userCommonPrefStore != null)
                {
                    _userCommonPrefStore.SetStoreItem(keyPath, strRunOnStartup);
                }

                if (runOnStartup)
                {
                    var applpath =
                        ActivePath.GetRegistryValue(
                            Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath");
                    var filename = "iMobility.exe";
                    var filepath = Path.Combine(applpath, filename);
                    if (File.Exists(filepath))
                    {
                        filepath += " /s";
                        _log.Info("Setting client path {0} in run registry ", filepath);
                        ActivePath.SetRegistryValue(
                            Consts.LocalMachine_WindowsRunRegistryPath, "OMClient", filepath);
                    }
                }
                else
                {
                    DeleteClientModeSetting();
                }

            }
            catch (Exception e)
            {
                _log.Info(@"ConfigMgr :Exception in SaveSharedConnectionProfile: {0}", e.Message);
            }
        }
        #endregion // ClientStartup

        #region Shared Connection API's

        public bool GetSharedConnectionProfile(out SharedConnectionNetworkProfile sharedProfile)
        {
            // Common store only. A missing SSID returns false. A missing security type returns
            // true with just the SSID. The key is decrypted before it is returned.
            sharedProfile = new SharedConnectionNetworkProfile();
            try
            {
                if (!_isInitialized)
                {
                    return false;
                }
                string id = string.Empty;
                object o = null;


                id = keySCSsid;
                if (_userCommonPrefStore.GetItem(id, out o) && o != null)
                {
                    sharedProfile.SSID = o as string;
                }
                else
                {
                    return false;
                }
                id = keySCSecurityType;
                o = null;
                if (_userCommonPrefStore.GetItem(id, out o) && o != null)
                {
                    string securityType = o as string;
                    long secType = 0;
                    // Non-numeric text leaves SecurityType at its default.
                    if (long.TryParse(securityType, out secType))
                    {
                        sharedProfile.SecurityType = secType;
                    }
                }
                else
                {
                    return true;
                }
                id = keySCNetworkKey;
                o = null;
                if (_userCommonPrefStore.GetItem(id, out o) && o != null)
                {
                    string networkKey = o as string;
                    RevealPIN(ref networkKey);
                    sharedProfile.NetworkKey = networkKey;
                }
            }
            catch (Exception e)
            {
                _log.Info(@"ConfigMgr :Exception in GetSharedConnectionProfile: {0}", e.Message);
                return false;
            }

            return true;
        }

        public bool SaveSharedConnectionProfile(SharedConnectionNetworkProfile sharedProfile)
        {
            try
            {
                if (!_isInitialized || sharedProfile == null)
                {
                    return false;
                }

                // The key is encrypted and every value escaped before the whole
                // SharedConnectionProfile inner XML is replaced in the common store.
                string networkKey = sharedProfile.NetworkKey;

                if (!string.IsNullOrEmpty(networkKey))
                {
                    ObscurePIN(ref networkKey);
                }

                string connectionSharingInnerXML = string.Format(SHAREDCONNECTION_RECORD_INNER_XML,
                                                                 SecurityElement.Escape(sharedProfile.SSID),
                                                                 SecurityElement.Escape(sharedProfile.SecurityType.ToString()),
                                                                 SecurityElement.Escape(networkKey));

                string keyPath = SHAREDCONNECTION_MAIN_NODE;
                if (_userCommonPrefStore != null)
                {
                    var bOk = _userCommonPrefStore.SetStoreItem(keyPath, connectionSharingInnerXML);
                    _log.Info("ConfigMgr :Saved Shared Connection Profile");
                    return bOk;
                }
                else
                {
                    _log.Info("ConfigMgr :Error in SaveSharedConnectionProfile: User store is null ");
                }
            }
            catch (Exception e)
            {
                _log.Info(@"ConfigMgr :Exception in SaveSharedConnectionProfile: {0}", e.Message);
            }

            return false;
        }
        #endregion

        #region Enable/Disable Media

        public List<ClientPreference> GetAllWirelessPreferences()
        {
            // Reports WiFi and MobileData enable states, with an empty or unread value treated as
            // "Yes".
            var prefList = new List<ClientPreference>();
            string wifi = GetUserPrefSupportedMedia(EnumMediaType.WiFi);
            string mb = GetUserPrefSupportedMedia(EnumMediaType.MobileData);
            if (string.IsNullOrEmpty(wifi))
            {
                wifi = "Yes";
            }
            if (string.IsNullOrEmpty(mb))
            {
                mb = "Yes";
            }
            var wificp = new ClientPreference(EnumMediaType.WiFi.ToString(), wifi);
            prefList.Add(wificp);
            var mbcp = new ClientPreference(EnumMediaType.MobileData.ToString(), mb);
            prefList.Add(mbcp);
            return prefList;
        }

        public bool SetAllWirelessPreferences(List<ClientPreference> clientPreferences)
        {
            var retVal = true;
            try
            {
                // Every preference is attempted even after one fails; the result is false when any
                // failed or an exception occurred.
                foreach (var cp in clientPreferences)
                {
                    if (!SaveUserPrefSupportedMedia(cp.PreferenceName, cp.PreferenceValue.ToString()))
                    {
                        retVal = false;
                    }
                }
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }

        public string GetUserPrefSupportedMedia(EnumMediaType userPrefMediaType)
        {
            // Reads the Enabled attribute of the medium's SupportedMedia node; empty before
            // initialization or when absent.
            var mediaStatus = string.Empty;
            var keyPath = string.Format(keyUserPrefSupportedMedia, userPrefMediaType.ToString());

            if (!_isInitialized)
            {
                return string.Empty;
            }

            if (_userPrefStore != null)
            {
                _userPrefStore.GetAttribute(keyPath, attributeEnabled, out mediaStatus);
            }
            else if (_userCommonPrefStore != null)
            {
                _userCommonPrefStore.GetAttribute(keyPath, attributeEnabled, out mediaStatus);
            }

            return mediaStatus;
        }

        public bool SaveUserPrefSupportedMedia(string userPrefMediaType, string value)
        {
            var bRetValue = false;
            // Writes the Enabled attribute. The path used here has no EngineUserPref prefix.
            var keyPath = string.Format(keySupportedMedia, userPrefMediaType.ToString());

            if (!_isInitialized)
            {
                return bRetValue;
            }

            if (_userPrefStore != null)
            {
                bRetValue = _userPrefStore.SetAttribute(keyPath, attributeEnabled, value);
            }
            else if (_userCommonPrefStore != null)
            {
                bRetValue = _userCommonPrefStore.SetAttribute(keyPath, attributeEnabled, value);
            }

            return bRetValue;
        }
        #endregion

        #region SaveDslServiceName
        public bool SetUserPrefDSLServiceName(string serviceName)
        {
            // Updates DSL/ServiceName; when that fails, a DSL element with the name is created
            // under the root. The name is not escaped.
            var bRetValue = false;

            if (!_isInitialized)
            {
                return false;
            }

            try
            {
                bRetValue = SetEngineUserPreference(DSL_SERVICENAME, serviceName);

                if (!bRetValue)
                {
                    string keyInnerXml = string.Format(keyDSLInnerXml, serviceName);
                    List<Dictionary<string, string>> attribs = new List<Dictionary<string, string>>();

                    if (_userPrefStore != null)
                    {
                        bRetValue = _userPrefStore.CreateStoreItem(
                            ENGINE_PREF_MAIN_NODE,
                            DSL_PREFERENCE_KEY_NODE,
                            attribs,
                            keyInnerXml);
                    }
                    else if (_userCommonPrefStore != null)
                    {
                        bRetValue = _userCommonPrefStore.CreateStoreItem(
                            ENGINE_PREF_MAIN_NODE,
                            DSL_PREFERENCE_KEY_NODE,
                            attribs,
                            keyInnerXml);
                    }
                }

            }
            catch (Exception e)
            {
                _log.Info("SetUserPrefDSLServiceName. Exception {0}", e.Message);
                bRetValue = false;
            }

            return bRetValue;
        }

        public bool GetUserPrefDSLServiceName(out string serviceName)
        {
            var bRetValue = false;
            // Returns true even when nothing is stored, with serviceName set to null in that case.
            serviceName = string.Empty;

            if (!_isInitialized)
            {
                return false;
            }

            try
            {
                //Get the network type preference
                object oValue = GetEngineUserPreference(DSL_SERVICENAME, false);
                serviceName = oValue as string;

                bRetValue = true;
            }
            catch (Exception e)
            {
                _log.Info("GetUserPrefDSLServiceName. Exception {0}", e.Message);
                bRetValue = false;
            }

            return bRetValue;
        }
        #endregion

        #region ShowMBPreferred
        public bool IsMBNetworkPreferred()
        {
            if (!_isInitialized)
            {
                return false;
            }

            // True only when the stored value, trimmed, is "yes" in any case.
            var netwConf = GetEngineUserPreference(NETWORKS_SHOW_MB_PREFERRED);
            return ((netwConf != null) && (((string)netwConf).ToLower().Trim() == "yes"));
        }

        public bool SetMBNetworkPreferred(bool preferMBNetwork)
        {
            var bRetValue = false;

            if (!_isInitialized)
            {
                return false;
            }

            try
            {
                // Updates ShowMBPreferred, or creates it under Networks when it is absent.
                bRetValue = SetEngineUserPreference(NETWORKS_SHOW_MB_PREFERRED, (preferMBNetwork ? "yes" : "no"));

                if (!bRetValue)
                {
                    string keyInnerXml = preferMBNetwork ? "yes" : "no";
                    List<Dictionary<string, string>> attribs = new List<Dictionary<string, string>>();

                    if (_userPrefStore != null)
                    {
                        bRetValue =
                            _userPrefStore.CreateStoreItem(SHOW_MB_PREFERRED_PARENT_NODE, keyShowMBPreferredNode, attribs, keyInnerXml);
                    }
                    else if (_userCommonPrefStore != null)
                    {
                        bRetValue =
                            _userCommonPrefStore.CreateStoreItem(SHOW_MB_PREFERRED_PARENT_NODE, keyShowMBPreferredNode,
                                                                attribs, keyInnerXml);
                    }
                }

            }
            catch (Exception e)
            {
                _log.Info("SetMBNetworkPreferred. Exception {0}", e.Message);
                bRetValue = false;
            }

            return bRetValue;
        }

        #endregion

        #region SaveSmartPhoneNotifcationState

        public bool SetUserPrefSmartPhoneNotification(bool showMessage)
        {
            var bRetValue = false;

            if (!_isInitialized)
            {
                return false;
            }

            try
            {
                // Stored as "Yes" or "No".
                bRetValue = SetEngineUserPreference(keyUserPrefSmartPhoneShowElement, (showMessage ? "Yes" : "No"));
            }
            catch (Exception e)
            {
                _log.Info("SetUserPrefSmartPhoneNotification. Exception {0}", e.Message);
                bRetValue = false;
            }

            return bRetValue;
        }

        public bool GetUserPrefSmartPhoneNotification(out bool show)
        {
            // A missing preference means notifications are not shown; a stored value hides them
            // only when it is "no" (any case).
            show = true;
            var bRetValue = false;
            var strPref = string.Empty;

            if (!_isInitialized)
            {
                return false;
            }

            try
            {
                var oValue = GetEngineUserPreference(keyUserPrefSmartPhoneShowElement);
                if (oValue == null)
                {
                    _log.Info("User preference for SmartPhone Notifications not found. Defaulting to do not show notifications");
                    show = false;
                }
                else
                {
                    strPref = oValue as string;
                    if (!string.IsNullOrEmpty(strPref))
                    {
                        if (strPref.ToLower().Equals("no"))
                        {
                            show = false;
                        }
                    }
                }

                bRetValue = true;
            }
            catch (Exception e)
            {
                _log.Info("GetUserPrefSmartPhoneNotification. Exception {0}", e.Message);
                bRetValue = false;
            }

            return bRetValue;
        }

        #endregion

        #region RealTimeNetwork API's

        public bool GetRTNSymmetricKey(out string symmetricKey)
        {
            // Common store only; the stored key is decrypted before it is returned. Missing data
            // or a decryption error returns false with an empty key.
            symmetricKey = string.Empty;
            try
            {
                if (!_isInitialized)
                {
                    return false;
                }

                string id = string.Empty;
                object o = null;

                id = KEY_USERPREF_RTN_SYMMETRICKEY;
                if (_userCommonPrefStore.GetItem(id, out o) && o != null)
                {
                    string tmpSymmetricKey = o as string;
                    symmetricKey = KeyCrypto.Decrypt(tmpSymmetricKey, false);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                _log.Info(@"ConfigMgr :Exception in GetRTNSymmetricKey: {0}", e.Message);
                return false;
            }

            return true;
        }

        public bool SaveRTNSymmetricKey(string symmetricKey)
        {
            // Encrypts the key and replaces the whole RTN node's inner XML in the common store; an
            // empty key is refused.
            try
            {
                string internalsymmetricKey = string.Empty;

                if (!_isInitialized || string.IsNullOrEmpty(symmetricKey))
                {
                    return false;
                }

                if (!string.IsNullOrEmpty(symmetricKey))
                {
                    internalsymmetricKey = KeyCrypto.Encrypt(symmetricKey, false);
                }

                string rtnSizeAndDistanceInnerXML = string.Format(KEY_USERPREF_RTN_SYMMETRICKEY_inner_xml,
                                                                  SecurityElement.Escape(internalsymmetricKey));

                string keyPath = KEY_USERPREF_RTN_NODE;
                var bOk = false;
                if (_userCommonPrefStore != null)
                {
                    bOk = _userCommonPrefStore.SetStoreItem(keyPath, rtnSizeAndDistanceInnerXML);
                    _log.Info("ConfigMgr :Saved RTN shared key");
                }
                else
                {
                    _log.Info("ConfigMgr :Error in SaveRTNSymmetricKey: User store is null ");
                }

                return bOk;
            }
            catch (Exception e)
            {
                _log.Info(@"ConfigMgr :Exception in SaveRTNSymmetricKey: {0}", e.Message);
            }

            return false;
        }
        #endregion

        #region Network ranking

        /// <summary>
        /// Get the contributor object from Engine Store
        /// </summary>
        /// <returns>Contributor object else null</returns>
        private Contributor GetContributor()
        {
            // Follows Connectivity, NetworkDetection, NetworkRanking and Contributors, stopping
            // with null at the first missing level.
            Contributor contributor = null;
            var connectivity = GetConnectivityObject();

            if (connectivity != null)
            {
                var detection = connectivity.NetworkDetection;

                if (detection != null)
                {
                    var rank = detection.NetworkRanking;

                    if (rank != null)
                    {
                        contributor = rank.Contributors;
                    }
                }
            }

            return contributor;
        }

        /// <summary>
        /// Return the weightage for Signal Strength
        /// </summary>
        /// <returns>Weightage of signal strength else 0</returns>
        public float GetSignalStrengthWeightage()
        {
            // Weight of signal strength in ranking; 0 when the contributor is absent. The
            // media-type, connection-history and provisioner-type getters below follow the same
            // rule.
            var weightage = 0.0f;
            var contributors = GetContributor();

            if (contributors != null)
            {
                var signalStrength = contributors.SignalStrength;
                if (signalStrength != null)
                {
                    weightage = signalStrength.Weight;
                }
            }

            return weightage;
        }

        /// <summary>
        /// Return the weightage for Mediatype
        /// </summary>
        /// <returns>Weightage of media type else 0</returns>
        public float GetMediaTypeWeightage()
        {
            var weightage = 0.0f;
            var contributors = GetContributor();

            if (contributors != null)
            {
                var mediaType = contributors.MediaType;
                if (mediaType != null)
                {
                    weightage = mediaType.Weight;
                }
            }

            return weightage;
        }

        /// <summary>
        /// Return the weightage for Connection History
        /// </summary>
        /// <returns>Weightage of connection history else 0</returns>
        public float GetConnectionHistoryWeightage()
        {
            float weightage = 0.0f;
            var contributors = GetContributor();

            if (contributors != null)
            {
                var connectionHistory = contributors.ConnectionHistory;
                if (connectionHistory != null)
                {
                    weightage = connectionHistory.Weight;
                }
            }

            return weightage;
        }

        /// <summary>
        /// Return the weightage for provisioner type
        /// </summary>
        /// <returns>Weightage of provisioner type else 0</returns>
        public float GetProvisionerTypeWeightage()
        {
            float weightage = 0.0f;
            var contributors = GetContributor();

            if (contributors != null)
            {
                var prType = contributors.ProvisionerType;
                if (prType != null)
                {
                    weightage = prType.Weight;
                }
            }

            return weightage;
        }

        /// <summary>
        /// Return the threshold of signal strength 
        /// </summary>
        /// <returns>List of thresholds else null</returns>
        public List<object> GetSignalBarSettings()
        {
            // Null when no SignalStrength contributor exists, but an empty list when it has no
            // bars. Each bar becomes a dictionary with Min, Max, Score and NoOfBars.
            List<object> bars = null;
            var contributors = GetContributor();

            if (contributors != null)
            {
                var signalStrength = contributors.SignalStrength;
                if (signalStrength != null)
                {
                    bars = new List<object>();
                    if ((signalStrength.SignalBars != null) && (signalStrength.SignalBars.Count > 0))
                    {
                        foreach (SignalBar bar in signalStrength.SignalBars)
                        {
                            var barList = new Dictionary<string, object>
                                {
                                        { "Min", bar.Min },
                                        { "Max", bar.Max },
                                        { "Score", bar.Score },
                                        { "NoOfBars", bar.NoOfBars }
                                };
                            bars.Add(barList);
                        }
                    }
                }
            }

            return bars;
        }

        /// <summary>
        /// Return the mediatype settings
        /// </summary>
        /// <returns>Dictionary of mediatypes else null</returns>
        public Dictionary<string, object> GetMediaSettings()
        {
            // Null without a MediaType contributor, otherwise keyed by media type. Dictionary.Add
            // throws when a media type repeats.
            Dictionary<string, object> mediaTypes = null;
            var contributors = GetContributor();

            if (contributors != null)
            {
                var mediaType = contributors.MediaType;
                if (mediaType != null)
                {
                    mediaTypes = new Dictionary<string, object>();
                    if ((mediaType.MediaList != null) && (mediaType.MediaList.Count > 0))
                    {
                        foreach (Media media in mediaType.MediaList)
                        {
                            var mediaList = new Dictionary<string, object>
                                 {
                                        {"Type", media.MediaType},
                                        {"Score", media.Score}
                                 };
                            mediaTypes.Add(media.MediaType, mediaList);
                        }
                    }
                }
            }
            return mediaTypes;
        }

        /// <summary>
        /// Return the provisioner type settings
        /// </summary>
        /// <returns>Dictionary of provisioner type setting else null</returns>
        public Dictionary<string, object> GetProvisionerTypeSettings()
        {
            // Null without a ProvisionerType contributor, otherwise keyed by provisioner name; a
            // repeated name throws.
            Dictionary<string, object> provTypes = null;
            var contributors = GetContributor();

            if (contributors != null)
            {
                var provType = contributors.ProvisionerType;
                if (provType != null)
                {
                    provTypes = new Dictionary<string, object>();
                    if ((provType.ProvisionerList != null) && (provType.ProvisionerList.Count > 0))
                    {
                        foreach (Provisioner prType in provType.ProvisionerList)
                        {
                            var provList = new Dictionary<string, object>
                                        {
                                                { "Name", prType.Name },
                                                { "Score", prType.Score }
                                        };
                            provTypes.Add(prType.Name, provList);
                        }
                    }
                }
            }
            return provTypes;
        }

        /// <summary>
        /// Return the initial score of connection history
        /// </summary>
        /// <returns>Score else 0</returns>
        public int GetConnectionInitialScore()
        {
            // Connection-history scores (initial, success, failure) are 0 when the contributor is
            // missing.
            int initialScore = 0;
            var contributors = GetContributor();

            if ((contributors != null) && (contributors.ConnectionHistory != null))
            {
                initialScore = contributors.ConnectionHistory.InitialScore;
            }

            return initialScore;
        }

        /// <summary>
        /// Return the score of connection history is successful
        /// </summary>
        /// <returns>Score else 0</returns>
        public int GetConnectionSuccessScore()
        {
            int successScore = 0;
            var contributors = GetContributor();

            if ((contributors != null) && (contributors.ConnectionHistory != null))
            {
                successScore = contributors.ConnectionHistory.Success;
            }

            return successScore;
        }

        /// <summary>
        /// Return the score of connection history is not successful
        /// </summary>
        /// <returns>Score else 0</returns>
        public int GetConnectionFailureScore()
        {
            int failureScore = 0;
            var contributors = GetContributor();

            if ((contributors != null) && (contributors.ConnectionHistory != null))
            {
                failureScore = contributors.ConnectionHistory.Failure;
            }

            return failureScore;
        }
        #endregion
        #endregion Client View API
    }
}
