/*
 * Declares the managed entry points into the native TWWA.dll library through platform invoke:
 * buffer-size constants, a connect callback delegate, and one static extern method per native
 * export. No managed logic sits between a caller and the native code, so strings, StringBuilder
 * buffers, bool flags and ref structs are converted only as the attributes on each parameter
 * direct. Every export except TWWA_CancelDeviceQuery returns a TwwaReasonCodeEnum that the caller
 * has to check, because failures are not turned into exceptions. Enumerations come as First/Next
 * pairs that fill a caller-supplied struct, buffer or pointer on each call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Security;
using System.Security.Permissions;
namespace sydeTix.ManagedTWWA
{
    /// <summary>
    /// Static holder with no instance state. Nothing here records whether the library was created,
    /// which device is in use or whether a connection is up, so callers must sequence the calls
    /// themselves.
    /// </summary>
    public static class TWWAInterop
    {
 
        #region defines
        /// <summary>
        /// Same value as the Windows MAX_PATH limit, so it suits a StringBuilder capacity for path
        /// buffers.
        /// </summary>
        public const int MAX_PATH = 260;
        public const int BUFFER_32 = 32;
        /// <summary>
        /// These limits are const so they can appear in attribute arguments such as MarshalAs
        /// SizeConst, which accept only compile-time constants. Any structure laid out with them
        /// must agree with the native side, or every field after the affected buffer lands at the
        /// wrong offset.
        /// </summary>
        public const int TWWA_MAX_NETTYPES = 8;
        public const int TWWA_MAX_INFOFIELD = 64;
        public const int TWWA_MAX_NETWORKBANDS = 256;
        public const int TWWA_MAX_NETWORKBEARERS = 256;
        public const int TWWA_LEN_SIM_RANDOM_NUM = 16;
        public const int TWWA_LEN_SIM_ENCRYPT_KEY = 8;
        public const int TWWA_MAX_PORTNAME = 64;
        public const int TWWA_MAX_COUNTRYCODE = 8;
        public const int TWWA_MAX_DEVICENAME = 64;
        public const int TWWA_MAX_DEVICEPORTTYPES = 8;
        public const int TWWA_MAX_APN = 64;
        public const int TWWA_MAX_CHANGEDDEVICES = 32;
        public const int TWWA_MAX_DOMAIN = 15;
        public const int TWWA_MAX_USERNAME = 256;
        public const int TWWA_MAX_PASSWORD = 256;
        public const int TWWA_MAX_AREACODE = 10;
        public const int TWWA_MAX_CONNECTOIDNAME = 256;
        public const int TWWA_MAX_LOCALNUMBER = 128;
        public const int TWWA_MAX_SMSADDR = 32;
        public const int TWWA_MAX_SMSTIME = 32;
        public const int TWWA_MAX_SMSMSG = 160;
        public const int TWWA_MAX_BLUETOOTH_DEVICENAME = 255;
        public const int TWWA_MAX_FLAGS = 20;
        #endregion

        #region prototypes

        /// <summary>
        /// Managed shape of the callback handed to TWWA_Connect. The marshaler turns the delegate
        /// into a native function pointer, and the delegate instance must stay referenced from
        /// managed code for as long as native code may call it, or the garbage collector can
        /// reclaim it. The error text arrives as a raw IntPtr plus a U2 size rather than a
        /// marshaled string, so the handler has to read it itself, for example with the Marshal
        /// class.
        /// </summary>
        public delegate void TWWA_ConnectCallback(uint nMessage, uint nConnectError, IntPtr szConnectError, [MarshalAs(UnmanagedType.U2)]ushort cbSizeOfConnectError);

        // Library initialization
        public const string strTWWADLLMode = "TWWA.dll";
        /// <summary>
        /// TWWA.dll is located through the normal Windows DLL search the first time any of these
        /// imports is called. A missing DLL raises DllNotFoundException and a missing export raises
        /// EntryPointNotFoundException at that first call, not at startup. With CharSet.Auto,
        /// strings marshal as UTF-16 on Windows, and because ExactSpelling defaults to false the
        /// runtime also tries a W-suffixed export name.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_Create", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_Create([In] string szLogFile);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_Destroy")]
        public static extern TwwaReasonCodeEnum TWWA_Destroy();
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_Suspend")]
        public static extern TwwaReasonCodeEnum TWWA_Suspend();


        // Device control
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetFirstSupportedDevice", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetFirstSupportedDevice(ref ushort nDeviceID, [Out, MarshalAs(UnmanagedType.LPTStr)]StringBuilder strManufacturer, [Out, MarshalAs(UnmanagedType.LPTStr)]StringBuilder strModel, [In] ushort nBufferSize);
        /// <summary>
        /// Same signature as TWWA_GetFirstSupportedDevice, forming a First/Next pair. nDeviceID is
        /// by reference so native code can write the identifier back. The StringBuilders are [Out]
        /// only: the marshaler passes buffers of each builder's capacity without copying their text
        /// in, then copies the result back. Set both capacities to at least nBufferSize, because
        /// the native side is told that number, not the capacity.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetNextSupportedDevice", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetNextSupportedDevice(ref ushort nDeviceID, [Out, MarshalAs(UnmanagedType.LPTStr)]StringBuilder strManufacturer, [Out, MarshalAs(UnmanagedType.LPTStr)]StringBuilder strModel, [In] ushort nBufferSize);
        /// <summary>
        /// A string with no direction attribute is in-only. Its text is copied to native memory for
        /// the call, and any native changes are not copied back.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SetODFDatabasePath", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SetODFDatabasePath(string szODFDatabasePath);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_LoadDeviceDatabase", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_LoadDeviceDatabase(string szDatabaseFile);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_LoadConnectoidDatabase", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_LoadConnectoidDatabase(string szDatabaseFile);

        // logging functions
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SetDebugLog", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SetDebugLog([In] string szLogFileName, [In] uint nfLevel);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SetDebugLogFile", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SetDebugLogFile([In] string szLogFileName);
        /// <summary>
        /// ref uint passes a pointer to the caller's variable, so the level comes back through the
        /// argument while the return value carries the reason code.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetDebugLevel")]
        public static extern TwwaReasonCodeEnum TWWA_GetDebugLevel(ref uint nfLevel);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SetDebugLevel")]
        public static extern TwwaReasonCodeEnum TWWA_SetDebugLevel([In] uint nfLevel);


        // Device initialization
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_UseDevice")]
        public static extern TwwaReasonCodeEnum TWWA_UseDevice(UInt16 nDeviceID, [In, MarshalAs(UnmanagedType.LPTStr)] string szPortName, [In, MarshalAs(UnmanagedType.LPTStr)] string szModel = null);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_VerifyDevice")]
        public static extern TwwaReasonCodeEnum TWWA_VerifyDevice();
        /// <summary>
        /// TwwaPortStruct is passed by reference, as a pointer to a marshaled copy that is copied
        /// back after the call. The DllImport CharSet affects only string parameters and
        /// export-name lookup. Text fields inside the struct follow the struct's own layout
        /// attributes, so the CharSet difference between this import and the two port enumerators
        /// does not change them.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetCurrentPort")]
        public static extern TwwaReasonCodeEnum TWWA_GetCurrentPort(ref TwwaPortStruct Port);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetFirstPort", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetFirstPort(ref TwwaPortStruct Port);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetNextPort", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetNextPort(ref TwwaPortStruct Port);
        /// <summary>
        /// All three ref arguments are written by native code. bCharging is marshaled as one byte
        /// (U1) instead of the default four-byte Windows BOOL, so a size mismatch with the native
        /// parameter would corrupt the flag.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetSystemPower", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetSystemPower(ref UInt32 nSource, ref UInt32 nLevel, [MarshalAs(UnmanagedType.U1), In, Out] ref bool bCharging);


        // Connection management
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_CancelConnect", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_CancelConnect();
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_UpdateProfile", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_UpdateProfile(string szConnectoidName);
        /// <summary>
        /// Strings are copied in as UTF-16, and pfnCallback is converted to a function pointer. If
        /// native code calls back after TWWA_Connect returns, the delegate must be held in a field
        /// for the whole connection, because one created inline can be collected once this call
        /// returns.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_Connect", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_Connect(string szConnectoidName, string szDialNumber, string szUsername, string szPassword, string szDomain, TWWA_ConnectCallback pfnCallback);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_Connected", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_Connected();
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_Disconnect", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_Disconnect();
        /// <summary>
        /// szError has no direction attribute, so as a StringBuilder it defaults to in/out: its
        /// current text is copied to native memory and the result is copied back. Give it a
        /// capacity of at least nBufferSize. pnError receives the numeric code alongside the text.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetLastConnectError", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetLastConnectError(ref UInt32 pnError, StringBuilder szError, ushort nBufferSize);

        // Statistics
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetNetworkStatistics", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetNetworkStatistics(ref TwwaNetStatsStruct NetStats);
        /// <summary>
        /// ref copies the caller's TwwaConnStatStruct in and back out, so whatever it held before
        /// the call is also visible to native code.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetConnectionStatistics", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetConnectionStatistics(ref TwwaConnStatStruct ConnStats);

        // Connectoid management
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_AddConnectoid", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_AddConnectoid(string szConnectoid, IntPtr Connectoid);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_DeleteConnectoid", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_DeleteConnectoid(string szConnectoid);
        /// <summary>
        /// Unlike the other struct-returning calls, the connectoid functions take a raw IntPtr, and
        /// the marshaler does no conversion. The caller allocates an unmanaged block large enough
        /// for the native record, reads or writes it with Marshal methods, and frees it afterwards.
        /// The same applies to the Add, Modify, GetFirst and GetNext variants.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetConnectoid", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetConnectoid(string szConnectoid, IntPtr Connectoid);
        /// <summary>
        /// No CharSet is given, but with only an IntPtr argument that affects nothing except how
        /// the export name is looked up.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetNextConnectoid")]
        public static extern TwwaReasonCodeEnum TWWA_GetNextConnectoid(IntPtr Connectoid);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetFirstConnectoid")]
        public static extern TwwaReasonCodeEnum TWWA_GetFirstConnectoid(IntPtr Connectoid);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_ModifyConnectoid", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_ModifyConnectoid(string szConnectoid, IntPtr Connectoid);
		/// <summary>
		/// This import and TWWA_SetConnectionName each take one input string, marshaled as UTF-16
		/// under CharSet.Auto.
		/// </summary>
		[DllImport(strTWWADLLMode, EntryPoint="TWWA_SetRasPhoneBook", CharSet = CharSet.Auto)]
		public static extern TwwaReasonCodeEnum TWWA_SetRasPhoneBook([In] string szFile);
		[DllImport(strTWWADLLMode, EntryPoint="TWWA_SetConnectionName", CharSet = CharSet.Auto)]
		public static extern TwwaReasonCodeEnum TWWA_SetConnectionName([In] string szName);

        // Events
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_CancelDeviceQuery")]
        public static extern void TWWA_CancelDeviceQuery();
        /// <summary>
        /// The status structure is passed by reference, so native code can read what the caller
        /// filled in and write results back into the same variable.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_OnWMDeviceChange", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_OnWMDeviceChange(ref TwwaDeviceChangeStatusStruct pStatus);
        /// <summary>
        /// The window handle passes through as an IntPtr unchanged. The marshaler neither validates
        /// it nor keeps the window alive.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_RegisterDeviceNotification")]
        public static extern TwwaReasonCodeEnum TWWA_RegisterDeviceNotification([In] IntPtr hWnd);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_UnRegisterDeviceNotification")]
        public static extern TwwaReasonCodeEnum TWWA_UnRegisterDeviceNotification([In] IntPtr hWnd);

        // Device control
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_ATCommand", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_ATCommand([In, MarshalAs(UnmanagedType.LPTStr)] string szCommand, [Out, MarshalAs(UnmanagedType.LPTStr)] StringBuilder strResponse, [In]ushort nBufferSize);
        /// <summary>
        /// Takes no arguments and returns only a reason code. The First/Next available-network
        /// calls below share TwwaNetworkInfoStruct with TWWA_QueryNetworkInfo.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryAvailableNetworks", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryAvailableNetworks();
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetFirstAvailableNetwork", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetFirstAvailableNetwork(ref TwwaNetworkInfoStruct NetworkInfo);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetNextAvailableNetwork", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetNextAvailableNetwork(ref TwwaNetworkInfoStruct NetworkInfo);
        /// <summary>
        /// nNetworkMode is a single byte and szNetworkNumber an input string. No mode values are
        /// defined in this class.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SetNetwork", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SetNetwork([In] byte nNetworkMode, [In] string szNetworkNumber);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetBandList")]
        public static extern TwwaReasonCodeEnum TWWA_GetBandList(ref TwwaNetworkBandListStruct BandList);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SetBand")]
        public static extern TwwaReasonCodeEnum TWWA_SetBand([In] byte nBand);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetBearerList", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetBearerList(ref TwwaNetworkBearerListStruct BearerList);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_CDMAGetChannelNumber")]
        public static extern TwwaReasonCodeEnum TWWA_CDMAGetChannelNumber(ref UInt32 nChannelNumber);
        /// <summary>
        /// PrlRevision is an unsigned 16-bit output, so it ranges from 0 to 65535.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_CDMAGetPRLRevision")]
        public static extern TwwaReasonCodeEnum TWWA_CDMAGetPRLRevision(ref UInt16 PrlRevision);

        // Information functions
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetCurrentDeviceCapabilities", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetCurrentDeviceCapabilities(ref TwwaDeviceCapabilityStruct DevCapabilities);
        /// <summary>
        /// szModel is an optional C# parameter defaulting to null, and a null string marshals as a
        /// null pointer, so omitting it passes NULL. TWWA_UseDevice, TWWA_IsDeviceEmbedded,
        /// TWWA_IsDevicePresent and the four ByDeviceID queries use the same default.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetDeviceCapabilities", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetDeviceCapabilities([In] ushort nDeviceID, ref TwwaDeviceCapabilityStruct DevCapabilities, [In, MarshalAs(UnmanagedType.LPTStr)]string szModel = null);
        /// <summary>
        /// U1 makes the flag one byte. Without the attribute, a C# bool would be passed as a
        /// four-byte BOOL.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SetRadioEnabledState", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SetRadioEnabledState([In, MarshalAs(UnmanagedType.U1)] bool bEnableRadio);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetRadioEnabledState", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetRadioEnabledState([MarshalAs(UnmanagedType.U1)] ref bool bRadioEnabled);
        /// <summary>
        /// Two independent one-byte outputs, so the software and hardware radio states come back
        /// separately.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetRadioEnabledStateEx", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetRadioEnabledStateEx(
            [MarshalAs(UnmanagedType.U1)] ref bool bSWRadioEnabled,
            [MarshalAs(UnmanagedType.U1)] ref bool bHWRadioEnabled);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SetNetworkPreference", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SetNetworkPreference([In] byte nNetType);

        // Basic property query routines
        [DllImport(strTWWADLLMode, EntryPoint  = "TWWA_ScanPortForDevice", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_ScanPortForDevice([In] UInt16 nDeviceID, [In] string szPortName);
        /// <summary>
        /// Both StringBuilders are [In, Out], so their existing text is copied to native memory and
        /// the result copied back. Their capacities, not nBufferSize, decide how much memory the
        /// marshaler provides, so keep each at least nBufferSize. nDeviceID is in/out by reference.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint  = "TWWA_ScanPortForSupportedDevice", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_ScanPortForSupportedDevice(string szPortName,[In, Out] ref UInt16 nDeviceID, [In, Out] StringBuilder strManufacturer, [In, Out] StringBuilder strModel, [In]UInt16 nBufferSize);
        /// <summary>
        /// Each ref char marshals as a pointer to a single character, two bytes under CharSet.Auto
        /// on Windows, and not as a string buffer.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryDevicePower", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryDevicePower(ref char strLevel, ref char strSource);
        /// <summary>
        /// Most string queries below share this shape: an [In, Out] StringBuilder plus the size
        /// native code is told. For example, new StringBuilder(BUFFER_32) pairs with nBufferSize
        /// 32.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryHwSerialNumber", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryHwSerialNumber([In, Out] StringBuilder strBuffer, [In] ushort nBufferSize);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryIMEI", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryIMEI([In, Out] StringBuilder strBuffer, [In] ushort nBufferSize);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryManufacturer", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryManufacturer([In, Out] StringBuilder strBuffer, [In] ushort nBufferSize);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryMobileIP", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryMobileIP([MarshalAs(UnmanagedType.U1)] ref bool bSupported);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryModel", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryModel([In, Out] StringBuilder strBuffer, [In] ushort nBufferSize);
        /// <summary>
        /// The attached state comes back as a raw byte, not a marshaled bool.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryNetworkAttached", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryNetworkAttached(ref byte nAttached);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryNetworkInfo", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryNetworkInfo(ref TwwaNetworkInfoStruct TWWANetInfo);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryNetworkType", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryNetworkType(ref byte nNetworkType);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryRoamingStatus", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryRoamingStatus([MarshalAs(UnmanagedType.U1)] ref bool bRoaming);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QuerySignalLevel", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QuerySignalLevel(ref ushort nLevel, ref ushort nPercent);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QuerySignalToNoiseRatio", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QuerySignalToNoiseRatio(ref ushort nSNR);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QuerySubscriberIdentity", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QuerySubscriberIdentity([In, Out] StringBuilder strBuffer, [In] ushort nBufferSize);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QuerySubscriberNumber", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QuerySubscriberNumber([In, Out] StringBuilder strBuffer, [In] ushort nBufferSize);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QuerySwVersion", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QuerySwVersion([In, Out] StringBuilder strBuffer, [In] ushort nBufferSize);
        /// <summary>
        /// strModel has no MarshalAs, so it follows the CharSet.Auto rule, and its null default
        /// passes a null pointer.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QuerySwVersionByDeviceID", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QuerySwVersionByDeviceID([In] ushort nDeviceID,
            [In, Out] StringBuilder strBuffer, [In] ushort nBufferSize, [In] string strModel = null);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SIMGetNetworkID", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SIMGetNetworkID([In, Out] StringBuilder strBuffer, [In] ushort nBufferSize);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SIMGetStatus")]
        public static extern TwwaReasonCodeEnum TWWA_SIMGetStatus(ref byte nStatus);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SIMLockChangePassword", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SIMLockChangePassword([In] string szCurrentLockCode, [In] string szNewLockCode);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SIMLockDisable", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SIMLockDisable([In] string szLockCode);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SIMLockEnable", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SIMLockEnable([In] string szLockCode);
        /// <summary>
        /// The in/out StringBuilder has no size argument beside it, so set its capacity before the
        /// call: that capacity alone decides how much memory native code gets.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SIMLockStatus", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SIMLockStatus([In, Out] StringBuilder szLockCode, ref byte nStatus);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SIMLock", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SIMLock([In] string szLockCode);
        /// <summary>
        /// The authentication struct is passed by reference, so it is copied in and copied back
        /// after the call.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SIMSetAuthentication")]
        public static extern TwwaReasonCodeEnum TWWA_SIMSetAuthentication(ref TwwaSIMAuthenicationStruct SimAuth);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SIMUnlock", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SIMUnlock([In] string szUnlockCode);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SIMUnlockPUK", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SIMUnlockPUK([In] string szPukCode, [In] string szUnlockCode);

        // Advanced property query routines
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_DetectDevices", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_DetectDevices([In] UInt32 nPortType, [In, MarshalAs(UnmanagedType.I1)] bool bStopAtFirst, ref byte nDetectedCount);
        /// <summary>
        /// Detected devices are read through this First/Next pair, each filling a
        /// TwwaDetectedDeviceStruct by reference. TWWA_DetectDevices returns its count in a byte,
        /// so at most 255 can be reported, and it marshals bStopAtFirst as I1, which carries the
        /// same one-byte true/false encoding as U1.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetFirstDetectedDevice", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetFirstDetectedDevice(ref TwwaDetectedDeviceStruct DetectedDevice);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetNextDetectedDevice", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetNextDetectedDevice(ref TwwaDetectedDeviceStruct DetectedDevice);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SetPapChapSettings")]
        public static extern TwwaReasonCodeEnum TWWA_SetPapChapSettings(
            [In, MarshalAs(UnmanagedType.U1)] bool bEnablePap,
            [In, MarshalAs(UnmanagedType.U1)] bool bEnableChap);
        /// <summary>
        /// The RAT mode travels as a plain 32-bit int in both directions, and no enum here
        /// restricts its values.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetRatMode")]
        public static extern TwwaReasonCodeEnum TWWA_GetRatMode(ref int nRatMode);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SetRatMode", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SetRatMode([In] int nRatMode);
        /// <summary>
        /// The unlock code is a 32-bit unsigned number, not a string, so leading zeros cannot be
        /// represented.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_CDMAMslUnlock")]
        public static extern TwwaReasonCodeEnum TWWA_CDMAMslUnlock([In] UInt32 nUnlockCode);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_CDMAMslLock")]
        public static extern TwwaReasonCodeEnum TWWA_CDMAMslLock();
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_CDMAActivate")]
        public static extern TwwaReasonCodeEnum TWWA_CDMAActivate(ref TwwaActivateDeviceStruct ActivateDevice);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_CDMAIsActivated")]
        public static extern TwwaReasonCodeEnum TWWA_CDMAIsActivated([MarshalAs(UnmanagedType.U1)] ref bool bActivated);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_ResetDevice")]
        public static extern TwwaReasonCodeEnum TWWA_ResetDevice();
        /// <summary>
        /// The message count is returned in a byte, so the reported count is capped at 255.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SmsRefresh", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SmsRefresh(UInt32 nRetrieveflag, ref byte nMessageCount);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SMSGetFirst", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SMSGetFirst(ref TwwaSMSMsgStruct SMSMsg);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SMSGetNext", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SMSGetNext(ref TwwaSMSMsgStruct SMSMsg);
        /// <summary>
        /// Address and body are separate input strings. TWWA_MAX_SMSADDR and TWWA_MAX_SMSMSG are
        /// not enforced by this signature.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SMSSend", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SMSSend([In] string szAddress, [In] string szData);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SMSCapable", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SMSCapable([MarshalAs(UnmanagedType.U1)]ref bool pbMTCapable, [MarshalAs(UnmanagedType.U1)]ref bool pbMOCapable);
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_SMSDelete", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_SMSDelete([In] ushort nIndex);

        // Miscellaneous TWWA functions
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_GetResumeDelay", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_GetResumeDelay(ref int nResumeDelay);

        // New wrapper exports
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_IsDeviceEmbedded")]
        public static extern TwwaReasonCodeEnum TWWA_IsDeviceEmbedded([In] ushort nDeviceID, [MarshalAs(UnmanagedType.U1)] ref bool isEmbedded, [In, MarshalAs(UnmanagedType.LPTStr)] string szModel = null);

        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_IsProfileConfigEnabled")]
        public static extern TwwaReasonCodeEnum TWWA_IsProfileConfigEnabled([MarshalAs(UnmanagedType.U1)] ref bool IsbProfileConfigEnabled);

        /// <summary>
        /// Both the level and the extended-log switch are plain 32-bit ints, not marshaled bools.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_EnableExtendedLog", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_EnableExtendedLog([In] string szLogFile, [In] int loggingLevel, [In] int setExtendedLog);

        /// <summary>
        /// validDevice and adapterNamePassed have no MarshalAs, so both use the default four-byte
        /// Windows BOOL, unlike the one-byte U1 flags elsewhere in this class. The optional
        /// adapterNamePassed defaults to false.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_IsValidMobileBroadbandDevice")]
        public static extern TwwaReasonCodeEnum TWWA_IsValidMobileBroadbandDevice([In, MarshalAs(UnmanagedType.LPTStr)] string deviceInfo, ref bool validDevice, bool adapterNamePassed = false);

        /// <summary>
        /// All four values are signed 16-bit outputs, so negative readings can be represented.
        /// TWWA_QueryRSRPnRSSI below has the same shape, with RSRP and RSRQ in the first two slots.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryRSCPnRSSI")]
        public static extern TwwaReasonCodeEnum TWWA_QueryRSCPnRSSI(ref short nRSCP, ref short nEcio, ref short nRSSI, ref short nBER);

        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryRSRPnRSSI")]
        public static extern TwwaReasonCodeEnum TWWA_QueryRSRPnRSSI(ref short nRSRP, ref short nRSRQ, ref short nRSSI, ref short nBER);

        /// <summary>
        /// There is no output parameter, so the returned reason code is the only result. szModel
        /// follows the same optional-null convention.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_IsDevicePresent")]
        public static extern TwwaReasonCodeEnum TWWA_IsDevicePresent(
            UInt16 nDeviceID,
            [In, MarshalAs(UnmanagedType.LPTStr)] string szPortName,
            [In, MarshalAs(UnmanagedType.LPTStr)] string szModel = null);

        /// <summary>
        /// This is the only import in the class declared Cdecl; the others use the platform
        /// default. The setting governs how TWWA_RegisterCallback itself is called, not how the
        /// delegate is invoked, which follows the delegate type's own convention. Keep the delegate
        /// referenced for as long as it stays registered.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_RegisterCallback", CallingConvention = CallingConvention.Cdecl)]
        public static extern TwwaReasonCodeEnum TWWA_RegisterCallback(int nRegisterType, MBSSNotificationDelegate fpCallback);

		[DllImport(strTWWADLLMode, EntryPoint = "TWWA_SetDiagnosticLog", CharSet = CharSet.Auto)]
		public static extern TwwaReasonCodeEnum TWWA_SetDiagnosticLog([In] string szLogFileName, UInt32 nLevel);
         
        /// <summary>
        /// TWWADEVICEDRIVERS is filled through a pointer to a marshaled copy. The ByDeviceID
        /// variant below fills the same struct for a chosen device and optional model.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryDriverVersions", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryDriverVersions(ref TWWADEVICEDRIVERS DriversInfo);

        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryDriverVersionsByDeviceID", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryDriverVersionsByDeviceID(
          [In] ushort nDeviceID, ref TWWADEVICEDRIVERS DriversInfo, [In] string strModel = null);

        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryHardwareVersion", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryHardwareVersion(
          [In, Out] StringBuilder strBuffer, [In] ushort nBufferSize);

        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryHardwareVersionByDeviceID", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryHardwareVersionByDeviceID(
          [In] ushort nDeviceID, [In, Out] StringBuilder strBuffer, [In] ushort nBufferSize,
          [In] string strModel = null);

        /// <summary>
        /// The address comes back in a TWWAIPADDR struct by reference rather than as a string.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryIPAddress", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryIPAddress(ref TWWAIPADDR IPAddr);

        /// <summary>
        /// The location area code, cell ID and service type come back as signed ints, while the
        /// primary scrambling code uses UInt32.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryLocationAreaCode", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryLocationAreaCode(ref int nLaC);

        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryPrimaryScramblingCode", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryPrimaryScramblingCode(ref UInt32 nPSC);

        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryPreferredPLMNList", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryPreferredPLMNList(ref TWWAPREFPLMNLIST PLMNList);

        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryCellId", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryCellId(ref int nCellId);

        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryServiceType", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryServiceType(ref int ServiceType);

        /// <summary>
        /// Reads the IMEI of a chosen device into the in/out StringBuilder, with its size given by
        /// nBufferSize and an optional null model.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_QueryIMEIByDeviceID", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_QueryIMEIByDeviceID(
            [In, Out] UInt16 nDeviceID,
            [In, Out] StringBuilder strBuffer,
            [In]ushort nBufferSize,
            [In, MarshalAs(UnmanagedType.LPTStr)] string szModel = null); 
        #endregion

        // MEP PIN API
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_MEPUnlock", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_MEPUnlock([In] string szUnlockCode);

        /// <summary>
        /// Takes a single input code string, the same shape as TWWA_MEPUnlock above, so the two
        /// differ only in which export they call.
        /// </summary>
        [DllImport(strTWWADLLMode, EntryPoint = "TWWA_MEPUnlockPUK", CharSet = CharSet.Auto)]
        public static extern TwwaReasonCodeEnum TWWA_MEPUnlockPUK([In] string szUnlockPUKCode);

    }
}
