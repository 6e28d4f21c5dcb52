/*
 * Declares the enums and fixed-layout structs exchanged with native dialing code through platform
 * interop. Every struct uses sequential layout, so fields sit in declaration order and must match
 * the native definition field for field; inserting, removing or reordering a field shifts every
 * later offset. Strings marked ByValTStr are inline buffers of 256 characters, while strings
 * without that attribute are marshaled as pointers. Callback payloads embed ConnectionData or
 * SQMData inline after an ActType, and the enums travel as their int values.
 */
using System.Runtime.InteropServices;
using sydeTix.NetworkStructs;
using sydeTix.BasicStructs;
using sydeTix.Constants;


namespace sydeTix.EngineDefinitions
{
    public class DialInfo
    {
        
        public DialInfo()
        {

        }
        #region enums
        /// <summary>
        /// Values are fixed explicitly because they cross to native code as ints; renumbering a
        /// member changes which event the other side sees, so ON_ERROR must stay 6, for example.
        /// </summary>
        public enum ActType
        {
            PRE_CONNECT = 0,
            PRE_DIAL = 1,
            PRE_TUNNEL = 2,
            PRE_DISCONNECT = 3,
            POST_DISCONNECT = 4,
            ON_CANCEL = 5,
            ON_ERROR = 6,
            MODEM_CONNECTED = 7,	//this is the modem CONNECTED (text) state indicating full speed connect ready for HTTP requests 

        }
        /// <summary>
        /// Also marshaled as an int, so the explicit numbers 0 to 3 must match the native side.
        /// </summary>
        public enum ConnectionState
        {
            CONN_STATE_CONNECTING = 0,
            CONN_STATE_CONNECTED = 1,
            CONN_STATE_DISCONNECTING = 2,
            CONN_STATE_DISCONNECTED = 3,
        };
        #endregion enums

        #region structs
        /// <summary>
        /// With the default ANSI character set each field is a 256-byte inline buffer, so the
        /// struct is 512 bytes; a longer string is truncated to fit with its terminator.
        /// </summary>
        [StructLayoutAttribute(LayoutKind.Sequential)]
        public struct DeviceStruct
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DeviceType;
        };


        /// <summary>
        /// Field order here is the binary layout, so a new field must go at the position the native
        /// struct expects rather than simply being appended.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct ConnectionParameters
        {
            
            public int MediaAccType;
            public int DialAttempts;
            public int ModemSpeed;
            public int ISDNSpeed;
            public int ISDN;
            public int TapiCode;
            
            public int AllCity;
            
            public int FilMediaType;
            public int PopType;
            
            /// <summary>
            /// UnmanagedType.Bool marshals each of these flags as a 4-byte integer, not a single
            /// byte.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)] 
            public bool sydeTixPop;
            
            [MarshalAs(UnmanagedType.Bool)] 
            public bool StaticDns;
            
            [MarshalAs(UnmanagedType.Bool)]
            public bool iSEELEnabled;
            
            /// <summary>
            /// Each string from here on is an inline 256-character ANSI buffer, so a longer
            /// UserName or Password reaches native code truncated.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string UserName;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Password;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Domain;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string PopID;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Prefix;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Suffix;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string CountryCode;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string RegionCode;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string City;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string AreaCode;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string PhoneNumber;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string FullPhoneNumber;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string ScriptFile;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string DnsIP;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string SessionID;
        };

        [StructLayout(LayoutKind.Sequential)]
        public struct ConnectionCallbackData
        {
            /// <summary>
            /// state and actType come first, at offsets 0 and 4, ahead of the embedded
            /// ConnectionData.
            /// </summary>
            public ConnectionState state;
            public ActType actType;
            /// <summary>
            /// UnmanagedType.Struct embeds ConnectionData by value inside this struct rather than
            /// as a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.Struct)]
            public ConnectionData connData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct SQMCallbackData
        {
            public ActType actType;
            [MarshalAs(UnmanagedType.Struct)]
            public SQMData sqmData;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ConnectionData
        {
            public int nError;          // Note,  Can do a format message API on this to determine the Error message for a RAS error code

            /// <summary>
            /// Without a MarshalAs attribute this string is marshaled as a pointer to a
            /// null-terminated string, not as an inline buffer.
            /// </summary>
            public string strInfoMessageId;// For example  RAS.CONNECTED/RAS.ERR_PASSWORD

            /// <summary>
            /// ByValArray with SizeConst 5 reserves exactly five string slots inline; a managed
            /// array of another length does not marshal.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public string[] parameters;

            public int nParameters;
        }

        /// <summary>
        /// Every string field here is a pointer rather than an inline buffer, so the struct's size
        /// depends on pointer width.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SQMData
        {
            public int TimeToConnect;
            
            public string UserName;
            
            public string UserDomain;
            
            public string OSVersion;
            
            public string DlrVersion;
            
            public string ProfileID;
            
            public string UserID;
            
            public string LoginString;
            
            public string RasVersion;
            
            public string RasDeviceName;
            
            public string RasDeviceType;
            
            public string DestPhoneNumber;
            
            public string ModemPhone;
            
            public string ModemNegotiated;
            
            public string PopID;
            
            public string PopType;
            
            public string PopCity;
            
            public string PopRegionCode;
            
            public string PopCountryCode;
            
            public string Script;
            
            public string SoftwareComp;
            
            public string PppLcpExt;   
            
            public string ServerIp;
            
            public string ClientIp;
            
            public string BaudRate;
            
            public string DialStart;
            
            public string DialStop;

            public string ConnectionStatus;

            public string ConnectionStatusCode;
            
            public string AccProc;
            
            public string LocID;
           
            public string Language;
            
            public string SqmUsid;

            public string SessLen;

            public string DRCode;

            public string AccessType;

            /// <summary>
            /// A bool without MarshalAs is marshaled as a 4-byte integer, matching the flags in
            /// ConnectionParameters.
            /// </summary>
            public bool m_biSEELEnabled;
        }

        /// <summary>
        /// CharSet.Unicode makes each ByValTStr field a 256-character UTF-16 buffer of 512 bytes,
        /// unlike the ANSI structs above.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DialProperties
        {
            public int AreaCode;
            public int DialTonePulse;
            public int AreaCodeRule;
            public int TapiCode;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Country;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string Access;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strAreaCode;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string CallWaiting;
            
            /// <summary>
            /// I1 marshals these two flags as single bytes, unlike the 4-byte bools in
            /// ConnectionParameters, so the native struct must declare them as one-byte types.
            /// </summary>
            [MarshalAs(UnmanagedType.I1)]
            public bool SameLocation;
            
            [MarshalAs(UnmanagedType.I1)]
            public bool DisableCallWaiting;
        };

        /// <summary>
        /// Two inline 256-character ANSI buffers, 512 bytes in all, the same layout as
        /// DeviceStruct; longer values are truncated to fit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct EncryptedUserInfo
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string m_UserName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string m_Password;
        };

        #endregion structs

    }
}
