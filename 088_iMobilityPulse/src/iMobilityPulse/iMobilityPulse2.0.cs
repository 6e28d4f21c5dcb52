/*
 * Declares P/Invoke bindings to pulse32.dll, enums that mirror the library's numeric codes, and a
 * serializable network record. Every native call returns a PulseResult. Contexts are plain UInt32
 * handles that are passed in, and outputs come back through ref parameters. PulseRegister takes a
 * PulseDispatch callback and fills in a Version and a Context. The PulseContext calls then create,
 * open, read, write, commit, close or delete contexts under a parent handle. JunoNetwork stores
 * one network's attributes and reports whether the most recent connection-state update differed
 * from the one before it.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using sydeTix.BasicStructs;
using sydeTix;

using sydeTix.Constants;
using sydeTix.Utils;

#pragma warning disable
namespace iMobilityPulse
{
    public class iPulseWrapper
    {
        /// <summary>
        /// After Open (0), the values are 1, 2, 4 and 8, each a distinct bit. PulseRegister takes
        /// the area as UInt32, so a value must be cast before it is passed.
        /// </summary>
        public enum PulseArea
        {
            PulseAreaOpen = 0,
            PulseAreaConnectivity,
            PulseAreaSecurity,
            PulseAreaAcceleration = PulseAreaSecurity * 2,
            PulseAreaCollaboration = PulseAreaAcceleration * 2
        }
        /// <summary>
        /// Values 0 to 7 are numbered in sequence. Reserved jumps to 10000, so Dial, Properties and
        /// Help become 10001, 10002 and 10003.
        /// </summary>
        public enum PulseDispatchReason
        {
            PulseDispatchClientShutdown = 0,
            PulseDispatchEnumerate,
            PulseDispatchEnumerateEnd,
            PulseDispatchConnect,
            PulseDispatchDisconnect,
            PulseDispatchStatus,
            PulseDispatchChange,
            PulseDispatchDelete,
            PulseDispatchReserved = 10000,
            PulseDispatchDial,
            PulseDispatchProperties,
            PulseDispatchHelp
        }
        /// <summary>
        /// Every value is numbered explicitly, from 0 to 10. This keeps the codes fixed no matter
        /// how the members are ordered.
        /// </summary>
        public enum PulseResult
        {
            PulseSuccess = 0,
            PulsePending = 1,
            PulsePartial = 2,
            PulseFail = 3,
            PulseErrorInvalidParameter = 4,
            PulseErrorFault = 5,
            PulseErrorNoMemory = 6,
            PulseErrorInvalidContext = 7,
            PulseErrorIoFailure = 8,
            PulseErrorAlreadyExists = 9,
            PulseErrorLicense = 10,
        }
        public enum PulseLogLevel
        {
            Panic = 0,
            Error = 1,
            Warning = 2,
            Info = 3,
            Verbose = 4,
            Paranoid = 5
        }
        /// <summary>
        /// Each range is 100 wide, and each End shares its number with the next Begin (101, 201,
        /// 301, 401). Several names therefore map to one value, and Enum.ToString may return either
        /// name for those values. For example, GenericId through GenericName are 102 to 104, and
        /// NetworkConnection through NetworkInternet are 401 to 414.
        /// </summary>
        public enum PulseAttribute
        {
            PulseAttributeInvalid = 0,
            PulseAttributePrivateBegin = 1,
            PulseAttributePrivateEnd = 101,

            PulseAttributeGenericBegin = 101,
            PulseAttributeGenericId,
            PulseAttributeGenericContextType,
            PulseAttributeGenericName,
            PulseAttributeGenericEnd = 201,

            PulseAttributeClientBegin = 201,
            PulseAttributeClientVersion = PulseAttributeClientBegin,
            PulseAttributeClientEnd = 301,

            PulseAttributeConnectionBegin = 301,
            PulseAttributeConnectionState = PulseAttributeConnectionBegin,
            PulseAttributeConnectionStatus,
            PulseAttributeConnectionEnd = 401,

            PulseAttributeNetworkBegin = 401,
            PulseAttributeNetworkConnection = PulseAttributeNetworkBegin,
            PulseAttributeNetworkType,
            PulseAttributeNetworkAdapterGuid,
            PulseAttributeNetworkAdapterDescription,
            PulseAttributeNetworkSsid,
            PulseAttributeNetworkSignal,
            PulseAttributeNetworkState,
            PulseAttributeNetworkStatus,
            PulseAttributeNetworkPriority,
            PulseAttributeNetworkLocked,
            PulseAttributeNetworkSecure,
            PulseAttributeNetworkProvider,
            PulseAttributeNetworkPreferred,
            PulseAttributeNetworkInternet,
            PulseAttributeNetworkEnd = 501
        }

        /// <summary>
        /// The delegate uses StdCall and is marshaled to a function pointer for PulseRegister. The
        /// caller must keep the delegate instance referenced for as long as native code may invoke
        /// it, because the function pointer does not stop the garbage collector from reclaiming the
        /// delegate.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate PulseResult PulseDispatch
        (
                PulseDispatchReason Reason,
                uint Client,
                uint Context,
                IntPtr Parameters
        );

        public enum PulseNetworkState
        {
            PulseNetworkStateDisconnected = 0,
            PulseNetworkStateConnecting,
            PulseNetworkStateConnected,
            PulseNetworkStateDisconnecting,
            PulseNetworkStateError
        }
        public enum PulseNetworkType
        {
            PulseNetworkTypeUnknown = 0,
            PulseNetworkTypeWired,
            PulseNetworkTypeDialup,
            PulseNetworkTypeWireless,
            PulseNetworkTypeMobileData,
            PulseNetworkTypeWiMax,
        }
        public enum PulseContextType
        {
            PulseContextNone = 0,
            PulseContextClient,
            PulseContextVpn,
            PulseContextUac,
            PulseContextConnection,
            PulseContextNetwork
        }
        public enum PulseNetworkStatus
        {
            PulseNetworkStatusNone = 0,
            PulseNetworkStatusLinkFailure,
            PulseNetworkStatusInternetFailure,
            PulseNetworkStatusAuthFailure,
            PulseNetworkStatusCaptivePortalFailure,
            PulseNetworkStatusCertificateError,
            PulseNetworkStatusSuppressed,
            /// <summary>
            /// Values 0 to 6 come first. AutoConnect restarts the numbering at 50, so the remaining
            /// members run from 51 (CancellingConnect) to 64 (LinkDisconnecting).
            /// </summary>
            PulseNetworkStatusAutoConnect = 50,
            PulseNetworkStatusCancellingConnect,
            PulseNetworkStatusLinkSensed,
            PulseNetworkStatusLinkConnecting,
            PulseNetworkStatusLinkConnected,
            PulseNetworkStatusWaitingForKey,
            PulseNetworkStatusWaitingForCredentials,
            PulseNetworkStatusAuthenticating,
            PulseNetworkStatusReauthenticating,
            PulseNetworkStatusDetectingVenue,
            PulseNetworkStatusWaitingForUserConsent,
            PulseNetworkStatusDetectingInternet,
            PulseNetworkStatusLoggingOff,
            PulseNetworkStatusLoggedOff,
            PulseNetworkStatusLinkDisconnecting
        }
        public enum PulseNetworkInternetConnectivity
        {
            PulseNetworkInternetUnknown = 0,
            PulseNetworkInternetDetecting,
            PulseNetworkInternetNo,
            PulseNetworkInternetYes
        }

        public iPulseWrapper()
        {
        }




        /// <summary>
        /// Three byte components go in, and the combined value is written to the ref version.
        /// </summary>
        [DllImport("pulse32.dll")]
        public static extern PulseResult PulseVersionBuild(
            Byte Major,
            Byte Minor,
            Byte Release,
            ref UInt32 version);

        /// <summary>
        /// Splits a UInt32 version into three byte parts plus a 16-bit Build, writing each through
        /// a ref.
        /// </summary>
        [DllImport("pulse32.dll")]
        public static extern PulseResult PulseVersionParse(
            UInt32 Version,
            ref Byte Major,
            ref Byte Minor,
            ref Byte Release,
            ref UInt16 Build);

        /// <summary>
        /// Name is marshaled as an ANSI string. Version and Context are ref, so their current
        /// values are passed in and the native side can overwrite them.
        /// </summary>
        [DllImport("pulse32.dll")]
        public static extern PulseResult PulseRegister(
            [MarshalAs(UnmanagedType.LPStr)] string Name,
            UInt32 Area,
            PulseDispatch Routine,
            ref UInt32 Version,
            ref UInt32 Context);

        /// <summary>
        /// Takes the Context handle that PulseRegister filled in.
        /// </summary>
        [DllImport("pulse32.dll")]
        public static extern PulseResult PulseUnregister(UInt32 Context);

        /// <summary>
        /// Creates a child context of the given type under Parent and writes its handle to Context.
        /// </summary>
        [DllImport("pulse32.dll")]
        public static extern PulseResult PulseContextCreate(
            UInt32 Parent,
            PulseContextType Type,
            ref UInt32 Context
            );

        /// <summary>
        /// Id is a raw unmanaged pointer, so the caller must allocate and free the memory behind
        /// it.
        /// </summary>
        [DllImport("pulse32.dll")]
        public static extern PulseResult PulseContextOpen(
            UInt32 Parent,
            PulseContextType Type,
            IntPtr Id,
            ref UInt32 Context
            );

        /// <summary>
        /// Has no output parameter, so only the returned PulseResult comes back from this call.
        /// </summary>
        [DllImport("pulse32.dll")]
        public static extern PulseResult PulseContextEnumerate(
            UInt32 Parent,
            PulseContextType Type
            );

        [DllImport("pulse32.dll")]
        public static extern PulseResult PulseContextAttributeGetInteger(
            UInt32 Context,
            PulseAttribute Attribute,
            ref UInt32 Value
            );

        /// <summary>
        /// The marshaler allocates a native buffer sized by the StringBuilder's capacity and copies
        /// the ANSI text back into it. The builder must therefore have enough capacity before the
        /// call. Count is passed by reference so the native side can read and update it.
        /// </summary>
        [DllImport("pulse32.dll")]
        public static extern PulseResult PulseContextAttributeGetString(
            UInt32 Context,
            PulseAttribute Attribute,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder Value,
            ref UInt32 Count);

        [DllImport("pulse32.dll")]
        public static extern PulseResult PulseContextAttributeSetInteger(
            UInt32 Context,
            PulseAttribute Attribute,
            UInt32 Value);

        /// <summary>
        /// Count is passed separately from the string, so the caller supplies a value that matches
        /// it.
        /// </summary>
        [DllImport("pulse32.dll")]
        public static extern PulseResult PulseContextAttributeSetString(
            UInt32 Context,
            PulseAttribute Attribute,
            [MarshalAs(UnmanagedType.LPStr)]string Value,
            UInt32 Count);

        [DllImport("pulse32.dll")]
        public static extern PulseResult PulseContextCommit(UInt32 Context);

        [DllImport("pulse32.dll")]
        public static extern PulseResult PulseContextClose(UInt32 Context);

        [DllImport("pulse32.dll")]
        public static extern PulseResult PulseContextDelete(UInt32 Context);

        /// <summary>
        /// Value is marshaled as ANSI with a caller-supplied Count, the same way
        /// PulseContextAttributeSetString takes its string.
        /// </summary>
        [DllImport("pulse32.dll")]
        public static extern PulseResult PulseLogMessage(UInt32 Context, PulseLogLevel Level, [MarshalAs(UnmanagedType.LPStr)] String Value, UInt32 Count);




    }

    /// <summary>
    /// Binary serialization includes private and auto-property backing fields. The change-tracking
    /// state below is therefore serialized along with the public data.
    /// </summary>
    [Serializable()]
    public class JunoNetwork
    {
        /// <summary>
        /// Assigned only in the constructor, so the network identity cannot be replaced after
        /// construction.
        /// </summary>
        public readonly UniqueNetworkId UniqueNetworkId;

        public JunoNetwork(UniqueNetworkId uniqueNetworkId)
        {
            this.UniqueNetworkId = uniqueNetworkId;
        }

        /// <summary>
        /// These three are read from UniqueNetworkId on every access rather than stored, so they
        /// always reflect that object.
        /// </summary>
        public AdapterId AdapterId { get { return this.UniqueNetworkId.AdapterId; } }
        public EnumMediaType MediaType { get { return this.UniqueNetworkId.MediaType; } }
        public string NetworkName { get { return this.UniqueNetworkId.NetworkName; } }

        public string DisplayName { get; set; }
        public string Account { get; set; }
        public string NetworkIcon { get; set; }
        public UInt32 PulseNetwork { get; set; }

        public bool Is8021x { get; set; }
        public bool IsRestrictedNetwork { get; set; }
        public long SecurityType { get; set; }

        public iPulseWrapper.PulseNetworkState NetworkState { get; set; }
        public iPulseWrapper.PulseNetworkStatus NetworkStatus { get; set; }
        public iPulseWrapper.PulseNetworkInternetConnectivity InternetConnectivity { get; set; }

        public iPulseWrapper.PulseNetworkType NetworkType { get; set; }
        public uint SignalStrength { get; set; }
        public uint SignalStrengthBars { get; set; }
        public string UserMessage { get; set; }
        public string NetworkNumber { get; set; }

        public EnumProviderType NetworkProvider { get; set; }
        public string VenueDescription { get; set; }
        public string VenueId { get; set; }
        public string VenueType { get; set; }

        public UInt32 NetworkPriority { get; set; }
        public uint NetworkSecure { get; set; }
        public uint NetworkLocked { get; set; }
        public uint NetworkPreferred { get; set; }

        /// <summary>
        /// True only when the latest UpdateConnectionState call passed a value different from the
        /// previous call's. Every call overwrites it.
        /// </summary>
        internal bool HasConnectionStateUpdated { get; private set; }
        /// <summary>
        /// Starts at ConnectionState's default value. A first update that passes that default
        /// therefore reports no change.
        /// </summary>
        private ConnectionState _lastUpdateConnectionState { get; set; }
        /// <summary>
        /// UpdateConnectionState neither reads nor writes this property. It has to be set
        /// separately.
        /// </summary>
        public ConnectionState ConnectionState { get; set; }
        /// <summary>
        /// Reads the other network's public ConnectionState, not its tracked last value. Passing
        /// null throws a NullReferenceException.
        /// </summary>
        public void UpdateConnectionStateFromNetwork(JunoNetwork inNetwork)
        {
            this.UpdateConnectionState(inNetwork.ConnectionState);
        }
        public void UpdateConnectionState(ConnectionState connectionState)
        {
            // Compares against the previously recorded value, not against ConnectionState. For
            // example, starting from the default, the calls A, A, B produce the flags true, false,
            // true.
            if (_lastUpdateConnectionState != connectionState)
            {
                _lastUpdateConnectionState = connectionState;
                HasConnectionStateUpdated = true;
            }
            else
            {
                HasConnectionStateUpdated = false;
            }
        }
    }
}
#pragma warning restore
