/*
 * P/Invoke declarations for the native Wi-Fi API in wlanapi.dll, with structs and enums that
 * mirror its native types. WlanOpenHandle yields a client handle, and every other call here takes
 * that handle until WlanCloseHandle releases it. WlanQueryInterface and WlanGetInterfaceCapability
 * return pointers to memory the API allocates, which is copied out with Marshal.PtrToStructure and
 * then released with WlanFreeMemory. WlanRegisterNotification takes a delegate that native code
 * calls with a WlanNotificationData, whose NotificationCode property turns the raw code into the
 * enum that matches its source.
 */
using System;
using System.Runtime.InteropServices;

namespace sydeTix.WiFi
{
    internal class NativeWiFiInterops
    {
        /// <summary>
        /// Client version values for dwClientVersion in WlanOpenHandle; the version the API agrees
        /// to comes back in pdwNegotiatedVersion.
        /// </summary>
        public const uint XP_SP2 = 0x00000001;
        public const uint VISTA = 0x00000002;
        /// <summary>
        /// Fixed length of the inline PHY arrays in WLAN_INTERFACE_CAPABILITY and WLAN_RADIO_STATE;
        /// only the first dwNumberOf... entries hold data.
        /// </summary>
        public const int WLAN_MAX_PHY_INDEX = 64;

        // Wlan Api prototypes
        [DllImport("wlanapi.dll", SetLastError = false)]
        public static extern uint WlanOpenHandle(
            [In] UInt32 dwClientVersion
            , IntPtr pReserved
            , out UInt32 pdwNegotiatedVersion
            , ref IntPtr phClientHandle
            );

        /// <summary>
        /// Every handle from WlanOpenHandle must be released here; a return of 0 means success, as
        /// for the other calls that return UInt32.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern UInt32 WlanCloseHandle(
            [In] IntPtr hClientHandle
            , IntPtr pReserved
            );

