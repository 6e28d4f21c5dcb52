using System;
using System.Runtime.InteropServices;

namespace sydeTix.ManagedTWWA
{
    /// <summary>
    /// Result of every TWWA call. The native numbering is not known here: members are numbered in
    /// order, with success first.
    /// </summary>
    public enum TwwaReasonCodeEnum
    {
        TWWA_SUCCESS,
        TWWAERR_FAIL,
        TWWAERR_BUFFER_WRONG_SIZE,
        TWWAERR_NOT_CONNECTED,
        TWWAERR_CONNECTED,
        TWWAERR_FAIL_TIMEOUT,
        TWWAERR_DEVICE_BUSY,
        TWWAERR_RETRY,
        TWWAERR_NOT_SUPPORTED,
        TWWA_WWANDEVICE_NOT_FOUND,
        TWWA_SMS_CAPACITY_FULL,
        TWWA_NOTIFY_RADIO_AF_BLOCKED,
        TWWA_ADAPTER_ERROR,
        TWWA_STACK_DESTROYED,
        ERROR_DEVICE_REMOVED,
        ERROR_NOT_INITIALIZED,
        ERROR_ALREADY_INITIALIZED,
        ERROR_PIN_REQUIRED,
        RC_ERROR_DEVICE_RADIO_OFF,
        NOTLOGGINGON,
        CANCELLED,
        BADCONNECTOID,
        UNKNOWN,
        PPP_TIMEOUT,
        NOTREGISTEREDTOPACKET,
        NOTAVAILABLE,
        COULDNOTCONFIGUREPORT,
        AUTHENTICATIONFAILURE
    }

    /// Progress messages of the connect callback (TWWA_ConnectCallback nMessage)
    public enum ConnectStatusEnum
    {
        TWWA_SVC_START,
        TWWA_SVC_CONNECTING,
        TWWA_SVC_AUTHENTICATING,
        TWWA_SVC_AUTHENTICATED,
        TWWA_SVC_AUTHENTICATION_FAILED,
        TWWA_SVC_CONNECTED,
        TWWA_SVC_COMPLETED,
        TWWA_SVC_FAILED
    }

    public enum TwwaConnectoidTypeEnum
    {
        TWWA_CONNECTOID_TYPE_INVALID,
        TWWA_CONNECTOID_TYPE_DIAL,
        SINGLE_NETWORK
    }

    /// PDP context type of an access connectoid
    public enum PDPTypeEnum
    {
        Ipv4Only,
        Ipv6Only,
        Ipv4Ipv6Both
    }

    /// Registration service type reported by the network statistics and TWWA_QueryServiceType
    public enum NWI_SERVICE_TYPE
    {
        NWI_SERVICE_CIRCUIT_SWITCH,
        NWI_SERVICE_PACKET_SWITCH,
        NWI_SERVICE_COMBINED
    }

    /// System power source reported by TWWA_GetSystemPower
    public enum PowerSourceStatusEnum
    {
        AC_POWER_SYSTEM_POWER_SOURCE_STATUS,
        BATTERY_SYSTEM_POWER_SOURCE_STATUS
    }

    /// <summary>
    /// Kinds of data the registered callback receives. Callers combine them with |, so they are bit
    /// flags.
    /// </summary>
    [Flags]
    public enum ENUM_CB_DATA_TYPE
    {
        CB_DATA_TYPE_MBSS_CAUSECODE = 1,
        CB_DATA_TYPE_DEVICE_STATUS_INFO = 2,
        CB_DATA_TYPE_CONN_BROADBAND = 4,
        CB_DATA_TYPE_CONN_ERRCODE = 8
    }

    /// Device states in TWWADEVICESTATEINFO.nDeviceState and the detected device flags
    public enum DEVICESTATEINFO
    {
        DEVICE_ARRIVED,
        DEVICE_REMOVED,
        DEVICE_READY,
        DEVICE_READY_LITE,
        DEVICE_READY_UMTSORCDMA
    }

