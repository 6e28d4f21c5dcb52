/*
 * Defines managed copies of native Windows RAS structures and the enums stored in their fields, so
 * that platform-invoke calls can pass them and the marshaller can lay them out field by field.
 * Each struct lists its fields in native order. LayoutKind.Sequential keeps that order, Pack = 4
 * caps alignment at four bytes, and ByValTStr turns each string into an inline, fixed-width UTF-16
 * buffer. Every struct here starts with a size field, which the caller fills with the marshalled
 * size before a native call.
 */
using sydeTix.AdapterCommon;
using sydeTix.RasAdapter.Interop;
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace sydeTix.RasAdapter.RasDef
{
    // https://docs.microsoft.com/en-us/windows/desktop/api/ras/ns-ras-tag_rasentry
#pragma warning disable CS0169, CS0414
    internal static class RasStruct
    {
        /// <summary>
        /// Pack = 4 puts handle right after the four-byte size, at offset 4, even in a 64-bit
        /// process, where natural alignment would put it at 8. The string buffers that follow are
        /// inline, so the marshalled size grows with each SizeConst.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public struct RASCONN
        {
            /// <summary>
            /// Set this to Marshal.SizeOf of this exact struct before passing it in. The native
            /// side uses it to tell which layout it was given, so it must match this definition.
            /// </summary>
            public Int32 size;
            public IntPtr handle;
            /// <summary>
            /// ByValTStr with SizeConst N reserves N UTF-16 characters inline, and the +1 leaves
            /// room for the terminating null. A longer managed string is cut to N - 1 characters
            /// when marshalled.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxEntryName + 1)]
            public string entryName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxDeviceType + 1)]
            public string deviceType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxDeviceName + 1)]
            public string deviceName;
            /// <summary>
            /// MAX_PATH has no +1 here, so the terminator counts within the MAX_PATH characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.MAX_PATH)]
            public string phoneBook;
            public Int32 subEntryId;
            public Guid entryId;
            public RasStructCommon.RASCF connectionOptions;
            public Luid sessionId;
        }

        /// <summary>
        /// The caller sets only size beforehand. The native side fills the rest, and the three
        /// strings come back null-terminated within their fixed widths.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public struct RASCONNSTATUS
        {
            public Int32 size;
            public RasConnectionState connectionState;
            public Int32 errorCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxDeviceType + 1)]
            public string deviceType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxDeviceName + 1)]
            public string deviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxPhoneNumber + 1)]
            public string phoneNumber;
        }

        /// <summary>
        /// This struct has no strings, so no CharSet is given. The IntPtr fields make its
        /// marshalled size differ between 32- and 64-bit processes, so size must be computed at run
        /// time, not hard-coded.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct RASDIALEXTENSIONS
        {
            public Int32 size;
            public RasStructCommon.RasDialExtensionsOptions options;
            public IntPtr handle;
            public IntPtr reserved;        // Must be zero
            public IntPtr reserved1;       // Must be zero
            public RasStructCommon.RASEAPINFO eapInfo;
        }

        /// <summary>
        /// The credentials are plain managed strings, each copied into a fixed inline buffer on
        /// marshalling. As a result, userName, password and domain are limited to UNLEN, PWLEN and
        /// DNLEN characters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public struct RASDIALPARAMS
        {
            public Int32 size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxEntryName + 1)]
            public string entryName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxPhoneNumber + 1)]
            public string phoneNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxCallbackNumber + 1)]
            public string callbackNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.UNLEN + 1)]
            public string userName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.PWLEN + 1)]
            public string password;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.DNLEN + 1)]
            public string domain;
            public Int32 subEntryId;
            public IntPtr callbackId;
        }

        /// <summary>
        /// Every field must keep its native order and width. One misplaced or mis-sized field
        /// shifts every later offset and misaligns everything after it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public struct RASENTRY
        {
            public Int32 size;
            public RasStructCommon.RASEO options;
            public Int32 countryId;
            public Int32 countryCode;
            /// <summary>
            /// SizeConst 11 reserves 11 UTF-16 characters (22 bytes) inline, so an area code can
            /// hold at most 10 characters before the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 11)]
            public string areaCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxPhoneNumber + 1)]
            public string phoneNumber;
            public Int32 alternateOffset;
            public RasStructCommon.RASIPADDR ipAddress;
            public RasStructCommon.RASIPADDR dnsAddress;
            public RasStructCommon.RASIPADDR dnsAddressAlt;
            public RasStructCommon.RASIPADDR winsAddress;
            public RasStructCommon.RASIPADDR winsAddressAlt;
            public Int32 frameSize;
            /// <summary>
            /// This uses this class's own RASNP, which lacks the IPv6 bit that the extended
            /// layout's enum has.
            /// </summary>
            public RasStruct.RASNP networkProtocols;
            public RasStructCommon.RasFramingProtocol framingProtocol;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.MAX_PATH)]
            public string script;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.MAX_PATH)]
            public string autoDialDll;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.MAX_PATH)]
            public string autoDialFunc;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxDeviceType + 1)]
            public string deviceType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxDeviceName + 1)]
            public string deviceName;
            /// <summary>
            /// SizeConst 33 gives room for 32 characters plus the null terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
            public string x25PadType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxX25Address + 1)]
            public string x25Address;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxX25Address + 1)]
            public string x25Facilities;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxX25Address + 1)]
            public string x25UserData;
            public Int32 channels;
            public Int32 reserved1;
            public Int32 reserved2;
            public Int32 subentries;
            public RasStructCommon.RasDialMode dialMode;
            public Int32 dialExtraPercent;
            public Int32 dialExtraSampleSeconds;
            public Int32 hangUpExtraPercent;
            public Int32 hangUpExtraSampleSeconds;
            public Int32 idleDisconnectSeconds;
            public RasStructCommon.RasEntryType entryType;
            public RasStructCommon.RasEncryptionType encryptionType;
            public Int32 customAuthKey;
            public Guid id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.MAX_PATH)]
            public string customDialDll;
            /// <summary>
            /// Like the other enum-typed fields, this is marshalled as its Int32 underlying type,
            /// taking four bytes.
            /// </summary>
            public RasVpnStrategy vpnStrategy;
            public RASEO2 options2;
            /// <summary>
            /// options3 is a raw Int32 with no enum, so any bits in it are set numerically.
            /// </summary>
            public Int32 options3;
            /// <summary>
            /// SizeConst 256 allows a suffix of at most 255 characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string dnsSuffix;
            public Int32 tcpWindowSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.MAX_PATH)]
            public string prerequisitePhoneBook;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxEntryName + 1)]
            public string prerequisiteEntryName;
            public Int32 redialCount;
            /// <summary>
            /// The layout ends here, while the matching struct in RasStructW7 continues with IPv6
            /// fields. That difference in Marshal.SizeOf is what the size field conveys.
            /// </summary>
            public Int32 redialPause;
        }

        /// <summary>
        /// These are flag bits for options2 and are combined with OR. For example, Internet |
        /// ReconnectIfDropped gives 0x20 | 0x100 = 0x120. Test a bit with HasFlag or a mask.
        /// </summary>
        [Flags]
        public enum RASEO2
        {
            None = 0,
            SecureFileAndPrint = 0x00001,
            SecureClientForMSNet = 0x00002,
            DoNotNegotiateMultilink = 0x00004,
            DoNotUseRasCredentials = 0x00008,
            UsePreSharedKey = 0x00010,
            Internet = 0x00020,
            DisableNbtOverIP = 0x00040,
            UseGlobalDeviceSettings = 0x00080,
            ReconnectIfDropped = 0x00100,
            SharePhoneNumbers = 0x00200,
        };

        /// <summary>
        /// These bits combine with OR. For example, NetBeui | IP = 0x1 | 0x4 = 0x5.
        /// </summary>
        [Flags]
        public enum RASNP
        {
            None = 0x00000,
            NetBeui = 0x00001,
            Ipx = 0x00002,
            IP = 0x00004
        }

        /// <summary>
        /// This enum is not marked [Flags]: each member is a distinct code, so values are compared
        /// for equality and never combined.
        /// </summary>
        public enum RASPROJECTION
        {
            Amb = 0X00010000,
            Nbf = 0X0000803F,
            Ipx = 0X0000802B,
            IP = 0X00008021,
            Ccp = 0X000080FD,
            Lcp = 0X0000C021,
            Slip = 0X00020000
        }

        /// <summary>
        /// Custom is the only negative member. User and AllUsers take 0 and 1.
        /// </summary>
        public enum RasPhoneBookType
        {
            Custom = -1,
            User = 0,
            AllUsers = 1
        }

        /// <summary>
        /// The members come in Only/First pairs. Default is 0, so a zeroed RASENTRY carries
        /// Default.
        /// </summary>
        public enum RasVpnStrategy
        {
            Default = 0,
            PptpOnly = 1,
            PptpFirst = 2,
            L2tpOnly = 3,
            L2tpFirst = 4
        }
    }
#pragma warning restore CS0169, CS0414
}