        /// <summary>
        /// On success ppData points to pdwDataSize bytes that the API allocated and the caller must
        /// free with WlanFreeMemory; the layout depends on OpCode, for example a WLAN_RADIO_STATE
        /// for wlan_intf_opcode_radio_state. Passing IntPtr.Zero for pWlanOpcodeValueType skips
        /// that output.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern UInt32 WlanQueryInterface(
            [In] IntPtr hClientHandle
            , [MarshalAs(UnmanagedType.LPStruct), In] Guid pInterfaceGuid
            , WLAN_INTF_OPCODE OpCode
            , IntPtr pReserved
            , out UInt32 pdwDataSize
            , ref IntPtr ppData
            , IntPtr pWlanOpcodeValueType
            );

        /// <summary>
        /// pData must point to unmanaged memory of dwDataSize bytes, laid out as the type the
        /// opcode expects.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern UInt32 WlanSetInterface(
            [In] IntPtr hClientHandle
            , [MarshalAs(UnmanagedType.LPStruct), In] Guid pInterfaceGuid
            , WLAN_INTF_OPCODE OpCode
            , UInt32 dwDataSize
            , [In] IntPtr pData
            , IntPtr pReserved
            );

        /// <summary>
        /// ppCapability receives API-owned memory laid out as WLAN_INTERFACE_CAPABILITY; copy it
        /// out, then free it with WlanFreeMemory.
        /// </summary>
        [DllImport("wlanapi.dll")]
        public static extern UInt32 WlanGetInterfaceCapability(
            [In] IntPtr hClientHandle
            , [MarshalAs(UnmanagedType.LPStruct), In] Guid pInterfaceGuid
            , IntPtr pReserved
            , out IntPtr ppCapability
            );

        [DllImport("wlanapi.dll")]
        public static extern void WlanFreeMemory([In] IntPtr pMemory);

        /// <summary>
        /// The delegate is marshalled to a native function pointer that the API keeps, so the
        /// caller must hold a managed reference to it for as long as it stays registered.
        /// </summary>
        [DllImport(@"wlanapi.dll", SetLastError = false)]
        public static extern int WlanRegisterNotification(
            [In] IntPtr clientHandle
            , [In] WlanNotificationSource notifSource
            , [In] bool ignoreDuplicate
            , [In] WlanNotificationCallbackDelegate funcCallback
            , [In] IntPtr callbackContext
            , [In] IntPtr reserved
            , out WlanNotificationSource prevNotifSource
            );

        /// <summary>
        /// Managed form of the native notification record; dataPtr points to dataSize bytes whose
        /// meaning depends on the source and code.
        /// </summary>
        public struct WlanNotificationData {
            public WlanNotificationSource notificationSource;
            public int notificationCode;
            public Guid interfaceGuid;
            public int dataSize;
            public IntPtr dataPtr;

            public object NotificationCode
            {
                get
                {
                    // Compared with ==, so only a value that is exactly MSM or ACM gets decoded.
                    // For example, source MSM with code 7 gives
                    // WlanNotificationCodeMsm.RadioStateChange.
                    if (notificationSource == NativeWiFiInterops.WlanNotificationSource.MSM)
                        return (WlanNotificationCodeMsm)notificationCode;
                    else if (notificationSource == WlanNotificationSource.ACM)
                        return (WlanNotificationCodeAcm)notificationCode;
                    // Any other source returns the raw int, boxed.
                    return notificationCode;
                }
            }
        }

        /// <summary>
        /// Unknown and any share the value 0. The vendor range is written as negative numbers
        /// because the enum is an int, so 0x80000000 becomes -2147483648.
        /// </summary>
        public enum DOT11_PHY_TYPE
        {
            dot11_phy_type_unknown = 0,
            dot11_phy_type_any = 0,
            dot11_phy_type_fhss = 1,
            dot11_phy_type_dsss = 2,
            dot11_phy_type_irbaseband = 3,
            dot11_phy_type_ofdm = 4,
            dot11_phy_type_hrdsss = 5,
            dot11_phy_type_erp = 6,
            dot11_phy_type_IHV_start = -2147483648, /* 0x80000000 */
            dot11_phy_type_IHV_end = -1, /* 0xffffffff */
        }

        public enum DOT11_RADIO_STATE
        {
            dot11_radio_state_unknown = 0,
            dot11_radio_state_on = 1,
            dot11_radio_state_off = 2,
        }

        public struct GUID
        {
            public uint Data1;
            public ushort Data2;
            public ushort Data3;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string Data4;
        }

        /// <summary>
        /// The bool is marshalled as a 4-byte Win32 BOOL, and dot11PhyTypes always spans 64 slots,
        /// of which only dwNumberOfSupportedPhys are valid.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct WLAN_INTERFACE_CAPABILITY
        {
            public WLAN_INTERFACE_TYPE interfaceType;

            [MarshalAs(UnmanagedType.Bool)]
            public bool bDot11DSupported;

            public uint dwMaxDesiredSsidListSize;

            public uint dwMaxDesiredBssidListSize;

            public uint dwNumberOfSupportedPhys;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = WLAN_MAX_PHY_INDEX, ArraySubType = UnmanagedType.Struct)]
            public DOT11_PHY_TYPE[] dot11PhyTypes;
        }

        public enum WLAN_INTERFACE_TYPE
        {
            wlan_interface_type_emulated_802_11 = 0,
            wlan_interface_type_native_802_11 = 1,
            wlan_interface_type_invalid = 2,
        }

        /// <summary>
        /// Each *_start and *_end value marks a range boundary and is not a queryable setting; the
        /// high bits of a value put it in the autoconf, msm, security or ihv range.
        /// </summary>
        public enum WLAN_INTF_OPCODE
        {
            // read only opcodes
            wlan_intf_opcode_autoconf_start = 0,
            wlan_intf_opcode_autoconf_enabled = 1,
            wlan_intf_opcode_background_scan_enabled = 2,
            wlan_intf_opcode_media_streaming_mode = 3,
            wlan_intf_opcode_radio_state = 4,
            wlan_intf_opcode_bss_type = 5,
            wlan_intf_opcode_interface_state = 6,
            wlan_intf_opcode_current_connection = 7,
            wlan_intf_opcode_channel_number = 8,
            wlan_intf_opcode_supported_infrastructure_auth_cipher_pairs = 9,
            wlan_intf_opcode_supported_adhoc_auth_cipher_pairs = 10, // Windows XP SP3
            wlan_intf_opcode_supported_country_or_region_string_list = 11,
            wlan_intf_opcode_current_operation_mode = 12,
            wlan_intf_opcode_autoconf_end = 0x0fffffff,
            wlan_intf_opcode_msm_start = 0x10000100, // latency-critical information, e.g. signal quality, only Windows Vista and above
            wlan_intf_opcode_statistics = 0x10000101,
            wlan_intf_opcode_rssi = 0x10000102,
            wlan_intf_opcode_msm_end = 0x1fffffff,

            // read write opcodes
            wlan_intf_opcode_security_start = 0x20010000,
            wlan_intf_opcode_security_end = 0x2fffffff,
            wlan_intf_opcode_ihv_start = 0x30000000,
            wlan_intf_opcode_ihv_end = 0x3fffffff
        }

        public enum WLAN_OPCODE_VALUE_TYPE
        {
            wlan_opcode_value_type_query_only = 0,
            wlan_opcode_value_type_set_by_group_policy = 1,
            wlan_opcode_value_type_set_by_user = 2,
            wlan_opcode_value_type_invalid = 3,
        }

        /// <summary>
        /// Holds the state of one PHY: the software switch and the hardware switch are reported
        /// separately.
        /// </summary>
        public struct WLAN_PHY_RADIO_STATE
        {
            public uint dwPhyIndex;
            public DOT11_RADIO_STATE dot11SoftwareRadioState;
            public DOT11_RADIO_STATE dot11HardwareRadioState;
        }

        /// <summary>
        /// Only the first dwNumberOfPhys entries of PhyRadioState are filled in.
        /// </summary>
        public struct WLAN_RADIO_STATE
        {
            public uint dwNumberOfPhys;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = WLAN_MAX_PHY_INDEX, ArraySubType = UnmanagedType.Struct)]
            public WLAN_PHY_RADIO_STATE[] PhyRadioState;
        }

        /// <summary>
        /// Called on a thread the API owns, with the notification passed by reference.
        /// </summary>
        public delegate void WlanNotificationCallbackDelegate(ref WlanNotificationData notificationData, IntPtr context);

        /// <summary>
        /// Values count up from 1 in order, so ScanComplete is 7, InterfaceArrival is 13 and
        /// AdhocNetworkStateChange is 22.
        /// </summary>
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

        /// <summary>
        /// Values count up from 1, so Connected is 4 and SignalQualityChange is 8.
        /// </summary>
        public enum WlanNotificationCodeMsm
        {
            Associating = 1,
            Associated,
            Authenticating,
            Connected,
            RoamingStart,
            RoamingEnd,
            RadioStateChange,
            SignalQualityChange,
            Disassociating,
            Disconnected,
            PeerJoin,
            PeerLeave,
            AdapterRemoval,
            AdapterOperationModeChange
        }

        /// <summary>
        /// Sources combine with | when registering; All (0xFFFF) covers ACM, MSM, Security and IHV
        /// together.
        /// </summary>
        [Flags]
        public enum WlanNotificationSource
        {
            None = 0,
            All = 0X0000FFFF,
            ACM = 0X00000008,
            MSM = 0X00000010,
            Security = 0X00000020,
            IHV =  0X00000040
        }
    }
}
