using Microsoft.Win32;
using System;

namespace sydeTix.Migrator
{
    /// <summary>
    /// Constant Classs
    /// </summary>
    class Constants
    {
        /// <summary>
        /// Migration Prompt
        /// </summary>
        public const string MigrationPrompt = "MigrationPrompt";

        /// <summary>
        /// RemoveiPC
        /// </summary>
        public const string RemoveiPC = "RemoveiPC";

        /// <summary>
        /// IPCInstall Key from Registry
        /// </summary>
        public const string IPCInstallKey = "InstallPath";

        /// <summary>
        /// Migration Crypto Dll
        /// </summary>
        public const string MigrationCryptoDLL = "MigrationCrypto.dll";

        /// <summary>
        /// Kernel32Dll
        /// </summary>
        public const string Kernel32Dll = "kernel32";

        /// <summary>
        /// Persionalwifi file from iPC
        /// </summary>
        public const string PersonalWifiFileFromiPC = "PersonalWifi.ini";

        /// <summary>
        /// Messagebox text Id
        /// </summary>
        public const string MessageBoxTextId = "MessageBoxText";

        /// <summary>
        /// Messagebox caption id
        /// </summary>
        public const string MessageBoxCaptionId = "MessageBoxCaption";

        /// <summary>
        /// Default Migration Prompt message box displayed to user
        /// </summary>
        public const string MigrationMessageBoxText = "Do you want to migrate the user settings from sydeTixConnect?";

