/*
 * Defines extended variants of the RAS structures. They use the same names as in RasStruct, but
 * each adds fields at the end of its layout, along with the IPv6 and tunnel-endpoint types those
 * fields need. Every field shared with the base set keeps its offset and width, so only the size
 * value and the trailing fields differ. Marshalling follows the same rules: sequential order, Pack
 * = 4 on the main structs, and fixed inline UTF-16 buffers for strings. The helper structs without
 * StructLayout use the C# default sequential layout.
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
    internal static class RasStructW7
    {
        /// <summary>
        /// This matches the base RASCONN up to sessionId, then adds correlationId. The extra
        /// 16-byte Guid makes Marshal.SizeOf, and so the size value, larger.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public struct RASCONN
        {
            public Int32 size;
            public IntPtr handle;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxEntryName + 1)]
            public string entryName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxDeviceType + 1)]
            public string deviceType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxDeviceName + 1)]
            public string deviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.MAX_PATH)]
            public string phoneBook;
            public Int32 subEntryId;
            public Guid entryId;
            public RasStructCommon.RASCF connectionOptions;
            public Luid sessionId;
            public Guid correlationId;
        }

        /// <summary>
        /// Two tunnel endpoints and a sub-state follow phoneNumber. The endpoints use default
        /// packing, but this struct's Pack = 4 still caps how they are aligned inside it.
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
            public RASTUNNELENDPOINT localEndPoint;
            public RASTUNNELENDPOINT remoteEndPoint;
            public RasConnectionSubState connectionSubState;
        }

        /// <summary>
        /// skipPppAuth and devSpecificInfo follow eapInfo. Because of the IntPtr fields, the size
        /// still differs between 32- and 64-bit processes.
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
            /// <summary>
            /// UnmanagedType.Bool marshals this as a four-byte Win32 BOOL (zero or nonzero) rather
            /// than one byte. This keeps devSpecificInfo at the offset the layout expects.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool skipPppAuth;
            public RasStructCommon.RASDEVSPECIFICINFO devSpecificInfo;
        }

        /// <summary>
        /// Only interfaceIndex is new. It follows the pointer-sized callbackId, so its offset
        /// differs between 32- and 64-bit processes.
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
            public Int32 interfaceIndex;
        }

        /// <summary>
        /// The fields through redialPause match the base RASENTRY in order and width. Everything
        /// from ipv6DnsAddress onward is added, which makes Marshal.SizeOf, and so the size value,
        /// larger.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        public struct RASENTRY
        {
            public Int32 size;
            public RasStructCommon.RASEO options;
            public Int32 countryId;
            public Int32 countryCode;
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
            /// This uses this class's RASNP, which has the IPv6 bit 0x8 that the base enum lacks.
            /// For example, IP | IPv6 = 0x4 | 0x8 = 0xC.
            /// </summary>
            public RasStructW7.RASNP networkProtocols;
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
            public RasVpnStrategy vpnStrategy;
            public RASEO2 options2;
            public Int32 options3;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string dnsSuffix;
            public Int32 tcpWindowSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.MAX_PATH)]
            public string prerequisitePhoneBook;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RasStructCommon.RAS_MaxEntryName + 1)]
            public string prerequisiteEntryName;
            public Int32 redialCount;
            public Int32 redialPause;
            /// <summary>
            /// Each RASIPV6ADDR is copied inline as IPV6_ADDRESS_LENGTH bytes, so these fields add
            /// fixed widths, not pointers.
            /// </summary>
            public RASIPV6ADDR ipv6DnsAddress;
            public RASIPV6ADDR ipv6DnsAddressAlt;
            public Int32 ipv4InterfaceMetric;
            public Int32 ipv6InterfaceMetric;
            public RASIPV6ADDR ipv6Address;
            public Int32 ipv6PrefixLength;
            public Int32 networkOutageTime;
        }

        /// <summary>
        /// The bits match the base RASEO2 up to SharePhoneNumbers (0x200), then keep doubling up to
        /// 0x400000. For example, ReconnectIfDropped | DisableMobility = 0x100 | 0x200000 =
        /// 0x200100.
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
            SecureRoutingCompartment = 0x00400,
            UseTypicalSettings = 0x00800,
            IPv6SpecificNameServer = 0x01000,
            IPv6RemoteDefaultGateway = 0x02000,
            RegisterIPWithDns = 0x04000,
            UseDnsSuffixForRegistration = 0x08000,
            IPv4ExplicitMetric = 0x10000,
            IPv6ExplicitMetric = 0x20000,
            DisableIkeNameEkuCheck = 0x40000,
            DisableClassBasedStaticRoute = 0x80000,
            IPv6SpecificAddress = 0x100000,
            DisableMobility = 0x200000,
            RequireMachineCertificates = 0x400000,
        };

        /// <summary>
        /// There is no StructLayout attribute, so the C# default sequential layout applies.
        /// ByValArray places IPV6_ADDRESS_LENGTH bytes inline, and the managed array should be
        /// created with exactly that length before it is marshalled to native.
        /// </summary>
        public struct RASIPV6ADDR
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = RasStructCommon.IPV6_ADDRESS_LENGTH)]
            public byte[] addr;
        }

        /// <summary>
        /// IPv6 = 0x8 is the only bit beyond the base RASNP.
        /// </summary>
        [Flags]
        public enum RASNP
        {
            None = 0x00000,
            NetBeui = 0x00001,
            Ipx = 0x00002,
            IP = 0x00004,
            IPv6 = 0x00008
        }

        /// <summary>
        /// This enum is not marked [Flags], so values are compared for equality. Compared with the
        /// base enum, Slip is gone and IPv6 is added.
        /// </summary>
        public enum RASPROJECTION
        {
            Amb = 0X00010000,
            Nbf = 0X0000803F,
            Ipx = 0X0000802B,
            IP = 0X00008021,
            Ccp = 0X000080FD,
            Lcp = 0X0000C021,
            IPv6 = 0x00008057
        }

        /// <summary>
        /// type records the address family of addr. The array has the same fixed length whichever
        /// family it holds, so one layout fits both.
        /// </summary>
        public struct RASTUNNELENDPOINT
        {
            public RASTUNNELENDPOINTTYPE type;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = RasStructCommon.IPV6_ADDRESS_LENGTH)]
            public byte[] addr;
        }

        /// <summary>
        /// Unknown is 0, so a zeroed endpoint reads as Unknown.
        /// </summary>
        public enum RASTUNNELENDPOINTTYPE
        {
            Unknown = 0,
            IPv4 = 1,
            IPv6 = 2
        }

        /// <summary>
        /// Unlike the other structs here, size is the second field, after version. There is no
        /// StructLayout attribute, so default packing applies.
        /// </summary>
        public struct RASUPDATECONN
        {
            public RasStructCommon.RASAPIVERSION version;
            public Int32 size;
            public Int32 flags;
            public Int32 interfaceIndex;
            public RASTUNNELENDPOINT localEndPoint;
            public RASTUNNELENDPOINT remoteEndPoint;
        }

        public enum RasPhoneBookType
        {
            Custom = -1,
            User = 0,
            AllUsers = 1
        }

        /// <summary>
        /// This adds Sstp and Ikev2 pairs with values 5 to 8. Values 0 to 4 match the base enum, so
        /// they mean the same in both.
        /// </summary>
        public enum RasVpnStrategy
        {
            Default = 0,
            PptpOnly = 1,
            PptpFirst = 2,
            L2tpOnly = 3,
            L2tpFirst = 4,
            SstpOnly = 5,
            SstpFirst = 6,
            Ikev2Only = 7,
            Ikev2First = 8
        }
    }
#pragma warning restore CS0169, CS0414
}
