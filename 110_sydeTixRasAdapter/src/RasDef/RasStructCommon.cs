using System;
using System.Runtime.InteropServices;
using sydeTix.RasAdapter.Interop;

namespace sydeTix.RasAdapter.RasDef
{
    /// <summary>
    /// The sizes, flags and structures of rasapi32 (ras.h) that the classic and Windows 7 layouts
    /// share, and the dial callback.
    /// </summary>
    internal static class RasStructCommon
    {
        public const int RAS_MaxEntryName = 256;
        public const int RAS_MaxDeviceType = 16;
        public const int RAS_MaxDeviceName = 128;
        public const int RAS_MaxPhoneNumber = 128;
        public const int RAS_MaxCallbackNumber = RAS_MaxPhoneNumber;
        public const int RAS_MaxX25Address = 200;
        public const int RAS_MaxIpAddress = 15;
        public const int MAX_PATH = 260;
        public const int UNLEN = 256;
        public const int PWLEN = 256;
        public const int DNLEN = 15;
        public const int IPV6_ADDRESS_LENGTH = 16;

        /// <summary>
        /// The handle of no connection: RasConnectionNotification takes it for "any connection".
        /// </summary>
        public static readonly RasHandle INVALID_HANDLE_VALUE = new RasHandle(new IntPtr(-1));

        /// <summary>
        /// Windows 7 (6.1) and later take the longer RasStructW7 layouts.
        /// </summary>
        public static bool IsWindows7OrLater
        {
            get { return Environment.OSVersion.Version >= new Version(6, 1); }
        }

        /// <summary>
        /// RasDial's notifier type 2: the callback gets the connection handle and the sub-entry.
        /// Returning false stops the notifications of that dial.
        /// </summary>
        public delegate bool RasDialFunc2(int callbackId, int subEntryId, IntPtr dangerousHandle, int message,
            RasConnectionState state, int errorCode, int extendedErrorCode);

        public const int RasDialFunc2Type = 2;

        /// <summary>
        /// RasConnectionNotification kinds.
        /// </summary>
        public const int RASCN_Connection = 0x1;
        public const int RASCN_Disconnection = 0x2;

        public const int ERROR_INVALID_HANDLE = 6;
        public const int ERROR_BUFFER_TOO_SMALL = 603;
        public const int ERROR_CANNOT_FIND_PHONEBOOK_ENTRY = 623;

        [Flags]
        public enum RASEO
        {
            None = 0,
            RemoteDefaultGateway = 0x00000010,
            DisableLcpExtensions = 0x00000020,
            ModemLights = 0x00000100,
            SwCompression = 0x00000200,
            PreviewUserPw = 0x01000000,
            ShowDialingProgress = 0x04000000
        }

        [Flags]
        public enum RASCF
        {
            None = 0,
            AllUsers = 0x1,
            GlobalCreds = 0x2
        }

        [Flags]
        public enum RASEAPF
        {
            None = 0,
            NonInteractive = 0x2,
            Logon = 0x4,
            Preview = 0x8
        }

        [Flags]
        public enum RasDialExtensionsOptions
        {
            None = 0
        }

        public enum RasFramingProtocol
        {
            None = 0,
            Ppp = 0x1
        }

        public enum RasDialMode
        {
            None = 0,
            DialAll = 1,
            DialAsNeeded = 2
        }

        public enum RasEntryType
        {
            None = 0,
            Phone = 1,
            Vpn = 2,
            Direct = 3,
            Internet = 4,
            Broadband = 5
        }

        public enum RasEncryptionType
        {
            None = 0,
            Require = 1,
            RequireMax = 2,
            Optional = 3
        }

        public enum RASAPIVERSION
        {
            Win7 = 4
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct RASIPADDR
        {
            public byte a;
            public byte b;
            public byte c;
            public byte d;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct RASEAPINFO
        {
            public Int32 sizeOfEapInfo;
            public IntPtr eapInfo;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct RASDEVSPECIFICINFO
        {
            public Int32 size;
            public IntPtr cdata;
        }

        /// <summary>
        /// One name of RasEnumEntries.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public struct RASENTRYNAME
        {
            public Int32 size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxEntryName + 1)]
            public string entryName;
            public Int32 flags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH + 1)]
            public string phoneBookPath;
        }

        /// <summary>
        /// The IP projection of a connection (RasGetProjectionInfo with RASP_PppIp).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public struct RASPPPIP
        {
            public Int32 size;
            public Int32 error;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxIpAddress + 1)]
            public string ipAddress;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxIpAddress + 1)]
            public string serverIpAddress;
            public Int32 options;
            public Int32 serverOptions;
        }

        /// <summary>
        /// The counters of RasGetConnectionStatistics.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct RAS_STATS
        {
            public Int32 size;
            public UInt32 bytesXmited;
            public UInt32 bytesRcved;
            public UInt32 framesXmited;
            public UInt32 framesRcved;
            public UInt32 crcErr;
            public UInt32 timeoutErr;
            public UInt32 alignmentErr;
            public UInt32 hardwareOverrunErr;
            public UInt32 framingErr;
            public UInt32 bufferOverrunErr;
            public UInt32 compressionRatioIn;
            public UInt32 compressionRatioOut;
            public UInt32 bps;
            public UInt32 connectDuration;
        }
    }

    /// <summary>
    /// RASCONNSTATE: the steps of a dial; the paused states start at 0x1000, the final ones at 0x2000.
    /// </summary>
    internal enum RasConnectionState
    {
        OpenPort = 0,
        PortOpened,
        ConnectDevice,
        DeviceConnected,
        AllDevicesConnected,
        Authenticate,
        AuthNotify,
        AuthRetry,
        AuthCallback,
        AuthChangePassword,
        AuthProject,
        AuthLinkSpeed,
        AuthAck,
        ReAuthenticate,
        Authenticated,
        PrepareForCallback,
        WaitForModemReset,
        WaitForCallback,
        Projected,
        StartAuthentication,
        CallbackComplete,
        LogOnNetwork,
        SubEntryConnected,
        SubEntryDisconnected,
        Interactive = 0x1000,
        RetryAuthentication,
        CallbackSetByCaller,
        PasswordExpired,
        InvokeEapUI,
        Connected = 0x2000,
        Disconnected
    }

    /// <summary>
    /// RASCONNSUBSTATE of a Windows 7 connection status.
    /// </summary>
    internal enum RasConnectionSubState
    {
        None = 0,
        Reconnecting = 1,
        Reconnected = 0x2000
    }
}