        /// <summary>
        /// Default Migration Prompt message box Caption
        /// </summary>
        public const string MigrationMessageBoxCaption = "Migration Tool";
        /// <summary>
        /// IntPtr.Size is 8 only in a 64-bit process, and only then is the Wow6432Node branch
        /// prepended, so a 64-bit build reads the 32-bit registry view the older client wrote to. A
        /// 32-bit process on 64-bit Windows is already redirected by the registry, so the plain
        /// Software path is enough there.
        /// </summary>
        public readonly static string LocalMachine_sydeTixConnectEngine = (IntPtr.Size == 8 ? @"Software\Wow6432Node\" : @"Software\") + "sydeTix\\sydeTixConnectEngine";
        /// <summary>
        /// Format string: {0} must be filled with a subkey name before use. No Wow6432Node prefix
        /// is added here, which fits a path opened under HKEY_CURRENT_USER.
        /// </summary>
        public readonly static string CurrentUser_sydeTixConnectPassword = @"Software\sydeTix\{0}\USID_ESP";
        /// <summary>
        /// Built once at type load from the current process bitness, like the engine path above, so
        /// it never changes while the tool runs.
        /// </summary>
        public readonly static string LocalMachine_OM = (IntPtr.Size == 8 ? @"Software\Wow6432Node\" : @"Software\") + @"OM\MobilityClient\Migration";
        /// <summary>
        /// Despite the CurrentUser prefix this path gets the same bitness-dependent Wow6432Node
        /// prefix as the LocalMachine paths, so under 64-bit it differs from the TempStore path
        /// below.
        /// </summary>
        public readonly static string CurrentUser_iMobilityMigration = (IntPtr.Size == 8 ? @"Software\Wow6432Node\" : @"Software\") + @"OM\iMobility\Migration";
        /// <summary>
        /// Always the plain Software path whatever the bitness; it is not a child of the 64-bit
        /// form of the migration path above.
        /// </summary>
        public readonly static string CurrentUser_iMobilityTempStore = @"Software\OM\iMobility\Migration\TempStore";

        /// <summary>
        /// 0
        /// </summary>
        public const string Zero = "0";

        /// <summary>
        /// 1
        /// </summary>
        public const string One = "1";

        /// <summary>
        /// 2
        /// </summary>
        public const string Two = "2";

        /// <summary>
        /// 16
        /// </summary>
        public const string Sixteen = "16";

        /// <summary>
        /// 32
        /// </summary>
        public const string ThirtyTwo = "32";

        /// <summary>
        /// 256
        /// </summary>
        public const string TwoFiveSix = "256";

        /// <summary>
        /// 512
        /// </summary>
        public const string FiveOneTwo = "512";

        /// <summary>
        /// "open"
        /// </summary>
        public const string Open = "open";

        /// <summary>
        /// "WPAPSK"
        /// </summary>
        public const string WPAPSK = "WPAPSK";

        /// <summary>
        /// "WPA2PSK"
        /// </summary>
        public const string WPA2PSK = "WPA2PSK";

        /// <summary>
        /// "SEC_NONE"
        /// </summary>
        public const string SEC_NONE = "SEC_NONE";

        /// <summary>
        /// "WEP"
        /// </summary>
        public const string WEP = "WEP";

        /// <summary>
        /// "TKIP";
        /// </summary>
        public const string TKIP = "TKIP";

        /// <summary>
        /// "AES";
        /// </summary>
        public const string AES = "AES";

        /// <summary>
        /// iPCApplicationName
        /// </summary>
        public const string iPCApplicationName = "sydeTixAppName";

        /// <summary>
        /// InstallPath
        /// </summary>
        public const string InstallPath = "InstallPath";

        /// <summary>
        /// pHash
        /// </summary>
        public const string pHash = "pHASH";

        /// <summary>
        /// StartupApplicationsRegistryKey
        /// </summary>
        public const string StartupApplicationsRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// String Secret
        /// </summary>
        public const string StrSecret = "<STR_SECRET>";

        /// <summary>
        /// SSIDRegexFromiPC
        /// </summary>
        public const string SSIDRegexFromiPC = "ssid[0-9]+"; //regex for persionalwifi.ini SSID0 ,SSID1

        /// <summary>
        /// SSID
        /// </summary>
        public const string SSID = "ssid";

        /// <summary>
        /// Key names such as this are lowercase; the kernel32 profile calls compare section and key
        /// names without regard to case, so ini files written as SecurityMode still match.
        /// </summary>
        public const string SecurityMode = "securitymode";

        /// <summary>
        /// SecurityKey
        /// </summary>
        public const string SecurityKey = "securitykey";

        /// <summary>
        /// KeyIndex
        /// </summary>
        public const string KeyIndex = "keyindex";

        /// <summary>
        /// AutoConnect
        /// </summary>
        public const string AutoConnect = "autoconnect";

        /// <summary>
        /// Broadcast
        /// </summary>
        public const string Broadcast = "broadcast";

        /// <summary>
        /// username
        /// </summary>
        public const string username = "username";

        /// <summary>
        /// domain
        /// </summary>
        public const string domain = "domain";

        /// <summary>
        /// savepassword
        /// </summary>
        public const string savepassword = "savepassword";

        /// <summary>
        /// xpath MigrationSoftware
        /// </summary>
        public const string xPathMigrationSoftware = @"MigrationSettings/Software";

        /// <summary>
        /// xPathRegistryLocation
        /// </summary>
        public const string xPathRegistryLocation = "RegistryLocation";

        /// <summary>
        /// xPathName
        /// </summary>
        public const string xPathName = "Name";

        /// <summary>
        /// xPathLocation
        /// </summary>
        public const string xPathLocation = "location";

        /// <summary>
        /// xPathFile
        /// </summary>
        public const string xPathFile = "file";

        /// <summary>
        /// xPathKey
        /// </summary>
        public const string xPathKey = "key";

        /// <summary>
        /// xPathSection
        /// </summary>
        public const string xPathSection = "section";

        /// <summary>
        /// xPathPath
        /// </summary>
        public const string xPathPath = "path";

        /// <summary>
        /// xPath to PersonalWifi Setting
        /// </summary>
        public const string xPathPersonalWifi = @"MigrationSettings/Software/PersonalWifiSetting";

        /// <summary>
        /// slash
        /// </summary>
        public const string Backslash = @"\";

        /// <summary>
        /// UserName variable
        /// </summary>
        public const string UsernameStr = "username";

        /// <summary>
        /// Domain variable
        /// </summary>
        public const string DomainStr = "domain";

        /// <summary>
        /// SavePassword variable
        /// </summary>
        public const string SavePasswordStr = "savepassword";

        /// <summary>
        /// MigrationSettingsXml
        /// </summary>
        public const string MigrationSettingsXml = "MigrateFromiPC.xml";
    }
}
