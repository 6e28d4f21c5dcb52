// Stand-in for the NativeWifi managed wrapper (ManagedWifi, NativeWifi.dll) over the Windows
// Native Wi-Fi API (wlanapi.dll), which no package registry serves: the enums and structures of
// wlanapi.h that the code reads, with the native values and layouts, so that notification data
// can be marshalled from the pointers wlanapi.dll hands over.
using System;
using System.Runtime.InteropServices;

namespace NativeWifi
{
    public static class Wlan
    {
        [Flags]
        public enum WlanNotificationSource
        {
            None = 0,
            OneX = 0x00000004,
            ACM = 0x00000008,
            MSM = 0x00000010,
            Security = 0x00000020,
            IHV = 0x00000040,
            All = 0x0000FFFF
        }

        public enum WlanNotificationCodeAcm
        {
            AutoconfEnabled = 1,
            AutoconfDisabled,
            BackgroundScanEnabled,
            BackgroundScanDisabled,
            BssTypeChange,
            PowerSettingChange,
            ScanComplete,
            ScanFail,
            ConnectionStart,
            ConnectionComplete,
            ConnectionAttemptFail,
            FilterListChange,
            InterfaceArrival,
            InterfaceRemoval,
            ProfileChange,
            ProfileNameChange,
            ProfilesExhausted,
            NetworkNotAvailable,
            NetworkAvailable,
            Disconnecting,
            Disconnected,
            AdhocNetworkStateChange
        }

        public enum WlanNotificationCodeMsm
        {
            Associating = 1,
            Associated,
            Authenticating,
            Connected,
            RoamingStart,
            RoamingEnd,
            Radio_State_Change,
            Signal_Quality_Change,
            Disassociating,
            Disconnected,
            PeerJoin,
            PeerLeave,
            AdapterRemoval,
            AdapterOperationModeChange
        }

        /// WLAN_NOTIFICATION_DATA
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanNotificationData
        {
            public WlanNotificationSource notificationSource;
            public int notificationCode;
            public Guid interfaceGuid;
            public int dataSize;
            public IntPtr dataPtr;
        }

        public enum WlanConnectionMode
        {
            Profile = 0,
            TemporaryProfile,
            DiscoverySecure,
            DiscoveryUnsecure,
            Auto,
            Invalid
        }

        public enum Dot11BssType
        {
            Infrastructure = 1,
            Independent = 2,
            Any = 3
        }

        [Flags]
        public enum WlanConnectionFlags
        {
            None = 0,
            HiddenNetwork = 0x00000001,
            AdhocJoinOnly = 0x00000002,
            IgnorePrivacyBit = 0x00000004,
            EapolPassthrough = 0x00000008
        }

        [Flags]
        public enum WlanProfileFlags
        {
            AllUser = 0,
            GroupPolicy = 1,
            User = 2
        }

        [Flags]
        public enum WlanGetAvailableNetworkFlags
        {
            IncludeAllAdhocProfiles = 0x00000001,
            IncludeAllManualHiddenProfiles = 0x00000002
        }

        public enum WlanReasonCode
        {
            Success = 0
        }

        public enum WlanInterfaceState
        {
            NotReady = 0,
            Connected = 1,
            AdHocNetworkFormed = 2,
            Disconnecting = 3,
            Disconnected = 4,
            Associating = 5,
            Discovering = 6,
            Authenticating = 7
        }

        public enum Dot11AuthAlgorithm : uint
        {
            Open = 1,
            Shared = 2,
            /// 802.1X with WPA (DOT11_AUTH_ALGO_WPA)
            IEEE8021X = 3,
            WPAPSK = 4,
            WPA_None = 5,
            RSNA = 6,
            RSNAPSK = 7
        }

        public enum Dot11CipherAlgorithm : uint
        {
            None = 0x00,
            WEP40 = 0x01,
            TKIP = 0x02,
            CCMP = 0x04,
            WEP104 = 0x05,
            RSN_USE_GROUP = 0x100,
            WEP = 0x101
        }

        public enum Dot11RadioState : uint
        {
            Unknown = 0,
            On = 1,
            Off = 2
        }

        public enum WlanIntfOpcode
        {
            RadioState = 4,
            InterfaceState = 6,
            CurrentConnection = 7
        }

        /// DOT11_SSID
        [StructLayout(LayoutKind.Sequential)]
        public struct Dot11Ssid
        {
            public uint SSIDLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] SSID;
        }

        /// WLAN_CONNECTION_NOTIFICATION_DATA
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanConnectionNotificationData
        {
            public WlanConnectionMode wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public Dot11BssType dot11BssType;
            [MarshalAs(UnmanagedType.Bool)]
            public bool securityEnabled;
            public WlanReasonCode wlanReasonCode;
            public uint Flags;
        }

