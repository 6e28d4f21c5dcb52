/*
 * Declares the native interface to NetworkAssessLib.dll: the constants and enums the library uses,
 * the structs whose field order and sizes make up its data layout, and the P/Invoke entry points.
 * NetworkAssessHandler fills these structs from its XML-mapped types and calls the entry points.
 * It calls SetConfig before AssessNetwork, or it passes the configuration with each call through
 * AssessNetworkWithConfig. Any array the structs point to is unmanaged memory that the caller
 * allocates and frees.
 */
using System;
using System.Runtime.InteropServices;

namespace sydeTix.NetworkAssess
{
    /// <summary>
    /// Holds only nested types and a constant. The nested structs share names with the XML types in
    /// NetworkAssessHandler.cs, so the handler always names these ones with the ManagedLibWrapper
    /// prefix.
    /// </summary>
    public class ManagedLibWrapper
    {
        /// <summary>
        /// DllImport loads this library by file name when one of the entry points is first called.
        /// </summary>
        private const string NetworkAssessDLL = "NetworkAssessLib.dll";

        /// <summary>
        /// Values start at -1 and count up, so NOT_AN_SYDETIX is 0 and YES_SYDETIX is 5; the order
        /// must match the native library.
        /// </summary>
        public enum CONFIDENCELEVEL
        {
            /// <summary>
            /// The handler casts these values to int, both for the confidence it returns and for
            /// the bands it sends in NetworkAssessConfidenceLevel.ConfidenceLevel.
            /// </summary>
            UNKNOWN = -1,
            NOT_AN_SYDETIX,
            UNLIKELY_SYDETIX,
            UNKNOWN_SYDETIX,
            MAYBE_SYDETIX,
            PROBABLE_SYDETIX,
            YES_SYDETIX
        };

        public enum CONNECTION_STATUS
        {
            SUCCESS_CODE = 1,
            FAILURE_CODE = 0,
        };

        public enum CONNECTION_STATUS_CODE
        {
            UNKNOWN_CODE = -1,
            INHERITED_CONNECTION = 14407,
            GIS_LOGIN_AUTH_REJECTED = 17100,
            GIS_LOCATION_NOT_GIS_CAPABLE = 17103,
            FALSE_POSITIVE_GATEWAY_DETECTED = 17105,
            EAP_AUTHENTICATION_FAILURE = 21001
        };

        public enum CRED_STATE
        {
            CRED_STATE_UNKNOWN_CODE = -1,
            CRED_VERIFY_DISABLED = 0,
            CRED_NOT_VERIFIED = 1,
            CRED_VERIFIED_WORKING = 50,
            CRED_VERIFIED_NOT_WORKING = 100
        };

        public enum RTN_STATUS
        {
            RTN_UNKNOWN_CODE = 0,
            RTN_AUTH_REJECTED = 2,
        };

        public enum HISTORY_SCORE_TYPE
        {
            HISTORY_SCORE_PFP = -2,
            HISTORY_SCORE_NEGATIVE = -1,
            HISTORY_SCORE_NONE = 0,
            HISTORY_SCORE_UNKNOWN = 1,
            HISTORY_SCORE_POSITIVE = 2,
            HISTORY_SCORE_MIX = 3
        };

        /// <summary>
        /// The fields use the default sequential layout, so their order is the native layout.
        /// ConnectionDate is a fixed 260-character inline buffer, so Marshal.SizeOf counts it and
        /// CopyToNativeArray writes it inside each element.
        /// </summary>
        public struct ConnectionHistoryParam
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string ConnectionDate;
            public int ConnectionStatus;
            public int ConnectionStatusCode;
            public int RtnStatus;
            public int CredStatus;
        };


        /// <summary>
        /// This count-and-pointer pair is filled by CopyToNativeArray. AssessNetwork frees the
        /// block after the native call returns.
        /// </summary>
        public struct ClientHistoryParams
        {
            public int ConnectionHistoryCount;
            public IntPtr ConnectionHistoryParams;
        };

