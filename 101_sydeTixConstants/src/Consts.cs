/*
 * Gathers the string and numeric constants that other parts of the program share. These are
 * registry key and value names, named-pipe endpoint addresses, property-bag and event names,
 * database table and column names, XPath queries into a profile, user messages, Win32 values and
 * authentication method names. Nearly all members are compile-time constants, which callers copy
 * into their own assemblies, so a changed value reaches another assembly only when that assembly
 * is rebuilt. The registry paths are static readonly fields instead, built once by the static
 * constructor from the bitness of the running process. Nested static classes group region database
 * file names, activation results, config-update messages and event names; among them only the
 * region class has logic, which builds file names from its region list.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
  /// <summary>
  /// Cannot be instantiated. Reading a const member never runs the static constructor, because
  /// const values are inlined where they are used. Reading any static readonly path does run it, so
  /// those paths are always filled before their first read.
  /// </summary>
  public static class Consts
  {
    #region Registry Keys Constants

    /// <summary>
    /// Registry value names only; the key each is read from or written to is not fixed here, so a
    /// caller must pair the name with the right key path.
    /// </summary>
    public const string AppDatapathKeyName = "AppDataPath";

    public const string RegistryKeyIgnoreAmIOn = "IgnoreAmIOn";

    public const string RegistryKeyNetworkBridge = "NetworkBridge";

    public const string RegistryKeyNetworkBridgeSupported = "Supported";

    public const string RegistryKeyDisableBL = "DisableBL";

    public const string RegistryKeyDisableRTN = "DisableRTN";

    public const string RegistryKeyAutoConnectIgnoreGIS = "AutoConnect_IgnoreGIS";

    public const string RegistryKeyAllowConnectWithoutLogin = "AllowConnectWithoutLogin";

    /// <summary>
    /// Like the other readonly paths, this is assigned only in the static constructor, but its
    /// value does not depend on process bitness.
    /// </summary>
    public static readonly string CurrentUser_MobilityPreferencesRegistryPath;

    // refactoring registry keys for better reusability. 
    public static readonly string LocalMachine_MobilityClientRegistryPath;

    /// <summary>
    /// Like the other LocalMachine paths, this is assigned in the static constructor and gains a
    /// Wow6432Node segment when the process is 64-bit.
    /// </summary>
    public static readonly string LocalMachine_WindowsRunRegistryPath;

    public static readonly string LocalMachine_WindowsNTVersionRegistryPath;

    public static readonly string LocalMachine_MigratorPluginPath;

    public static readonly string LocalMachine_MigrationPath;

    /// <summary>
    /// A composite format string rather than a ready key path: its leading {0} segment must be
    /// filled with string.Format before it names a key, and it ends with a backslash so a profile
    /// subkey name can be appended directly.
    /// </summary>
    public static readonly string CurrentUser_WiFiNBProfilesRegistryPath;

    /// <summary>
    /// Built in the static constructor from LocalMachine_MobilityClientRegistryPath plus a trailing
    /// AccountOverrides segment, so it inherits that path's bitness prefix.
    /// </summary>
    public static readonly string LocalMachine_AccountOverrideRegistryPath;

    /// <summary>
    /// Despite having no LocalMachine prefix in its name, this is built from the same
    /// bitness-dependent root as the LocalMachine paths.
    /// </summary>
    public static readonly string MigrationFlagRegistryLocation;

    public static readonly string RegistryDefaultBrowser;

    /// <summary>
    /// A format string: {0} must be replaced with a subkey name found under RegistryDefaultBrowser
    /// to reach that entry's open command key.
    /// </summary>
    public static readonly string RegistryDefaultBrowserEXE;

    public static readonly string LocalMachine_MobilityClientConfigRegistryPath;

    public const string RegistryInstallBrandingKey = "InstallBranding";

    public const string ActiveConfigKeyName = "Active";

    public const string ActivationStateKeyName = "ActivationState";

    /// <summary>
    /// Registry key for reading product name on here
    /// </summary>
    public const string WinNTCurrentVersionKeyName = "CurrentVersion";

    /// <summary>
    /// Registry key for reading product name on here
    /// </summary>
    public const string WinNTProductName = "ProductName";

    public const string SystemModel = "System Model";

    public const string SystemManufacturer = "System Manufacturer";

    public const string SerialNumber = "SerialNumber";

    /// <summary>
    /// Used in App_Settings and ClientViewOptions table
    /// Registry flag which is set to 0 or 1 to indicate whether OM Lite support is enabled for the device
    /// </summary>
    public const string OMLiteSupport = "OMLiteSupport";

    /// <summary>
    /// Registry flag which is set by the OM Client to indicate whether it is running in full or lite mode
    /// </summary>
    public const string ClientModeKeyName = "OMClient";

    /// <summary>
    /// Executable names for the two client modes described at FullClientConfigKey below; a
    /// comparison against a process or Run entry needs the exact text, including the extension.
    /// </summary>
    public const string FullClientModeApp = "iMobility.exe";

    public const string LiteClientModeApp = "OMLite.exe";

    /// <summary>
    /// ClientView Registry Key being accessed by OM and OM Lite
    /// iMobility.exe and OMLite.exe will determine the location of this key by checking the ClientView registry
    /// key. All of UI logic in the client will read options from config.xml profile based on whether this key
    /// is set to open_mobile or open_mobile_lite
    /// Another registry key WINDOWS\CurrentVersion\Run\ is either set to iMobility.exe or OmLite.exe based
    /// on what kind of client is running.
    /// </summary>
    public const string FullClientConfigKey = "open_mobile";

    /// <summary>
    /// The lite-mode counterpart of FullClientConfigKey; the two differ only by the trailing
    /// suffix, so a prefix match on the full-mode value would also accept this one.
    /// </summary>
    public const string LiteClientConfigKey = "open_mobile_lite";

    /// <summary>
    /// Further values for the config key besides the two mode keys; they are plain strings, and
    /// nothing here ties them to either mode.
    /// </summary>
    public const string UserOptionClientConfigKey = "user_option";

    public const string NoShowOptionClientConfigKey = "no_show";

    #endregion

    #region Service Constants
    /// <summary>
    /// Under the Windows service control manager, ServiceName is the key used to find the service
    /// and ServiceDisplayName is only the text shown to users. They hold the same text here, but
    /// they are separate constants, so changing one leaves the other as it is.
    /// </summary>
    public const string ServiceName = "iMobilityService";
    public const string ServiceDisplayName = "iMobilityService";
    public const string ServiceDescription = "Enables network connectivity";
    #endregion

    #region EventLogSourceName
    /// <summary>
    /// The event log source shares its text with ServiceName but is a separate constant.
    /// </summary>
    public const string EventLogSourceName = "iMobilityService";

    /// <summary>
    /// In a regular C# literal, the doubled backslashes yield a backslash followed by n, not
    /// newline characters. Whether line breaks appear depends on whatever displays the text, and
    /// the details are expected to be appended after the trailing sequences.
    /// </summary>
    public const string ApplicationError = "An application error occurred. Please contact the help desk with the following information:\\n\\n";

    public const string MobilityWCFGroup = "mobilitySDKService";
    #endregion

    #region Proxy Service Constants
    public const string ProxyError = "sydeTixMobilityService is off.Please start sydeTixMobilityService server first then try to connect";
    public const string EventLogTypeName = "Application";

    #endregion

    #region Mobility WCF Endpoints URLs
    /// <summary>
    /// Addresses for the WCF named-pipe transport; the host and each client must use byte-identical
    /// strings. A net.pipe address on localhost is reachable only from processes on the same
    /// machine.
    /// </summary>
    public const string ServiceStatusServiceEndpointAddress = "net.pipe://localhost/Mobility_ServiceStatusService/ServiceStatusService";

    public const string ClientUtilityServiceEndpointAddress = "net.pipe://localhost/Mobility_ClientUtilityService/ClientService";

    public const string EventServiceEndpointAddress = "net.pipe://localhost/Mobility_EventService/EventService";

    public const string ConnectivityServiceEndpointAddress = "net.pipe://localhost/Mobility_ConnectivityService/ConnectivityService";

    public const string NetworkProviderEndpointAddress = "net.pipe://localhost/Mobility_NetworkService/NetworkService";

    public const string DeviceServiceEndpointAddress = "net.pipe://localhost/Mobility_DeviceService/DeviceService";

    public const string DialServiceEndpointAddress = "net.pipe://localhost/Mobility_DialService/DialService";
    #endregion

    #region Mobility Plugin Pipe

    /// <summary>
    /// Named-pipe name with a fixed braced suffix; both ends of the pipe must use this exact
    /// string, suffix included, or they will not find each other.
    /// </summary>
    public const string MobilityUIPluginPipe = "iMobility-UIPlugin-{5E088AC0-48D8-4f99-9545-A26F3447E4F5}";
    #endregion

    #region Property bag constants

    /// <summary>
    /// Property-bag keys; bag lookups match on these strings exactly, so a renamed value splits
    /// writers from readers.
    /// </summary>
    public const string ScannedList = "ScannedList";
    public const string ReferenceScannedList = "ReferenceScannedList";

    public const string CharacterizedList = "CharacterizedList";

    public const string RuntimeStore = "RuntimeStore";

    public const string NonBroadcastList = "NonBroadcastList";

    public const string OsName = "OsName";

    public const string BrowserFormWindowWidth = "BrowserFormWindowWidth";

    public const string BrowserFormWindowHeight = "BrowserFormWindowHeight";

    public const string FoundNew = "FoundNew";

    public const string StepName = "StepName";

    /// <summary>
    /// Several of these keys differ from their identifiers, for example AdapterGuidName holds
    /// "AdapterGUID", so search by value when tracing a key.
    /// </summary>
    public const string AdapterGuidName = "AdapterGUID";

    public const string NetworkNameName = "NetworkName";

    public const string UserNameName = "UserName";

    public const string DomainNameName = "DomainName";

    public const string PasswordName = "Password";

    public const string OwnedAdapterGUIDName = "OwnedAdapterGUID";

    public const string MediaTypeName = "MediaTypeName";

    #endregion

    #region One Click events
    /// <summary>
    /// The event names carry a prefix that the identifiers lack; a subscriber matches on the string
    /// value, not on the field name.
    /// </summary>
    public const string connRequestEvent = "CWFRequestConnect";
    public const string disconnRequestEvent = "CWFRequestDisconnect";
    public const string credentialProvidedEvent = "CWFCredentialsProvided";
    public const string networkProfileProvidedEvent = "CWFNetworkProfileProvided";
    public const string userConsentProvidedEvent = "CWFUserConsentProvided";
    #endregion

    /// <summary>
    /// Builds the SQLite file names of per-region databases from a fixed region list and a list
    /// type.
    /// </summary>
    public static class BrownListRegions
    {
      /// <summary>
      /// The order of this array fixes the order of the names that GetRegionDbNames returns. It can
      /// reference the constants declared below it because const values are fixed at compile time,
      /// so declaration order does not matter. It is a public, writable field and is read on every
      /// call, so a change made elsewhere alters every later result.
      /// </summary>
      public static string[] AllRegions = new [] { REGION_AFRICA, REGION_AMERICAS, REGION_ASIA, REGION_AUSTRALIA, REGION_EUROPE, REGION_UNKNOWN };

      public const string REGION_AFRICA = "AF_1";

      public const string REGION_AMERICAS = "AM_1";

      public const string REGION_ASIA = "AME_1";

      public const string REGION_AUSTRALIA = "AO_1";

      public const string REGION_EUROPE = "EU_1";

      /// <summary>
      /// Included in AllRegions, so every name list also holds a file for the unknown region, six
      /// names in all.
      /// </summary>
      public const string REGION_UNKNOWN = "UNKNOWN";

      /// <summary>
      /// List-type strings that BlackListRegionFiles and WhiteListRegionFiles pass as the type
      /// argument.
      /// </summary>
      public const string WHITELIST = "whitelist";

      public const string BLACKLIST = "blacklist";

      public const string REGION_ID = "regionid";

      /// <summary>
      /// Stored without a leading dot; the dot comes from the format string in GetRegionDbNames.
      /// </summary>
      public const string SQLITE_EXTENSION = "sqlite";

      /// <summary>
      /// Returns six names ending in _blacklist.sqlite, one per AllRegions entry in the same order.
      /// </summary>
      public static string[] BlackListRegionFiles()
      {
        return GetRegionDbNames(BLACKLIST);
      }

      /// <summary>
      /// Same shape as BlackListRegionFiles, with whitelist as the type.
      /// </summary>
      public static string[] WhiteListRegionFiles()
      {
        return GetRegionDbNames(WHITELIST);
      }

      /// <summary>
      /// Returns a new array on each call, so callers may change it freely. The type is not
      /// checked: any string is accepted, and a null type is formatted as empty. For example,
      /// "blacklist" gives "AF_1_blacklist.sqlite" first and "UNKNOWN_blacklist.sqlite" last, while
      /// null gives "AF_1_.sqlite".
      /// </summary>
      public static string[] GetRegionDbNames(string type)
      {
        // Sized from AllRegions so that index i of the result always belongs to region i.
        string[] dbNames = new string[AllRegions.Length];

        for (int i = 0; i < AllRegions.Length; i++)
        {
          // Joins region, underscore, type, dot and extension; with region "EU_1" and type
          // "whitelist" this yields "EU_1_whitelist.sqlite".
          dbNames[i]= string.Format("{0}_{1}.{2}", AllRegions[i], type, SQLITE_EXTENSION);
        }

        return dbNames;
      }
    }

    public const string DBDataStoreName = "MobilityDB";

    public const string FHDBDataStoreName = "FHDB";

    public const string FHDatabaseStoreFileName = "fhis.sqlite";

    /// <summary>
    /// The archive name is the store file name with a .zip extension appended, so the two must
    /// change together to stay paired.
    /// </summary>
    public const string FHDatabaseStoreArchFileName = "fhis.sqlite.zip";

    /// <summary>
    /// Typed Int64 while most numeric constants here are Int32; no unit is stated, so check the
    /// consumer before changing it.
    /// </summary>
    public const Int64 defaultScheduleInterval = 15000;

    #region Table Names and Fields

    /// <summary>
    /// Table and column identifiers are used as given. Changing a value changes which table or
    /// column the SQL addresses, so each value has to match the database schema.
    /// </summary>
    public const string SniffedTableName = "SNIFFED_NETWORKS";

    public const string SniffedTableNetworkName = "NETWORK_NAME";

    public const string SniffedTableMediaAccessType = "MEDIA_TYPE";

    public const string SniffedTableMacAddress = "MAC_ADDRESS";

    public const string SniffedTableSecurity = "SECURITY";

    public const string SniffedTableBroadcast = "BROADCAST";

    public const string SniffedTableSignalStrength = "SIGNAL_STRENGTH";

    public const string SniffedTableConnectionStatus = "CONNECTION_STATUS";

    public const string SniffedTableAdapterID = "ADAPTER_ID";

    public const string SniffedTableProfileName = "PROFILE_NAME";

    public const string SniffedTableIs8021x = "IS8021X";

    public const string SniffedTableSecurityEnabled = "SECURITY_ENABLED";

    public const string SniffedTableNetworkMode = "NETWORK_MODE";

    public const string SniffedTableNetworkNumber = "NETWORK_NUMBER";

    public const string SniffedTableNetworkType = "NETWORK_TYPE";

    public const string SniffedTableRoamingStatus = "ROAMING_STATUS";

    public const string SniffedTableAPN = "APN";

    /// <summary>
    /// Columns of CHARACTERIZED_NETWORKS; NETWORK_NAME and MEDIA_TYPE repeat the values used for
    /// SNIFFED_NETWORKS but are separate constants.
    /// </summary>
    public const string CharacterizedNetworkTableName = "CHARACTERIZED_NETWORKS";

    public const string CharacterizedNetworkName = "NETWORK_NAME";

    public const string CharacterizedMediaAccessType = "MEDIA_TYPE";

    public const string CharacterizedAllowConnect = "ALLOW_CONNECT";

    public const string CharacterizedDirectoryScore = "DIRECTORY_SCORE";
    
    public const string CharacterizedHistoryScore = "HISTORY_SCORE";
    
    public const string CharacterizedMediaTypeScore = "MEDIA_TYPE_SCORE";
    
    public const string CharacterizedProvTypeScore = "PROV_TYPE_SCORE";
    
    public const string CharacterizedSignalScore = "SIGNAL_STRENGTH_SCORE";
    
    public const string CharacterizedPriorityScore = "PRIORITY_SCORE";

    public const string CharacterizedDisplayNetwork = "DISPLAY_NETWORK";

    public const string CharacterizedNetworkID = "NEP_ID";

    public const string CharacterizedSignalStrengthBars = "SIGNAL_STRENGTH_BARS";

    /// <summary>
    /// View columns. Many values equal constants of the tables above, such as NETWORK_NAME, NEP_ID,
    /// MAC_ADDRESS, OWNER_ID and SSIDMASK. Each is still its own constant, so editing a table
    /// constant does not update the matching view constant.
    /// </summary>
    public const string CharacterizedWifiNWViewName = "CHARACTERIZED_WIFI_NW_VIEW";

    public const string CharacterizedViewNetworkName = "NETWORK_NAME";

    public const string CharacterizedViewNetworkID = "NEP_ID";

    public const string CharacterizedViewAllowConnect = "ALLOW_CONNECT";

    public const string CharacterizedViewPriorityScore = "PRIORITY_SCORE";

    public const string CharacterizedViewDirectoryScore = "DIRECTORY_SCORE";

    public const string CharacterizedViewHistoryScore = "HISTORY_SCORE";

    public const string CharacterizedViewMediaTypeScore = "MEDIA_TYPE_SCORE";

    public const string CharacterizedViewProvTypeScore = "PROV_TYPE_SCORE";

    public const string CharacterizedViewSignalScore = "SIGNAL_STRENGTH_SCORE";

    public const string CharacterizedViewDisplayNetwork = "DISPLAY_NETWORK";

    public const string CharacterizedViewSignalStrengthBars = "SIGNAL_STRENGTH_BARS";

    public const string CharacterizedViewMediaType = "MEDIA_TYPE";

    public const string CharacterizedViewMacAddress = "MAC_ADDRESS";

    public const string CharacterizedViewSecurity = "SECURITY";

    public const string CharacterizedViewBroadcast = "BROADCAST";

    public const string CharacterizedViewSignalStrength = "SIGNAL_STRENGTH";

    public const string CharacterizedViewAdapterID = "ADAPTER_ID";

    public const string CharacterizedViewOwnerId = "OWNER_ID";

    public const string CharacterizedViewAuthMethodCode = "AUTH_METHOD_CODE";

    public const string CharacterizedViewSupplierId = "SUPPLIER_ID";

    public const string CharacterizedViewDescriptor = "DESCRIPTOR";

    public const string CharacterizedViewVersion = "VERSION";

    public const string CharacterizedViewStatus = "STATUS";

    public const string CharacterizedViewSsidMask = "SSIDMASK";

    public const string CharacterizedViewKeyIndex = "KEYINDEX";

    public const string CharacterizedViewKeyValue = "KEYVALUE";

    public const string CharacterizedViewCertIssuedTo = "CERTISSUEDTO";

    public const string CharacterizedViewCertIssuedByHash = "CERTISSUEDBYHASH";

    public const string CharacterizedViewISeelEnabled = "ISEELENABLED";
    
    public const string CharacterizedViewDirectoryPriority = "DIRECTORY_PRIORITY";

    public const string CharacterizedViewDirectoryId = "DIRECTORY_ID";

    public const string CharacterizedViewDirectoryAccount = "DIRECTORY_ACCOUNT";

    public const string CharacterizedViewProfileName = "PROFILE_NAME";

    public const string CharacterizedViewPrefix = "PREFIX";

    public const string CharacterizedViewSuffix = "SUFFIX";

    public const string CharacterizedViewIs8021x = "IS8021X";

    public const string CharacterizedViewSecurityEnabled = "SECURITY_ENABLED";

    public const string CharacterizedViewNetworkNumber = "NETWORK_NUMBER";

    public const string CharacterizedViewNetworkType = "NETWORK_TYPE";

    public const string CharacterizedViewRoamingStatus = "ROAMING_STATUS";

    public const string CharacterizedViewAPN = "APN";

    /// <summary>
    /// The wildcard table has no column constants of its own here; only the NepWIFI column names
    /// below are defined.
    /// </summary>
    public const string NepWIFITableName = "NEPWIFI";

    public const string NepWIFIWildcardTableName = "NEPWIFI_WILDCARD";

    public const string NepWIFINepId = "NEP_ID";

    public const string NepWIFIMediaType = "MEDIA_TYPE";

    public const string NepWIFIOwnerId = "OWNER_ID";

    public const string NepWIFISupplierId = "SUPPLIER_ID";

    public const string NepWIFIDescriptor = "DESCRIPTOR";

    public const string NepWIFIVersion = "VERSION";

    public const string NepWIFIStatus = "STATUS";

    public const string NepWIFISsid = "SSID";

    public const string NepWIFISsidMask = "SSIDMASK";

    public const string NepWIFISecurity = "SECURITY";

    public const string NepWIFIBroadcast = "BROADCAST";

    public const string NepWIFIKeyIndex = "KEYINDEX";

    public const string NepWIFIKeyValue = "KEYVALUE";

    public const string NepWIFICertIssuedTo = "CERTISSUEDTO";

    public const string NepWIFICertIssuedByHash = "CERTISSUEDBYHASH";
   
    public const string NepWIFIISeelEnabled = "ISEELENABLED";
    
    public const string NepWIFIDirectoryPriority = "DIRECTORY_PRIORITY";

    public const string NepWIFIDirectoryId = "DIRECTORY_ID";

    public const string NepWIFIDirectoryAccount = "DIRECTORY_ACCOUNT";

    /// <summary>
    /// INPR and LOCALCONTENTURL appear only among the NepWIFI columns and have no CharacterizedView
    /// counterpart.
    /// </summary>
    public const string NepWIFIINPR = "INPR";

    public const string NepWIFIAuthMethodCode = "AUTH_METHOD_CODE";

    public const string NepWIFIPrefix = "PREFIX";

    public const string NepWIFISuffix = "SUFFIX";

    public const string NepWIFILocalContentURL = "LOCALCONTENTURL";


    public const string UseGatewayReturned = "UseGatewayReturned";

    public const string UnknownNetwork = "Unknown Network";

    /// <summary>
    /// Cache table columns; MacAddress and SSID hold the same text as the equally named columns
    /// elsewhere but are independent constants.
    /// </summary>
    public const string MacSSIDCacheTableName = "MAC_SSID_CACHE";

    public const string MacAddress = "MAC_ADDRESS";

    public const string SSID = "SSID";

    public const string Annotation_MediaType = "MEDIA_TYPE";

    /// <summary>
    /// An XPath prefix ending in a slash; keyStartUpStageActions and
    /// keyAvailableNetworksFiltersFilter spell the same prefix out in full rather than building on
    /// this constant.
    /// </summary>
    public const string MediaProfile = "Profile/AvailableNetworks/";

    public const string DeviceOverride = "DeviceOverride";

    public const string ExcludeDevice = "ExcludeDevice";    

    public const string AnnotationDefinitionTableName = "ANNOTATION_DEFINITION";

    public const string AnnotationLocalizationTable = "ANNOTATION_LOCALIZATION";

    public const string NetworkAnnotationTableName = "NETWORK_ANNOTATIONS";

    public const string AnnotationId = "ANNOTATION_ID";

    public const string AnnotationType = "TYPE";

    public const string AnnotationValue = "VALUE";

    public const string AnnotationLocale = "LOCALE_ID";

    public const string AnnotationDefaultLocale = "DEFAULT_LOCALE_ID";

    public const string NetworkName = "Network_Name";

    /// <summary>
    /// Concatenated at compile time into "CriteriaResultSet.Network_Name", so it follows
    /// NetworkName only after a rebuild of every user.
    /// </summary>
    public const string ResultSetNetworkNameKeyWord = "CriteriaResultSet." + NetworkName;

    /// <summary>
    /// The predicate keeps only the Stage element whose name attribute equals startup; the match is
    /// exact and case-sensitive, as XPath string comparison is.
    /// </summary>
    public const string keyStartUpStageActions = "Profile/AvailableNetworks/Actions/Stage[@name='startup']";

    public const string keyAvailableNetworksFiltersFilter = "Profile/AvailableNetworks/Filters/Filter";

    public const string annotationKey = "Profile/Annotations/Annotation";

    public const string annotationTypeKey = "Profile/Annotations/Annotation[@ID='{0}']/@Type";

    public const string annotationDefaultLocaleKey = "Profile/Annotations/Annotation[@ID='{0}']/DefaultLocale";

    public const string textAnnotationValueKey = "Profile/Annotations/Annotation[@ID='{0}']/Value[@LocaleID='{1}']";

    /// <summary>
    /// Unlike textAnnotationValueKey, this has no locale predicate, so it selects every Value child
    /// of the annotation.
    /// </summary>
    public const string imageAnnotationValueKey = "Profile/Annotations/Annotation[@ID='{0}']/Value";

    /// <summary>
    /// Expands at compile time to an INSERT into ANNOTATION_DEFINITION with columns ANNOTATION_ID,
    /// TYPE, VALUE and LOCALE_ID. The four placeholders follow that column order, and each
    /// formatted value lands between single quotes.
    /// </summary>
    public const string annotationInsertQuery = "Insert into " + AnnotationDefinitionTableName + " (" + AnnotationId + ","
                                                                                                  + AnnotationType + ","
                                                                                                  + AnnotationValue + ","
                                                                                                  + AnnotationLocale
                                                                                                  + ") values ('{0}','{1}','{2}','{3}')";

    public const string userLocaleKey = "Profile/UserLocale";

    public const string globalDefaultLocaleKey = "Profile/GlobalDefaultLocale";

    public const string clientLocaleKey = "ClientLocale";

    public const string clientNameKey = "ClientName";

    public const string clientPublicKey = "ClientPublicKey";

    public const string ClientViewKey = "ClientView";

    /// <summary>
    /// Starts with a space because it is a sentence fragment: the device name is expected directly
    /// before it.
    /// </summary>
    public const string DeviceInsertedMsg = " device is detected. Do you want to connect using the device?";

    public const string NTServiceEventName = "NTServiceEvent";

    public const string DeviceChangeEventName = "DeviceChangeEventArg";

    public const string WatermarkImageName = "WaterMark.jpg";

    public const string RetrievingNetworksMsg = "Getting available networks";

    public const string NetworksAvailableMsg = "Networks Available";

    public const string NetworksNotAvailableMsg = "Networks are not available";

    public const string ClientAvailableMsg = "Client available";

    public const string ServiceNotRunningMsg = "iMobilityService is not running";
    #endregion

    #region Popup or Notification Related Message constants
    /// <summary>
    /// Popup flags as text, "1" and "0"; comparisons must be string comparisons, since an integer 1
    /// will not equal them.
    /// </summary>
    public const string DevicePopupOn = "1";
    public const string DevicePopupOff = "0";
    public const string CredentialsRequiredMessage = "Please re-enter the user credentials";
    public const string WifiPskRequiredMessage = "PSK key is required.Please enter";
    public const string AppAuthenticatingMessage = "Authentication is in progress";
    public const string AuthenticationSuccededMessage = "Authentication to the network succeeded";
    public const string AppDisconnectingMessage = "Disconnecting from the network";
    public const string DisconnectedMessage = "Disconnected from the network";
    public const string LinkFailureMessage = "Association to the network failed";
    public const string AmIOnFailureMessage = "Internet detection failed";
    public const string AuthenticationFailureMessage = "Authentication to the network failed";
    #endregion

    #region Application Constants

    public const string Yes = "Yes";
    public const string No = "No";

    #endregion

    #region Operating System Version Constants

    /// <summary>
    /// Major version numbers only; a check on the major number alone treats every release sharing
    /// that number the same way.
    /// </summary>
    public const int XPMajorVer = 5;
    public const int VistaMajorVer = 6;

    public const uint OID_802_11_NETWORK_TYPE_IN_USE = (uint)(0x0D010204);

    #endregion

    #region Win32 Constants

    /// <summary>
    /// Held as Int32 while native handles are pointer-sized. Comparing a returned IntPtr needs a
    /// conversion such as new IntPtr(INVALID_HANDLE_VALUE), which sign-extends to all bits set in a
    /// 64-bit process.
    /// </summary>
    public const Int32 INVALID_HANDLE_VALUE = -1;

    public const Int32 NULL = 0;

    // Win32 Error Codes
    // from winerror.h
    public const Int32 ERROR_SUCCESS = 0;

    // from CreateFile
    public const Int32 FILE_READ_DATA = 0x00000001;

    /// <summary>
    /// Same value as FILE_READ_DATA, but the two belong to different parameters of a file-open call
    /// and are not interchangeable.
    /// </summary>
    public const Int32 FILE_SHARE_READ = 0x00000001;

    /// <summary>
    /// A creation-disposition value, not a flag, so it is passed on its own rather than combined
    /// with the access bits.
    /// </summary>
    public const Int32 OPEN_EXISTING = 3;

    /// <summary>
    /// 0x80000000 exceeds Int32.MaxValue, so a checked cast would fail to compile. The unchecked
    /// cast keeps the bit pattern, which reads as -2147483648.
    /// </summary>
    public const Int32 GENERIC_READ = unchecked((Int32)0x80000000);

    /// <summary>
    /// Combined with GENERIC_READ by bitwise OR it gives 0xC0000000, which as an Int32 is
    /// -1073741824.
    /// </summary>
    public const Int32 GENERIC_WRITE = 0x40000000;

    /// <summary>
    /// Transfer-type values used as the low bits of a device I/O control code.
    /// </summary>
    public const Int32 METHOD_BUFFERED = 0;

    public const Int32 METHOD_OUT_DIRECT = 2;

    public const Int32 METHOD_NEITHER = 3;

    public const Int32 FILE_ANY_ACCESS = 0;

    /// <summary>
    /// Declared Int64, so arithmetic mixing it with the Int32 values here is done in long, and the
    /// result needs an explicit cast to fit an Int32 or uint parameter.
    /// </summary>
    public const Int64 FILE_DEVICE_PHYSICAL_NETCARD = 0x00000017;

    public const Int32 ERROR_BUFFER_OVERFLOW = 111;

    // Win32ErrorCode 234 (0xEA) - More data is available.
    public const Int32 ERROR_MORE_DATA = 234;

    // Win32ErrorCode 259 (0x103) - No more data is available
    public const Int32 ERROR_NO_MORE_ITEMS = 259;

    #endregion

    #region Profile Constants

    /// <summary>
    /// This signifies Network profiles created 
    /// locally on the device. (Provisioned profiles
    /// are created via the OSP server)
    /// </summary>
    public const string PROV_Unknown = "Unknown";

    /// <summary>
    /// Profile origin values, kept alongside PROV_Unknown.
    /// </summary>
    public const string PROV_Personal = "Personal";

    public const string PROV_Provisioned = "Provisioned";

    #endregion

    #region SolidillUIConstants

    /// <summary>
    /// The stored strings differ from the field names (Success holds "Activated"), so persisted or
    /// compared text must use the values.
    /// </summary>
    public static class ActivationStatus
    {
      public const string Success = "Activated";

      public const string Failed = "NotActivated";
    }

    #endregion

    #region LoginRequirementStatus

    public const string MASTER_ACCOUNT_NAME = "InternetAccount";

    public const string NONE_ACCOUNT_NAME = "NONE";

    /// <summary>
    /// Two-letter auth method codes. CAPTCHA_AUTH_METHOD_CODE ("GC") and
    /// CAPTCHAGIS_AUTH_METHOD_CODE ("CG") differ only in letter order, so each test must compare
    /// the whole code.
    /// </summary>
    public const string GIS_AUTH_METHOD_CODE = "GI";

    public const string CAPTCHA_AUTH_METHOD_CODE = "GC";

    public const string CAPTCHAGIS_AUTH_METHOD_CODE = "CG";

    public const string FH_AUTH_METHOD_CODE = "FH";

    /// <summary>
    /// PROFILE_STATUS is a key name, while the constants that follow are the status values stored
    /// under it.
    /// </summary>
    public const string PROFILE_STATUS = "ProfileStatus";

    public const string ProfileCorruptOrNotFound = "ProfileCorruptOrNotFound";

    public const string PROFILE_VALID = "ProfileValid";

    public const string WEB_WIZARD_REQUIRED = "WebWizardRequired";

    public const string ACA_DEACTIVATED = "AcaDeactivated";

    public const string USER_SUSPENDED_DEACTIVATED = "UserSuspendedDeactivated";

    public const string DEVICE_UNREGISTERED_DEACTIVATED = "DeviceUnregisteredDeactivated";

    public const string ACTIVATION_AWAITING_SW_UPDATE = "ActivationAwaitingSWUpdate";

    public const string NGC_FOLDER_NAME = "NGC";

    public const string CUSTOM_DIR_NAME = "Custom";

    /// <summary>
    /// A value name; MigrationFlagRegistryLocation holds the bitness-dependent key path built in
    /// the static constructor.
    /// </summary>
    public const string MigrationFlagRegistryKey = "MigrationRequired";

    public const string MigrationTool = "Migrator.exe";

    #endregion


    #region GIS

    public const string BrowserLoginDefaultPage = "http://www.mobility-vendor.example/";

    /// <summary>
    /// A relative path without a hive, and unlike the static constructor paths it never gains a
    /// Wow6432Node segment.
    /// </summary>
    public const string IEHomePageRegistryLocation = "Software\\Microsoft\\Internet Explorer\\Main";

    public const string IEHomePageRegistryName = "Start Page";

    /// <summary>
    /// A fixed browser address that opens an empty page.
    /// </summary>
    public const string AboutBlank = "about:blank";

    public const string IEBrowserExe = "iexplore.exe";
    #endregion

    /// <summary>
    /// The maxLength of a legal SSID value is 32
    /// </summary>
    public const int SSIDMaxLength = 32;

    /// <summary>
    /// dummy sharedKey between the WZC compound supplicant and the proxy supplicant
    /// </summary>
    public const string DummyNetworkKey = "!s^z#;J*)d#~`";

    /// <summary>
    /// Display text for a venue; NoVenueDetectedString below covers the case where no venue was
    /// found.
    /// </summary>
    public const string DefaultVenueDisplayString = "Office";

    //used when we could not find venues for the connected access point.
    public const string NoVenueDetectedString = "no venue detected";

    #region Engine

    //EAP method name

    public const string PEAP_MSCHAPv2 = "PEAP-MSCHAPV2";

    /// <summary>
    /// EAP method names. Compound names join the outer and inner method with a hyphen in upper
    /// case, so comparisons against these values have to match case and separator exactly.
    /// </summary>
    public const string LEAP = "LEAP";

    public const string TLS = "TLS";

    public const string PEAP_TLS = "PEAP-TLS";

    public const string PEAP_GTC = "PEAP-GTC";


    public const string FAST_MSCHAPV2 = "FAST-MSCHAPV2";

    public const string FAST_GTC = "FAST-GTC";

    public const string FAST_TLS = "FAST-TLS";

    public const string TTLS_PAP = "TTLS-PAP";

    public const string TTLS_MSCHAPV2 = "TTLS-MSCHAPV2";

    public const string TTLS_GTC = "TTLS-GTC";

    public const string PAP = "PAP";

    public const string MSCHAPV2 = "MSCHAPV2";

    public const string GTC = "GTC";

    public const string SmartCard = "SmartCard";

    /// <summary>
    /// 0x137 is 311 in decimal.
    /// </summary>
    public const int MICROSOFT_AUTHORITY_ID = 0x137;


    /// <summary>
    /// 0x9E6 is 2534 in decimal.
    /// </summary>
    public const int SYDETIX_AUTORITY_ID = 0x9E6;

    /// <summary>
    /// Each method has a 32-bit and a 64-bit DLL name. The same IntPtr.Size check that the static
    /// constructor uses tells which member of a pair matches the running process.
    /// </summary>
    public const string SYDETIX_PEAP_GTC_32DLL = "iPeap32.dll";

    public const string SYDETIX_PEAP_GTC_64DLL = "iPeap64.dll";

    public const string SYDETIX_FAST_32DLL = "iFast32.dll";

    public const string SYDETIX_FAST_64DLL = "iFast64.dll";

    public const string SYDETIX_TTLS_32DLL = "iTTLS32.dll";

    public const string SYDETIX_TTLS_64DLL = "iTTLS64.dll";

    public const string SYDETIX_TLS_32DLL = "iEapTLS32.dll";

    public const string SYDETIX_TLS_64DLL = "iEapTLS64.dll";


    //Authenticaion  & Encryption 

    public const string WPA = "WPA";

    /// <summary>
    /// Authentication and cipher names as plain strings; WPA2PSK_AES further down is a separate
    /// combined value, not built from these.
    /// </summary>
    public const string WPA2 = "WPA2";

    public const string _8021x = "8021x";

    public const string TKIP = "TKIP";

    public const string AES = "AES";

    public const string OPEN = "OPEN";


    public const string WEP = "WEP";

    //For signing profile.xml also the same string as used in w9x#.wlan.profile.xml 

    //This constants must match the schema.  Currently it's defined by config_v1.xsd WLanProfileType.
    //Do not change this constants otherwise it won't match.
    public const string wlan_User_AuthMode = "user";
    /// <summary>
    /// Schema values are lower-case or camel-case ("user"), while the engine values below are
    /// capitalised ("User"). An ordinal comparison treats them as different, so values must be
    /// mapped, not compared directly.
    /// </summary>
    public const string wlan_Machine_AuthMode = "machine";
    public const string wlan_MachineOrUser_AuthMode = "machineOrUser";
    public const string wlan_Guest_AuthMode = "guest";

    /// <summary>
    /// Engine-side spellings of the user and machine modes; there is no engine counterpart for
    /// machineOrUser or guest.
    /// </summary>
    public const string engine_User_AuthMode = "User";
    public const string engine_Machine_AuthMode = "Machine";

    //constants use when creating a wzc compound supplicant profile with PAC files (TLS PAC)

    public const string PACServerAuthenticate = "ServerAuthenticated";

    /// <summary>
    /// PAC settings used together with PACAutoMode and PACManualMode when a PAC-based profile is
    /// built.
    /// </summary>
    public const string PACServerUnauthenticate = "ServerUnauthenticated";

    public const string PACAutoMode = "Auto";

    public const string PACManualMode = "Manual";

    //Identity related constants that needs to be used in the profile and the UI
    //This constants must match the schema.  Currently it's defined by config_v1.xsd CredentialType.typeAttribute.
    //Do not change this constants otherwise it won't match.
    public const string IdentityTypeAccount = "Account";

    public const string IdentityTypeCertificate = "Certificate";

    public const string IdentityTypeWindowsLogon = "WindowsLogon";

    /// <summary>
    /// Unlike the other identity types, anonymous and empty are lower-case; matching must respect
    /// the exact case.
    /// </summary>
    public const string IdentityTypeAnonymous = "anonymous";

    public const string IdentityTypeUserSpecified = "UserSpecified";

    public const string IdentityTypeEmpty = "empty";

    public const string IdentityTypeMachineCred = "MachineCredential";

    public const string IdentityTypeDefinedCredSource = "DefinedCredentialSource";

    public const string IdentityTypePreDefined = "Predefined";

    /// <summary>
    /// Verbatim strings, so each backslash is kept as a single literal character; these are sample
    /// formats, not values to parse.
    /// </summary>
    public const string WinlogonCredDefaultFormat = @"domain\Username";

    public const string AccountCredDefaultFormat = @"Username";

    public const string MachineCredDefaultFormat = @"host/machinename";

    //Identity related constants that needs to be used in the profile, no UI is associated with these values
    public const string IdentityFormatSubAltName = "SubjectAlternativeName";

    public const string IdentityFormatIssuedTo = "IssuedTo";

    //used by wsdl Information utility
    public const string WindowsPrefix = "Windows: ";

    public const string DevicePrefix = "Device: ";

    public const string RandomPrefix = "Random: ";

    /// <summary>
    /// Lower-case text, while bool.ToString() yields "True" and "False", so an ordinal comparison
    /// against a formatted bool will not match.
    /// </summary>
    public const string True = "true";

    public const string False = "false";

    public const string CultureEnglishUS = "en-US";

    #endregion

    #region Dial

    /// <summary>
    /// HH is the 24-hour clock, and the year comes first, so values in this format sort as text in
    /// time order.
    /// </summary>
    public const string DialDateTimeFormat = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// A slash in a custom .NET format is the culture's date separator, so the output shows slashes
    /// only when the formatting culture uses them.
    /// </summary>
    public const string DateTimeFormat = "MM/dd/yyyy HH:mm:ss";

    /// <summary>
    /// The .NET universal sortable standard format; it appends Z but does not convert the time, so
    /// the caller must pass a UTC value.
    /// </summary>
    public const string TroubleshootDateTimeFormat = "u";

    #endregion

    #region Executables

    /// <summary>
    /// Executable name plus the command and option names passed to it; each option name must match
    /// what that executable parses.
    /// </summary>
    public const string elteRix = "elteRix.exe";

    public const string CommandSetUserProfile = "SetUserProfile";

    public const string OptionGuid = "Guid";

    public const string OptionProfileName = "ProfileName";

    public const string OptionFilePath = "FilePath";

    #endregion

    #region SQL Options

    /// <summary>
    /// Setting names for scan intervals; the units are decided where the values are read.
    /// </summary>
    public const string ConnectedScanInterval = "ConnectedScanInterval";

    public const string WiFiScanInterval = "WiFiScanInterval";

    #endregion

    #region Chars

    /// <summary>
    /// Characters for building or parsing quoted, comma-separated and parenthesised text.
    /// </summary>
    public const Char DoubleQuote = '\"';

    public const Char SingleQuote = '\'';

    public const Char Comma = ',';

    public const Char ClosingBrace = ')';

    #endregion

    #region property names
    /// <summary>
    /// Several values differ from their identifiers: LastProfileUpdate holds "LastUpdated" and
    /// DisconnectOnLogOffSetting holds "dolo". Stored data is keyed by these values.
    /// </summary>
    public const string LastSQMUpload = "LastSQMUpload";

    public const string LastProfileUpdate = "LastUpdated";

    public const string LastDirectoryUpdate = "LastDirectoryUpdate";

    public const string ISEELByPassSetting = "iseelBypass";

    public const string FHISTestMode = "fhis_testmode";

    public const string DisconnectOnLogOffSetting = "dolo";

    public const string CredentialsMigratedToACA = "CredentialsMigratedToACA";
    #endregion

    //SEC constants

    //NDIS flag to enable WPA2-PSK AES to mark a WEP key
    public const Int32 SEC_BIT_PSK_AES_11i = 0x00000200;

    /// <summary>
    /// A combined mode string spelled with a hyphen; it is not assembled from WPA2 and AES.
    /// </summary>
    public const string WPA2PSK_AES = "WPA2PSK-AES";

    #region Wi-Fi NB
    /// <summary>
    /// Parameter names for a network-profile request and the certificate store locations a profile
    /// may name.
    /// </summary>
    public const string ParamNtwkProfName = "Name";

    public const string ParamNtwkProfStore = "Store";

    public const string CertPhysicalLocationSmartCard = "SmartCard";

    public const string CertPhysicalLocationLocalMachine = "Local";
    #endregion

    #region CP

    /// <summary>
    /// File names for user-defined VPN connections and accounts. The names that follow identify VPN
    /// client types by their display text.
    /// </summary>
    public const string UserDefVPNConnConfigFileName = "VPNConnectionConfigEx.XML";

    public const string UserDefAccountsFileName = "AccountsEx.XML";

    public const string CheckPoint = "Check Point";

    public const string Juniper = "Juniper Networks";

    public const string CiscoAnyConnect = "Cisco AnyConnect";

    public const string CiscoIPSec = "Cisco IPsec";

    public const string Nortel = "Nortel";

    public const string NCP = "NCP";

    public const string JunosPulse = "Junos Pulse";

    //Obsolute, No need of description for VPN type
    //Connection name based on 'vpnType' key availability. Hence No need of 'Description' value 
    // from here onwards.
    public const string Description = "";

    public const string DisplayText = "VPN";

    /// <summary>
    /// Reserved account name, delimited by dollar signs.
    /// </summary>
    public const string UserDefVPNAccountName = "$sydeTixReservedVPNAccount$";

    /// <summary>
    /// XML file names used alongside the VPN configuration.
    /// </summary>
    public const string FHISDatabaseFileName = "FHISDatabase.XML";

    public const string CONN_CONFIG_FILENAME = "VPNConnectionConfig.xml";

    #endregion

    #region consumer plugin
    /// <summary>
    /// moved here from MobilityClientExternalPlugin.cs
    /// </summary>
    public const string UseStaticPasswordForGTCSetting = "UseStaticPasswordForGTC";

    /// <summary>
    /// Setting names under which the HTTP timeouts are stored; the values and their units are not
    /// fixed here.
    /// </summary>
    public const string AMION_HTTP_TIMEOUT = "AmIOnHttpTimeout";

    public const string AUTH_POST_CRED_HTTP_TIMEOUT = "AuthPostCredTimeout";

    public const string UserAgent = "sydeTixConnect";

    /// <summary>
    /// Server placeholders ending in a slash, so text appended after them starts a new path
    /// segment.
    /// </summary>
    public const string ParamActivationServer = "@ACTIVATION_SERVER/";

    public const string ParamProfileServer = "@PROFILE_SERVER/";

    public const string TARGET_CLASS = "OPEN_MOBILE";

    public const string Windows = "Windows";

    /// <summary>
    /// Short parameter names; code and token are lower-case and must be sent exactly so.
    /// </summary>
    public const string ActivationCode = "code";

    public const string Token = "token";

    public const string AutoAssigned = "AutoAssigned";

    public const string RefreshModeKey = "RefreshMode";

    /// <summary>
    /// A single-bit value, so it can be tested with a bitwise AND against a combined mode.
    /// </summary>
    public const int RefreshPollingMode = 0x1;

    

    #endregion

    #region communicationStackConstants

    /// <summary>
    /// Content-type strings that tell SQL text apart from a whole database payload.
    /// </summary>
    public const string CONTENT_TYPE_SQL_TEXT = "sql/text";

    public const string CONTENT_TYPE_SQL_DB = "sql/db";

    /// <summary>
    /// Built from the System root in the static constructor and never prefixed with Wow6432Node.
    /// </summary>
    public static readonly string LocalMachine_EapMethodsRegistryPath;

    /// <summary>
    /// Built from the bitness-dependent root and ends with a backslash for appending a subkey name.
    /// </summary>
    public static readonly string LocalMachine_RestoreWiFiProfilesRegistryPath;

    public static readonly string LocalMachine_IgnoreAmIOn;
    #endregion

    #region Solidill Error types

    /// <summary>
    /// Progress and error texts for a configuration update. backupReplaceFailed, reloadSucceededFor
    /// and reloadFailedDoRollBack each take one argument through string.Format; passing them
    /// unformatted shows a literal {0}.
    /// </summary>
    public static class ConfigUpdateMessage
    {
      public const string downLoading = "Downloading the configuration file from the server...";

      public const string downLoadFinished = "Download finished.";

      public const string errorDuringDownload = "There was an issue with the download. Please try again later.";

      public const string noInternet = "No Internet connection detected. Please make sure your wireless switch is on or your ethernet cable is plugged in.";

      public const string backupAndReplaceCurrentConfig = "Making a copy of the current configuration file...";

      public const string replaceNewCofig = "Replacing the current configuration file...";

      public const string reloadNewConfig = "Reloading the new configuration file...";

      public const string finishSuccess = "Configuration file was successfully updated.";

      public const string backupReplaceFailed = "Replacing {0} was not successful.";

      public const string reloadSucceededFor = "Reloading was succeeded for {0}";

      public const string reloadFailedDoRollBack = "Reloading failed for {0}; Your previous configuration will be restored.";
    }

    #endregion
                                                                                            
    #region ConnectionMgr Events

    /// <summary>
    /// Event names grouped by the component that raises them; subscribers match on the string
    /// value, so the values must stay unique wherever they share a channel.
    /// </summary>
    public static class EventNames
    {
      #region Events
      public const string Error = "Error";

      public const string Stop = "Stop";
      #endregion

      /// <summary>
      /// Values differ from identifiers: CharacterizationComplete holds
      /// "NetworkCharacterizationCompleted", CharacterizationCompleteCheckAutoconnect holds
      /// "CheckAutoConnect" and PerformCharacterization holds "Characterization".
      /// </summary>
      public static class Characterization 
      {
        public const string StartCharactarization = "StartCharactarization";
        public const string CharacterizationComplete = "NetworkCharacterizationCompleted";
        public const string CharacterizationCompleteNoNetworks = "CharacterizationCompleteNoNetworks";
        public const string CharacterizationCompleteCheckAutoconnect = "CheckAutoConnect";
        public const string PerformCharacterization = "Characterization";
      }

      #region Adapter Manager Events

      /// <summary>
      /// Link-state event names. The failure names end in "Failed" in their values although the
      /// identifiers end in "Fail".
      /// </summary>
      public static class AdapterManager
      {
        public const string NetworkDiscovered = "NetworkDiscovered";

        public const string NetworkDisappeared = "NetworkDisappeared";

        public const string ScanCompleted = "ScanCompleted";

        public const string NetworkDeviceArrived = "NetworkDeviceArrived";

        public const string NetworkDeviceRemoved = "NetworkDeviceRemoved";

        public const string LinkConnecting = "LinkConnecting";

        public const string LinkSensed = "LinkSensed";

        public const string AcquiringIP = "AcquiringIP";

        public const string LinkLocal = "LinkLocal";

        public const string LinkConnected = "LinkConnected";

        public const string LinkConnectionFail = "LinkConnectionFailed";

        public const string LinkDisconnecting = "LinkDisconnecting";

        public const string LinkDisconnected = "LinkDisconnected";

        public const string LinkDisconnectionFail = "LinkDisconnectionFailed";

        #region adhoc network addition
        public const string GTCChallengeRequest = "GTCChallengeRequest";

        public const string AdhocNetworkFormed = "AdhocNetworkFormed"; 
        #endregion
      }
      #endregion

      #region Available Networks Events

      /// <summary>
      /// ScanComplete here and AdapterManager.ScanCompleted differ by one letter and are distinct
      /// events.
      /// </summary>
      public static class AvailableNetworks
      {
        public const string StartScan = "StartScan";

        public const string ScanComplete = "ScanComplete"; 

      }
      #endregion

      #region Connection Manager Events

      /// <summary>
      /// AuthTimedOutEvent holds "AuthenticationTimedOut"; the Campus events come in Required and
      /// Provided pairs.
      /// </summary>
      public static class ConnectionManager
      {
        public const string CredentialsRequired = "CredentialsRequired";

        public const string WiFiKeyRequired = "WiFiKeyRequired";

        public const string AuthenticationSucceded = "AuthenticationSucceded";

        public const string VenueDiscovered = "VenueDiscovered";

        public const string AuthTimedOutEvent = "AuthenticationTimedOut";

        public const string ExternalAuthenticationConnected = "ExternalAuthenticationConnected";

        public const string ExternalAuthenticationRequired = "ExternalAuthenticationRequired";

        public const string ExternalAuthenticationClosed = "ExternalAuthenticationClosed";

        public const string NewAuthenticationMethodRequired = "NewAuthenticationMethodRequired";

        public const string DisconnectDueToEthernetEnforcement = "DisconnectDueToEthernetEnforcement";

        public const string StartAutoConnecting = "StartAutoConnecting"; 

        public const string CampusNetworkProfileRequired = "CampusNetworkProfileRequired";

        public const string CampusNetworkProfileProvided = "CampusNetworkProfileProvided";

        public const string CampusUserCredentialsRequired = "CampusUserCredentialsRequired";

        public const string CampusUserCredentialsProvided = "CampusUserCredentialsProvided"; 

      }
      #endregion

      #region Network Monitoring Events

      /// <summary>
      /// Single event name for statistics updates.
      /// </summary>
      public static class NetworkMonitoring
      {
        public const string StatisticsChanged = "StatisticsChanged";
      }
      #endregion
    }
  #endregion

  #region Location of reg keys
  /// <summary>
  /// The runtime runs this once, before the first read of any static readonly path. Assignment
  /// order matters only for LocalMachine_AccountOverrideRegistryPath, which reads
  /// LocalMachine_MobilityClientRegistryPath.
  /// </summary>
  static Consts()
  {
    // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so this reflects the process,
    // not the operating system; a 32-bit process on 64-bit Windows gets false.
    Boolean is64BitProcess = (IntPtr.Size == 8);

    // Hive-relative roots ending in a backslash, so each path below is the root text followed
    // directly by its key names.
    string lm_root = @"Software\";
    string regsystem_root = @"System\";

    // A 64-bit process gets Software\Wow6432Node\, so LocalMachine_MobilityClientRegistryPath
    // becomes Software\Wow6432Node\OM\MobilityClient instead of Software\OM\MobilityClient. A
    // 32-bit process is redirected by Windows to that same node when it opens the plain path, so
    // both bitnesses address one set of keys.
    if(is64BitProcess)
      lm_root += @"Wow6432Node\";

    LocalMachine_MobilityClientRegistryPath         = lm_root + @"OM\MobilityClient";
    LocalMachine_MobilityClientConfigRegistryPath   = lm_root + @"OM\MobilityClientConfig";
    LocalMachine_MigratorPluginPath                 = lm_root + @"OM\MigratorPlugin";
    LocalMachine_MigrationPath                      = lm_root + @"OM\MobilityClient\Migration";
    // The Windows Run and version keys also take the prefix, so a 64-bit process reads their
    // 32-bit view here.
    LocalMachine_WindowsRunRegistryPath             = lm_root + @"Microsoft\Windows\CurrentVersion\Run";
    LocalMachine_WindowsNTVersionRegistryPath       = lm_root + @"Microsoft\Windows NT\CurrentVersion";
    // The user hive is shared by both bitnesses, so this is not built from lm_root and never
    // gains the Wow6432Node segment.
    CurrentUser_MobilityPreferencesRegistryPath     = @"Software\OM\iMobility\Preferences";             
    MigrationFlagRegistryLocation                   = lm_root + @"OM\iMobility\Migration";                                
    // Built from the System root, which never gains the Wow6432Node segment, whatever the bitness.
    LocalMachine_EapMethodsRegistryPath             = regsystem_root + @"CurrentControlSet\services\EapHost\Methods";
    LocalMachine_RestoreWiFiProfilesRegistryPath    = lm_root + @"OM\RestoreWiFiProfiles\";
    // Not built from lm_root, so it carries no bitness prefix; its {0} must still be filled by the
    // caller.
    CurrentUser_WiFiNBProfilesRegistryPath          = @"{0}\Software\OM\iMobility\Preferences\WiFiNBProfiles\";
    RegistryDefaultBrowser                          = lm_root + @"Clients\StartMenuInternet";
    RegistryDefaultBrowserEXE                       =  lm_root + @"Clients\StartMenuInternet\{0}\shell\open\command";
    // Must follow the assignment of LocalMachine_MobilityClientRegistryPath. If it ran first, the
    // null field would concatenate as empty and the result would be just "\AccountOverrides\".
    LocalMachine_AccountOverrideRegistryPath        = LocalMachine_MobilityClientRegistryPath + @"\AccountOverrides\";
    }
  #endregion

    #region
    /// <summary>
    /// Holds the name of a second service, separate from ServiceName.
    /// </summary>
    public static class PlatformServiceConstants
    {
      public const string serviceName = "iPlatformService";
    }
    #endregion
  }
}