        /// WLAN_MSM_NOTIFICATION_DATA
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanMsmNotificationData
        {
            public WlanConnectionMode wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public Dot11BssType dot11BssType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dot11MacAddr;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bSecurityEnabled;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bFirstPeer;
            [MarshalAs(UnmanagedType.Bool)]
            public bool bLastPeer;
            public WlanReasonCode wlanReasonCode;
        }

        /// WLAN_PHY_RADIO_STATE
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanPhyRadioState
        {
            public int dwPhyIndex;
            public Dot11RadioState softwareRadioState;
            public Dot11RadioState hardwareRadioState;
        }

        /// WLAN_PROFILE_INFO
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanProfileInfo
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
            public WlanProfileFlags profileFlags;
        }

        /// WLAN_AVAILABLE_NETWORK
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanAvailableNetwork
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public Dot11BssType dot11BssType;
            public uint numberOfBssids;
            [MarshalAs(UnmanagedType.Bool)]
            public bool networkConnectable;
            public uint wlanNotConnectableReason;
            public uint numberOfPhyTypes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public int[] dot11PhyTypes;
            [MarshalAs(UnmanagedType.Bool)]
            public bool morePhyTypes;
            public uint wlanSignalQuality;
            [MarshalAs(UnmanagedType.Bool)]
            public bool securityEnabled;
            public Dot11AuthAlgorithm dot11DefaultAuthAlgorithm;
            public Dot11CipherAlgorithm dot11DefaultCipherAlgorithm;
            public uint flags;
            public uint reserved;
        }

        /// WLAN_ASSOCIATION_ATTRIBUTES
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanAssociationAttributes
        {
            public Dot11Ssid dot11Ssid;
            public Dot11BssType dot11BssType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dot11Bssid;
            public int dot11PhyType;
            public uint dot11PhyIndex;
            public uint wlanSignalQuality;
            public uint rxRate;
            public uint txRate;
        }

        /// WLAN_SECURITY_ATTRIBUTES
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanSecurityAttributes
        {
            [MarshalAs(UnmanagedType.Bool)]
            public bool securityEnabled;
            [MarshalAs(UnmanagedType.Bool)]
            public bool oneXEnabled;
            public Dot11AuthAlgorithm dot11AuthAlgorithm;
            public Dot11CipherAlgorithm dot11CipherAlgorithm;
        }

        /// WLAN_CONNECTION_ATTRIBUTES
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanConnectionAttributes
        {
            public WlanInterfaceState isState;
            public WlanConnectionMode wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
            public WlanAssociationAttributes wlanAssociationAttributes;
            public WlanSecurityAttributes wlanSecurityAttributes;
        }
    }

    /// The 802.1X (OneX) notification codes of the ONEX_NOTIFICATION_TYPE enumeration
    public enum OnexNotificationType
    {
        PublicNotificationBase = 0,
        ResultUpdate = 1,
        AuthRestarted = 2,
        EventInvalid = 3
    }

    /// ONEX_STATUS
    [StructLayout(LayoutKind.Sequential)]
    public struct OnexStatus
    {
        public uint authStatus;
        public uint dwReason;
        public uint dwError;
    }

    /// ONEX_VARIABLE_BLOB: where a variable part sits, from the start of the notification data
    [StructLayout(LayoutKind.Sequential)]
    public struct OnexVariableBlob
    {
        public uint dwSize;
        public uint dwOffset;
    }

    /// ONEX_RESULT_UPDATE_DATA
    [StructLayout(LayoutKind.Sequential)]
    public struct OnexResultUpdateData
    {
        public OnexStatus oneXStatus;
        public uint BackendSupport;
        [MarshalAs(UnmanagedType.Bool)]
        public bool fBackendEngaged;
        /// The fOneXAuthParams (bit 0) and fEapError (bit 1) bit fields
        private uint bitFields;
        public OnexVariableBlob authParams;
        public OnexVariableBlob eapError;

        public uint fEapError
        {
            get { return (bitFields >> 1) & 1; }
        }
    }

    /// The leading fields of ONEX_EAP_ERROR
    [StructLayout(LayoutKind.Sequential)]
    public struct OneXEapError
    {
        public uint dwWinError;
        public byte eapType;
        public uint dwVendorId;
        public uint dwVendorType;
        public uint dwAuthorId;
        public uint dwReasonCode;
    }

    /// The EAPHost error codes (eaptypes.h) that a failed 802.1X authentication reports
    public enum EapErrorCode : uint
    {
        EAP_E_AUTHENTICATION_FAILED = 0x80420015,
        EAP_E_USER_NAME_PASSWORD_NO_DOMAIN = 0x80420111,
        EAP_E_USER_NAME_PASSWORD = 0x80420112,
        EAP_E_SERVER_CERT_INVALID = 0x80420201,
        EAP_E_SERVER_CERT_EXPIRED = 0x80420202,
        EAP_E_SERVER_CERT_OTHER_ERROR = 0x80420204,
        EAP_E_SERVER_ROOT_CERT_NOT_FOUND = 0x80420400
    }
}
