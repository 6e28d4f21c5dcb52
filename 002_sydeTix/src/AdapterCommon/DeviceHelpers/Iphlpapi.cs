/*
 * Declares the Windows IP Helper interop used to read the system interface table: the GetIfTable
 * entry point, the size limits and interface type codes it works with, and managed mirrors of the
 * native MIB_IFROW and MIB_IFTABLE layouts. NetworkBridgeHelper.GetMIBInterfaceInfoTable calls
 * GetIfTable into an unmanaged buffer, reads the row count, and then marshals each row through
 * MIB_IFROW, so the field order and fixed sizes here must match the native structure byte for
 * byte. The class-level type codes drive the media classification in MIBInterfaceInfo.Type, and
 * NativeConstants supplies the return codes checked after each call.
 */
using sydeTix.Logger;
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace sydeTix.AdapterCommon.DeviceHelpers
{
    public class Iphlpapi
    {
        #region Dll Imports

        /// <summary>
        /// Fills pIfTable with a 32-bit count followed by packed rows. pdwSize is in and out: when
        /// the buffer is too small, the call returns ERROR_INSUFFICIENT_BUFFER and writes the
        /// needed byte count back, which is why the caller makes two calls. bOrder false asks for
        /// the rows unsorted. The uint result is a Win32 error code, 0 on success.
        /// </summary>
        [DllImport("Iphlpapi.dll", CharSet = CharSet.Unicode)]
        public static extern uint GetIfTable(IntPtr pIfTable, ref int pdwSize, [MarshalAs(UnmanagedType.Bool)] bool bOrder);

        #endregion

        #region Public Constants

        /// <summary>
        /// Fixed array lengths used as SizeConst in MIB_IFROW; changing any of them shifts every
        /// later field and breaks row reading.
        /// </summary>
        public const int MAXLEN_PHYSADDR = 8;
        public const int MAXLEN_IFDESCR = 256;
        public const int MAX_INTERFACE_NAME_LEN = 256;
        /// <summary>
        /// Interface type codes (IANA ifType numbers) that MIBInterfaceInfo.Type maps to Ethernet
        /// (6) and WiFi (71); any other code becomes Undefined.
        /// </summary>
        public const int IF_TYPE_ETHERNET_CSMACD = 6;
        public const int IF_TYPE_IEEE80211 = 71;

        #endregion

        /// <summary>
        /// Win32 return codes and the ifType list as Windows defines them; NO_ERROR and
        /// ERROR_INSUFFICIENT_BUFFER are the two results GetMIBInterfaceInfoTable branches on.
        /// </summary>
        public class NativeConstants
        {
            /// <summary>
            /// Success result of GetIfTable; the second call must return this before any row is
            /// read.
            /// </summary>
            public const uint NO_ERROR = 0;
            /// <summary>
            /// Returned by the first GetIfTable call when the buffer is smaller than the whole
            /// table; bufferSize then holds the required size.
            /// </summary>
            public const uint ERROR_INSUFFICIENT_BUFFER = 122;
            /// <summary>
            /// Same values as the class-level limits, but MIB_IFROW takes its sizes from the
            /// class-level copies, not from these.
            /// </summary>
            public const int MAXLEN_PHYSADDR = 8;
            public const int MAXLEN_IFDESCR = 256;
            public const int MAX_INTERFACE_NAME_LEN = 256;
            /// <summary>
            /// Range bounds of the type list: the codes run without gaps from MIN_IF_TYPE 1 through
            /// 196, then jump to 237, 243 and 244, and MAX_IF_TYPE equals the highest code, 244.
            /// </summary>
            public const int MIN_IF_TYPE = 1;
            public const int IF_TYPE_OTHER = 1;
            public const int IF_TYPE_REGULAR_1822 = 2;
            public const int IF_TYPE_HDH_1822 = 3;
            public const int IF_TYPE_DDN_X25 = 4;
            public const int IF_TYPE_RFC877_X25 = 5;
            /// <summary>
            /// Same value as Iphlpapi.IF_TYPE_ETHERNET_CSMACD, which is the copy
            /// MIBInterfaceInfo.Type compares against.
            /// </summary>
            public const int IF_TYPE_ETHERNET_CSMACD = 6;
            public const int IF_TYPE_IS088023_CSMACD = 7;
            public const int IF_TYPE_ISO88024_TOKENBUS = 8;
            public const int IF_TYPE_ISO88025_TOKENRING = 9;
            public const int IF_TYPE_ISO88026_MAN = 10;
            public const int IF_TYPE_STARLAN = 11;
            public const int IF_TYPE_PROTEON_10MBIT = 12;
            public const int IF_TYPE_PROTEON_80MBIT = 13;
            public const int IF_TYPE_HYPERCHANNEL = 14;
            public const int IF_TYPE_FDDI = 15;
            public const int IF_TYPE_LAP_B = 16;
            public const int IF_TYPE_SDLC = 17;
            public const int IF_TYPE_DS1 = 18;
            public const int IF_TYPE_E1 = 19;
            public const int IF_TYPE_BASIC_ISDN = 20;
            public const int IF_TYPE_PRIMARY_ISDN = 21;
            public const int IF_TYPE_PROP_POINT2POINT_SERIAL = 22;
            public const int IF_TYPE_PPP = 23;
            public const int IF_TYPE_SOFTWARE_LOOPBACK = 24;
            public const int IF_TYPE_EON = 25;
            public const int IF_TYPE_ETHERNET_3MBIT = 26;
            public const int IF_TYPE_NSIP = 27;
            public const int IF_TYPE_SLIP = 28;
            public const int IF_TYPE_ULTRA = 29;
            public const int IF_TYPE_DS3 = 30;
            public const int IF_TYPE_SIP = 31;
            public const int IF_TYPE_FRAMERELAY = 32;
            public const int IF_TYPE_RS232 = 33;
            public const int IF_TYPE_PARA = 34;
            public const int IF_TYPE_ARCNET = 35;
            public const int IF_TYPE_ARCNET_PLUS = 36;
            public const int IF_TYPE_ATM = 37;
            public const int IF_TYPE_MIO_X25 = 38;
            public const int IF_TYPE_SONET = 39;
            public const int IF_TYPE_X25_PLE = 40;
            public const int IF_TYPE_ISO88022_LLC = 41;
            public const int IF_TYPE_LOCALTALK = 42;
            public const int IF_TYPE_SMDS_DXI = 43;
            public const int IF_TYPE_FRAMERELAY_SERVICE = 44;
            public const int IF_TYPE_V35 = 45;
            public const int IF_TYPE_HSSI = 46;
            public const int IF_TYPE_HIPPI = 47;
            public const int IF_TYPE_MODEM = 48;
            public const int IF_TYPE_AAL5 = 49;
            public const int IF_TYPE_SONET_PATH = 50;
            public const int IF_TYPE_SONET_VT = 51;
            public const int IF_TYPE_SMDS_ICIP = 52;
            public const int IF_TYPE_PROP_VIRTUAL = 53;
            public const int IF_TYPE_PROP_MULTIPLEXOR = 54;
            public const int IF_TYPE_IEEE80212 = 55;
            public const int IF_TYPE_FIBRECHANNEL = 56;
            public const int IF_TYPE_HIPPIINTERFACE = 57;
            public const int IF_TYPE_FRAMERELAY_INTERCONNECT = 58;
            public const int IF_TYPE_AFLANE_8023 = 59;
            public const int IF_TYPE_AFLANE_8025 = 60;
            public const int IF_TYPE_CCTEMUL = 61;
            public const int IF_TYPE_FASTETHER = 62;
            public const int IF_TYPE_ISDN = 63;
            public const int IF_TYPE_V11 = 64;
            public const int IF_TYPE_V36 = 65;
            public const int IF_TYPE_G703_64K = 66;
            public const int IF_TYPE_G703_2MB = 67;
            public const int IF_TYPE_QLLC = 68;
            public const int IF_TYPE_FASTETHER_FX = 69;
            public const int IF_TYPE_CHANNEL = 70;
            /// <summary>
            /// Same value as Iphlpapi.IF_TYPE_IEEE80211, the copy that MIBInterfaceInfo.Type uses
            /// to classify an interface as WiFi.
            /// </summary>
            public const int IF_TYPE_IEEE80211 = 71;
            public const int IF_TYPE_IBM370PARCHAN = 72;
            public const int IF_TYPE_ESCON = 73;
            public const int IF_TYPE_DLSW = 74;
            public const int IF_TYPE_ISDN_S = 75;
            public const int IF_TYPE_ISDN_U = 76;
            public const int IF_TYPE_LAP_D = 77;
            public const int IF_TYPE_IPSWITCH = 78;
            public const int IF_TYPE_RSRB = 79;
            public const int IF_TYPE_ATM_LOGICAL = 80;
            public const int IF_TYPE_DS0 = 81;
            public const int IF_TYPE_DS0_BUNDLE = 82;
            public const int IF_TYPE_BSC = 83;
            public const int IF_TYPE_ASYNC = 84;
            public const int IF_TYPE_CNR = 85;
            public const int IF_TYPE_ISO88025R_DTR = 86;
            public const int IF_TYPE_EPLRS = 87;
            public const int IF_TYPE_ARAP = 88;
            public const int IF_TYPE_PROP_CNLS = 89;
            public const int IF_TYPE_HOSTPAD = 90;
            public const int IF_TYPE_TERMPAD = 91;
            public const int IF_TYPE_FRAMERELAY_MPI = 92;
            public const int IF_TYPE_X213 = 93;
            public const int IF_TYPE_ADSL = 94;
            public const int IF_TYPE_RADSL = 95;
            public const int IF_TYPE_SDSL = 96;
            public const int IF_TYPE_VDSL = 97;
            public const int IF_TYPE_ISO88025_CRFPRINT = 98;
            public const int IF_TYPE_MYRINET = 99;
            public const int IF_TYPE_VOICE_EM = 100;
            public const int IF_TYPE_VOICE_FXO = 101;
            public const int IF_TYPE_VOICE_FXS = 102;
            public const int IF_TYPE_VOICE_ENCAP = 103;
            public const int IF_TYPE_VOICE_OVERIP = 104;
            public const int IF_TYPE_ATM_DXI = 105;
            public const int IF_TYPE_ATM_FUNI = 106;
            public const int IF_TYPE_ATM_IMA = 107;
            public const int IF_TYPE_PPPMULTILINKBUNDLE = 108;
            public const int IF_TYPE_IPOVER_CDLC = 109;
            public const int IF_TYPE_IPOVER_CLAW = 110;
            public const int IF_TYPE_STACKTOSTACK = 111;
            public const int IF_TYPE_VIRTUALIPADDRESS = 112;
            public const int IF_TYPE_MPC = 113;
            public const int IF_TYPE_IPOVER_ATM = 114;
            public const int IF_TYPE_ISO88025_FIBER = 115;
            public const int IF_TYPE_TDLC = 116;
            public const int IF_TYPE_GIGABITETHERNET = 117;
            public const int IF_TYPE_HDLC = 118;
            public const int IF_TYPE_LAP_F = 119;
            public const int IF_TYPE_V37 = 120;
            public const int IF_TYPE_X25_MLP = 121;
            public const int IF_TYPE_X25_HUNTGROUP = 122;
            public const int IF_TYPE_TRANSPHDLC = 123;
            public const int IF_TYPE_INTERLEAVE = 124;
            public const int IF_TYPE_FAST = 125;
            public const int IF_TYPE_IP = 126;
            public const int IF_TYPE_DOCSCABLE_MACLAYER = 127;
            public const int IF_TYPE_DOCSCABLE_DOWNSTREAM = 128;
            public const int IF_TYPE_DOCSCABLE_UPSTREAM = 129;
            public const int IF_TYPE_A12MPPSWITCH = 130;
            public const int IF_TYPE_TUNNEL = 131;
            public const int IF_TYPE_COFFEE = 132;
            public const int IF_TYPE_CES = 133;
            public const int IF_TYPE_ATM_SUBINTERFACE = 134;
            public const int IF_TYPE_L2_VLAN = 135;
            public const int IF_TYPE_L3_IPVLAN = 136;
            public const int IF_TYPE_L3_IPXVLAN = 137;
            public const int IF_TYPE_DIGITALPOWERLINE = 138;
            public const int IF_TYPE_MEDIAMAILOVERIP = 139;
            public const int IF_TYPE_DTM = 140;
            public const int IF_TYPE_DCN = 141;
            public const int IF_TYPE_IPFORWARD = 142;
            public const int IF_TYPE_MSDSL = 143;
            public const int IF_TYPE_IEEE1394 = 144;
            public const int IF_TYPE_IF_GSN = 145;
            public const int IF_TYPE_DVBRCC_MACLAYER = 146;
            public const int IF_TYPE_DVBRCC_DOWNSTREAM = 147;
            public const int IF_TYPE_DVBRCC_UPSTREAM = 148;
            public const int IF_TYPE_ATM_VIRTUAL = 149;
            public const int IF_TYPE_MPLS_TUNNEL = 150;
            public const int IF_TYPE_SRP = 151;
            public const int IF_TYPE_VOICEOVERATM = 152;
            public const int IF_TYPE_VOICEOVERFRAMERELAY = 153;
            public const int IF_TYPE_IDSL = 154;
            public const int IF_TYPE_COMPOSITELINK = 155;
            public const int IF_TYPE_SS7_SIGLINK = 156;
            public const int IF_TYPE_PROP_WIRELESS_P2P = 157;
            public const int IF_TYPE_FR_FORWARD = 158;
            public const int IF_TYPE_RFC1483 = 159;
            public const int IF_TYPE_USB = 160;
            public const int IF_TYPE_IEEE8023AD_LAG = 161;
            public const int IF_TYPE_BGP_POLICY_ACCOUNTING = 162;
            public const int IF_TYPE_FRF16_MFR_BUNDLE = 163;
            public const int IF_TYPE_H323_GATEKEEPER = 164;
            public const int IF_TYPE_H323_PROXY = 165;
            public const int IF_TYPE_MPLS = 166;
            public const int IF_TYPE_MF_SIGLINK = 167;
            public const int IF_TYPE_HDSL2 = 168;
            public const int IF_TYPE_SHDSL = 169;
            public const int IF_TYPE_DS1_FDL = 170;
            public const int IF_TYPE_POS = 171;
            public const int IF_TYPE_DVB_ASI_IN = 172;
            public const int IF_TYPE_DVB_ASI_OUT = 173;
            public const int IF_TYPE_PLC = 174;
            public const int IF_TYPE_NFAS = 175;
            public const int IF_TYPE_TR008 = 176;
            public const int IF_TYPE_GR303_RDT = 177;
            public const int IF_TYPE_GR303_IDT = 178;
            public const int IF_TYPE_ISUP = 179;
            public const int IF_TYPE_PROP_DOCS_WIRELESS_MACLAYER = 180;
            public const int IF_TYPE_PROP_DOCS_WIRELESS_DOWNSTREAM = 181;
            public const int IF_TYPE_PROP_DOCS_WIRELESS_UPSTREAM = 182;
            public const int IF_TYPE_HIPERLAN2 = 183;
            public const int IF_TYPE_PROP_BWA_P2MP = 184;
            public const int IF_TYPE_SONET_OVERHEAD_CHANNEL = 185;
            public const int IF_TYPE_DIGITAL_WRAPPER_OVERHEAD_CHANNEL = 186;
            public const int IF_TYPE_AAL2 = 187;
            public const int IF_TYPE_RADIO_MAC = 188;
            public const int IF_TYPE_ATM_RADIO = 189;
            public const int IF_TYPE_IMT = 190;
            public const int IF_TYPE_MVL = 191;
            public const int IF_TYPE_REACH_DSL = 192;
            public const int IF_TYPE_FR_DLCI_ENDPT = 193;
            public const int IF_TYPE_ATM_VCI_ENDPT = 194;
            public const int IF_TYPE_OPTICAL_CHANNEL = 195;
            public const int IF_TYPE_OPTICAL_TRANSPORT = 196;
            public const int IF_TYPE_IEEE80216_WMAN = 237;
            public const int IF_TYPE_WWANPP = 243;
            public const int IF_TYPE_WWANPP2 = 244;
            public const int MAX_IF_TYPE = 244;
        }

        /// <summary>
        /// Operational states in the numeric order Windows uses, 0 through 5. NetworkBridgeHelper
        /// converts these to its own InterfaceOperationalStatus with a plain cast, so both enums
        /// must keep the same members in the same order.
        /// </summary>
        public enum INTERNAL_IF_OPER_STATUS
        {
            IF_OPER_STATUS_NON_OPERATIONAL = 0,
            IF_OPER_STATUS_UNREACHABLE,
            IF_OPER_STATUS_DISCONNECTED,
            IF_OPER_STATUS_CONNECTING,
            IF_OPER_STATUS_CONNECTED,
            IF_OPER_STATUS_OPERATIONAL
        }


        /// <summary>
        /// Managed image of one native interface row. LayoutKind.Sequential keeps declaration
        /// order, and CharSet.Unicode makes wszName a fixed UTF-16 buffer. Marshal.SizeOf of this
        /// type is the stride used to step from row to row, so adding, removing or reordering
        /// fields would misread every row after the first.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct MIB_IFROW
        {
            /// <summary>
            /// Fixed 256-character name buffer; GetNativeGUID extracts the interface GUID in braces
            /// from it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = Iphlpapi.MAX_INTERFACE_NAME_LEN)]
            public string wszName;
            public uint dwIndex;
            /// <summary>
            /// IANA interface type code, compared against the IF_TYPE constants.
            /// </summary>
            public uint dwType;
            public uint dwMtu;
            /// <summary>
            /// Link speed as Windows reports it; this field and the traffic counters below hold
            /// only 32 bits, so large values wrap back to zero.
            /// </summary>
            public uint dwSpeed;
            /// <summary>
            /// Number of meaningful bytes in bPhysAddr, at most MAXLEN_PHYSADDR (8); the MAC string
            /// is built from exactly this many bytes.
            /// </summary>
            public uint dwPhysAddrLen;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = Iphlpapi.MAXLEN_PHYSADDR, ArraySubType = UnmanagedType.I1)]
            public byte[] bPhysAddr;
            public uint dwAdminStatus;
            /// <summary>
            /// Declared as the enum instead of uint; the enum's default int backing keeps the field
            /// four bytes wide, so the layout still matches.
            /// </summary>
            public INTERNAL_IF_OPER_STATUS dwOperStatus;
            public uint dwLastChange;
            /// <summary>
            /// Traffic and error counters; the table reader in NetworkBridgeHelper does not copy
            /// them into MIBInterfaceInfo.
            /// </summary>
            public uint dwInOctets;
            public uint dwInUcastPkts;
            public uint dwInNUcastPkts;
            public uint dwInDiscards;
            public uint dwInErrors;
            public uint dwInUnknownProtos;
            public uint dwOutOctets;
            public uint dwOutUcastPkts;
            public uint dwOutNUcastPkts;
            public uint dwOutDiscards;
            public uint dwOutErrors;
            public uint dwOutQLen;
            /// <summary>
            /// Byte length of the description including its terminating zero, which is why it is
            /// decoded with a length of dwDescrLen - 1.
            /// </summary>
            public uint dwDescrLen;
            /// <summary>
            /// The description is stored as single bytes, not UTF-16, so it is decoded with a byte
            /// encoding rather than marshaled as a string.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = Iphlpapi.MAXLEN_IFDESCR, ArraySubType = UnmanagedType.I1)]
            public byte[] bDescr;

        };

        /// <summary>
        /// Header of the native table: a 32-bit count followed directly by the rows.
        /// GetMIBInterfaceInfoTable uses this type only for the size of its first buffer, and reads
        /// the count and rows by pointer arithmetic rather than by marshaling this struct.
        /// </summary>
        public struct MIB_IFTABLE
        {
            public uint dwNumEntries;
            public MIB_IFROW[] table;
        }


    }
  

}