    public enum ConnectionType
    {
        CT_MBSS
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ST_CALLBACK_DATA
    {
        public ENUM_CB_DATA_TYPE cb_data_type;
        public IntPtr cb_data;
    }

    /// <summary>
    /// Callback registered with TWWA_RegisterCallback (Cdecl like that export). The delegate must
    /// stay referenced while the library may call it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int MBSSNotificationDelegate(ref ST_CALLBACK_DATA stCallbackData);

    [StructLayout(LayoutKind.Sequential)]
    public struct TWWACAUSECODES
    {
        public uint nCauseCode;
        public uint nCauseType;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TWWACONNECTIONSTATE
    {
        public uint cbSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TWWACONNECTERROR
    {
        public uint cbSize;
        public ConnectionType connectionType;
        public uint ErrorCode;
        public TWWACAUSECODES causeCode;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TwwaDetectedDeviceStruct
    {
        public uint cbSize;
        public ushort nId;
        public uint nPortType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_PORTNAME)]
        public string szPort;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_DEVICENAME)]
        public string szManufacturer;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_DEVICENAME)]
        public string szModel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = TWWAInterop.TWWA_MAX_FLAGS)]
        public uint[] nFlags;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TWWADEVICESTATEINFO
    {
        public uint cbSize;
        public uint nDeviceState;
        public TwwaDetectedDeviceStruct deviceInfo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TwwaDeviceChangeStatusStruct
    {
        public uint cbSize;
        public IntPtr wParam;
        public IntPtr lParam;
        [MarshalAs(UnmanagedType.U1)]
        public bool bTWWADevice;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TwwaPortStruct
    {
        public uint cbSize;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TwwaNetStatsStruct
    {
        public uint cbSize;
        [MarshalAs(UnmanagedType.U1)]
        public bool bSignalPercent;
        public ushort nSignalPercent;
        [MarshalAs(UnmanagedType.U1)]
        public bool bBLER;
        public ushort nBLER;
        [MarshalAs(UnmanagedType.U1)]
        public bool bCellID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_INFOFIELD)]
        public string szCellID;
        [MarshalAs(UnmanagedType.U1)]
        public bool bNetworkID;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_INFOFIELD)]
        public string szNetworkID;
        [MarshalAs(UnmanagedType.U1)]
        public bool bRoaming;
        [MarshalAs(UnmanagedType.U1)]
        public bool bCurrentNetworkType;
        public byte nCurrentNetworkType;
        [MarshalAs(UnmanagedType.U1)]
        public bool bAvailableNetworks;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = TWWAInterop.TWWA_MAX_NETTYPES)]
        public byte[] nAvailableNetworks;
        [MarshalAs(UnmanagedType.U1)]
        public bool bServiceType;
        public NWI_SERVICE_TYPE nServiceType;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TwwaConnStatStruct
    {
        public uint cbSize;
        [MarshalAs(UnmanagedType.U1)]
        public bool bDataRate;
        public uint nDataRate;
        [MarshalAs(UnmanagedType.U1)]
        public bool bRxRate;
        public uint nRxRate;
        [MarshalAs(UnmanagedType.U1)]
        public bool bTxRate;
        public uint nTxRate;
        [MarshalAs(UnmanagedType.U1)]
        public bool bRxTotal;
        public uint nRxTotal;
        [MarshalAs(UnmanagedType.U1)]
        public bool bTxTotal;
        public uint nTxTotal;
        [MarshalAs(UnmanagedType.U1)]
        public bool bTimeConnected;
        public uint nTimeConnected;
        [MarshalAs(UnmanagedType.U1)]
        public bool bConnectionName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_CONNECTOIDNAME)]
        public string szConnectionName;
        [MarshalAs(UnmanagedType.U1)]
        public bool bConnectionNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_LOCALNUMBER)]
        public string szConnectionNumber;
    }

    /// An IPv4 address as the connectoid carries it
    [StructLayout(LayoutKind.Sequential)]
    public struct TwwaIPAddressStruct
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] byAddress;

        /// Takes the first four bytes of the address (IPv4); a shorter array leaves the rest 0.
        public void SetByteArray(byte[] address)
        {
            byAddress = new byte[4];
            if (address != null)
            {
                Array.Copy(address, byAddress, Math.Min(4, address.Length));
            }
        }
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TwwaAccessStruct
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_CONNECTOIDNAME)]
        public string szName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_APN)]
        public string szAccessPointName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_LOCALNUMBER)]
        public string szDialNumber;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_USERNAME)]
        public string szUserName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_PASSWORD)]
        public string szPassword;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_DOMAIN)]
        public string szDomain;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_LOCALNUMBER)]
        public string szFallback;
        public byte nQOSLevel;
        public TwwaIPAddressStruct ipAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public TwwaIPAddressStruct[] ipDNS;
        public byte nNetworkType;
        [MarshalAs(UnmanagedType.U1)]
        public bool bUserModifiable;
        public PDPTypeEnum PdPType;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TwwaAccessConnectoidStruct
    {
        public uint cbSize;
        public TwwaConnectoidTypeEnum type;
        public TwwaAccessStruct access;
    }

    /// A dial connectoid, read from the same buffer as the access connectoid when its type says so
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TwwaDialConnectoidStruct
    {
        public uint cbSize;
        public TwwaConnectoidTypeEnum type;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TwwaNetworkInfoStruct
    {
        public uint cbSize;
        [MarshalAs(UnmanagedType.U1)]
        public bool bCurrent;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_INFOFIELD)]
        public string szName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_INFOFIELD)]
        public string szAbbrevName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_INFOFIELD)]
        public string szNetworkNumber;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TwwaNetworkBandListStruct
    {
        public uint cbSize;
        public byte nCurrentBand;
        public ushort nCount;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = TWWAInterop.TWWA_MAX_NETWORKBANDS)]
        public byte[] aBand;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TwwaNetworkBearerListStruct
    {
        public uint cbSize;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TwwaDeviceCapabilityStruct
    {
        public uint cbSize;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = TWWAInterop.TWWA_MAX_NETTYPES)]
        public byte[] aNetworkTypes;
        [MarshalAs(UnmanagedType.U1)]
        public bool bSMS;
        [MarshalAs(UnmanagedType.U1)]
        public bool bQueryAvailableNetworks;
        [MarshalAs(UnmanagedType.U1)]
        public bool bBandSelect;
        [MarshalAs(UnmanagedType.U1)]
        public bool bRatMode;
        [MarshalAs(UnmanagedType.U1)]
        public bool bExRadioEnable;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TWWADRIVERINFO
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.MAX_PATH)]
        public string szDriverFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.BUFFER_32)]
        public string szVersion;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TWWADEVICEDRIVERS
    {
        public uint cbSize;
        /// The native entry count is not known here; one slot per device port type is assumed.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = TWWAInterop.TWWA_MAX_DEVICEPORTTYPES)]
        public TWWADRIVERINFO[] DriverInfo;
    }

    /// The address as text, one byte per character, zero padded
    [StructLayout(LayoutKind.Sequential)]
    public struct TWWAIPADDR
    {
        public uint cbSize;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = TWWAInterop.BUFFER_32)]
        public byte[] byIP;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TwwaSIMAuthenicationStruct
    {
        public uint cbSize;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TwwaSMSMsgStruct
    {
        public uint cbSize;
        public ushort nRefId;
        [MarshalAs(UnmanagedType.U1)]
        public bool bNewMessage;
        public byte nConcatenateNum;
        public byte nConcatenatePlace;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_SMSADDR)]
        public string szAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_SMSTIME)]
        public string szTimeStamp;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.TWWA_MAX_SMSMSG)]
        public string szSmsMessage;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct TWWAPREFPLMNLIST
    {
        public uint cbSize;
        [MarshalAs(UnmanagedType.U1)]
        public bool bPLMNAvailable;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = TWWAInterop.MAX_PATH)]
        public string szPrefPLMNList;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TwwaActivateDeviceStruct
    {
        public uint cbSize;
    }
}