        /// <summary>
        /// NetworkName is a 64-character inline buffer. WhiteList and BlackList carry 1 or 0,
        /// converted from bools by SetAssessParams.
        /// </summary>
        public struct NetworkAssessParams
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string NetworkName;
            public int DirConfidenceLevel;
            public int WhiteList;
            public int BlackList;
            public int GeocodeInfo;
            public int CredState;
            public ClientHistoryParams ClientHistory;
        };

        public struct NetworkAssessConnectionHistory
        {
            public int PositiveScore;
            public int NegativeScore;
            public int NoneScore;
            public int UnknownScore;
            public int PfpScore;
        };

        public struct NetworkAssessClientHistory
        {
            public NetworkAssessConnectionHistory ConnectionHistory;
        };

        public struct NetworkAssessScore
        {
            public int Score;
        };

        public struct NetworkAssessScoreList
        {
            public NetworkAssessScore Yes;
            public NetworkAssessScore No;
            public NetworkAssessScore None;
        };

        public struct NetworkAssessLocationInfo
        {
            public NetworkAssessScoreList NetworkAvailable;
        };

        /// <summary>
        /// Every member is a struct held by value, so the whole score tree is laid out inline with
        /// no pointers.
        /// </summary>
        public struct NetworkAssessConfigParams
        {
            public NetworkAssessScoreList WhiteList;
            public NetworkAssessScoreList BlackList;
            public NetworkAssessClientHistory ClientHistory;
            public NetworkAssessLocationInfo LocationInfo;
        };

        public struct NetworkAssessConfidenceLevel
        {
            public int MaxScore;
            public int MinScore;
            public int ConfidenceLevel;
        };

        /// <summary>
        /// Levels points to NoOfLevels contiguous NetworkAssessConfidenceLevel records.
        /// </summary>
        public struct NetworkAssessConfidenceLevels
        {
            public int NoOfLevels;
            public IntPtr Levels;
        };

        /// <summary>
        /// Enabled is marshaled as one byte (I1) instead of the four-byte Win32 BOOL used by
        /// default.
        /// </summary>
        public struct NetworkAssessConfig
        {
            [MarshalAs(UnmanagedType.I1)]
            public bool Enabled;
            public NetworkAssessConfigParams ConfigParams;
            public NetworkAssessConfidenceLevels ConfidenceLevels;
        };

        /// <summary>
        /// ConfidenceLevel is an int-backed enum, so it is read back as a four-byte integer. Data
        /// is a 260-character inline buffer.
        /// </summary>
        public struct NetworkAssessResponse
        {
            public CONFIDENCELEVEL ConfidenceLevel;
            public int Score;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string Data;
        };

        /// <summary>
        /// All entry points use Cdecl and ANSI marshaling, so string arguments and inline string
        /// buffers are converted to single-byte characters.
        /// </summary>
        public static class NativeMethods
        {
            /// <summary>
            /// The handler treats a return value of 1 as success and any other value as failure.
            /// </summary>
            [DllImport(NetworkAssessDLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int SetConfig(NetworkAssessConfig networkAssessConfig);

            /// <summary>
            /// The response is passed by ref so the library can write the confidence, score and
            /// data into it.
            /// </summary>
            [DllImport(NetworkAssessDLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int AssessNetwork(NetworkAssessParams assessParams, ref NetworkAssessResponse assessResponse);

            [DllImport(NetworkAssessDLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern int AssessNetworkWithConfig(NetworkAssessConfig networkAssessConfig, NetworkAssessParams assessParams, ref NetworkAssessResponse assessResponse);

            [DllImport(NetworkAssessDLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern void SetLogConfig(string szFolder, string szFile, string szLogTag, int logLevel);

            [DllImport(NetworkAssessDLL, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            public static extern void SetLogConfigEx();
        }
    }
}
