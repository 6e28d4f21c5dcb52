/*
 * Declares shared constants: enums that travel in data contracts under one XML namespace, a static
 * class of diagnostic parameter key strings, and a plain integer code enum. For each DataContract
 * enum, the EnumMember Value is the text written on the wire, so renaming a member leaves the wire
 * text unchanged, while editing a Value string changes it. The explicit integer values fix each
 * member's number, and zero is what an unset field of that type holds. Warning 1591, missing XML
 * comments on public members, is turned off for the rest of the file.
 */
#pragma warning disable 1591

namespace sydeTix.Constants
{
	using System;
	using System.Runtime.Serialization;

	#region EnumUpdateProgressState
	/// <summary>
	/// The numbers run 0 to 3 in order, so Undefined is also what an unset field of this type reads
	/// as.
	/// </summary>
	[DataContract(Namespace= "http://sydeTix.MobilityService")]
	public enum EnumUpdateProgressState
	{
		[EnumMember(Value = "Undefined")]
		Undefined	= 0,
		[EnumMember(Value = "Initializing")]
		Initializing= 1,
		[EnumMember(Value = "InProgress")]
		InProgress	= 2,
		[EnumMember(Value = "Done")]
		Done		= 3
	};
	#endregion

	#region EnumUsageDataSource
	/// <summary>
	/// Unknown is 3, not 0, so an unset field of this type reads as MBBNonRoaming rather than
	/// Unknown.
	/// </summary>
	[Serializable]
	[DataContract(Namespace = "http://sydeTix.MobilityService")]
	public enum EnumUsageDataSource
	{
		[EnumMember(Value = "MBBNonRoaming")]
		MBBNonRoaming = 0,
		[EnumMember(Value = "MBBRoaming")]
		MBBRoaming = 1,
		[EnumMember(Value = "PersonalHotspot")]
		PersonalHotspot = 2,
		[EnumMember(Value = "Unknown")]
		Unknown = 3,
		[EnumMember(Value = "WiFi")]
		WiFi = 4,
		[EnumMember(Value = "Cellular")]
		Cellular = 5,
		[EnumMember(Value = "Wifi_And_MB")]
		Wifi_And_MB = 6
	}
	#endregion

	#region EnumUsageRecordType
	[DataContract(Namespace = "http://sydeTix.MobilityService")]
	public enum EnumUsageRecordType
	{
		/// <summary>
		/// Wire strings contain spaces and differ from the member names, e.g.
		/// InitialThresholdReached serializes as "Initial Threshold Reached", so parsing the text
		/// by member name will not match it.
		/// </summary>
		[EnumMember(Value = "Initial Threshold Reached")]
		InitialThresholdReached		= 0,
		[EnumMember(Value = "Incremental Threshold Reached")]
		IncrementalThresholdReached	= 1,
		[EnumMember(Value = "Usage Limit Reached")]
		UsageLimitReached			= 2,
		[EnumMember(Value = "High Usage Threshold Reached")]
		HighUsageThresholdReached	= 3,
		[EnumMember(Value = "Blocked for Usage Limit Reached")]
		BlockedUsageLimitReached	= 4,
		[EnumMember(Value = "In Session")]
		InSession					= 5
	}
	#endregion

	#region EnumUserAcceptanceSource
	[DataContract(Namespace = "http://sydeTix.MobilityService")]
	public enum EnumUserAcceptanceSource
	{
		[EnumMember(Value = "SoftwareUpdate")]
		SoftwareUpdate = 0,
		[EnumMember(Value = "Roaming")]
		Roaming = 1,
		[EnumMember(Value = "Utility")]
		Utility = 2
	}
	#endregion

	#region EnumUserAccepted
	[DataContract(Namespace = "http://sydeTix.MobilityService")]
	public enum EnumUserAccepted
	{
		/// <summary>
		/// Wire values are lowercase, so Yes goes out as "yes"; because Yes is 0, an unset field of
		/// this type reads as Yes.
		/// </summary>
		[EnumMember(Value = "yes")]
		Yes		= 0,
		[EnumMember(Value = "no")]
		No		= 1,
		[EnumMember(Value = "postponed")]
		Postponed= 2
	};
	#endregion

	#region EnumVPNAuthType
	[Serializable]
	[DataContract(Namespace = "http://sydeTix.MobilityService")]
	public enum EnumVPNAuthType
	{
		[EnumMember(Value = "UserOptions")]
		UserOptions = 0,
		[EnumMember(Value = "Account")]
		Account = 1,
		[EnumMember(Value = "Certificate")]
		Certificate = 2
	}
	#endregion

	#region EnumVPNType
	[Serializable]
	[DataContract(Namespace = "http://sydeTix.MobilityService")]
	public enum EnumVPNType
	{
		/// <summary>
		/// None is 0, so an unset field means no VPN; the other members are numbered in
		/// alphabetical order of their names.
		/// </summary>
		[EnumMember(Value = "None")]
		None			= 0,
		[EnumMember(Value = "Aventail")]
		Aventail		= 1,
		[EnumMember(Value = "CheckPoint")]
		CheckPoint		= 2,
		[EnumMember(Value = "CiscoAnyConnect")]
		CiscoAnyConnect	= 3,
		[EnumMember(Value = "CiscoAnyConnectSSL")]
		CiscoAnyConnectSSL = 4,
		[EnumMember(Value = "CiscoIPSec")]
		CiscoIPSec      = 5,
		[EnumMember(Value = "Custom")]
		Custom			= 6,
		[EnumMember(Value = "Juniper")]
		Juniper			= 7,
		[EnumMember(Value = "JunosPulse")]
		JunosPulse		= 8,
		[EnumMember(Value = "NCP")]
		NCP				= 9,
		[EnumMember(Value = "Nortel")]
		Nortel			= 10,
		[EnumMember(Value = "SoftRemote")]
		SoftRemote		= 11
	};
	#endregion 

    #region EnumWLANInputRequestType
    /// <summary>
    /// Backed by byte, so any value cast to this type must fit in 0 to 255.
    /// </summary>
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumWlanInputRequestType : byte
    {
        [EnumMember(Value = "Unknown")]
        Unknown = 0,
        [EnumMember(Value = "GTCChallenge")]
        GTCChallenge = 1,
        [EnumMember(Value = "SmartCardPin")]
        SmartCardPin = 2,
    };
    #endregion

    #region FnDiagnosticsParam
    /// <summary>
    /// Key strings kept as const fields so callers share one spelling; const values are copied into
    /// the assemblies that use them at compile time, so changing one takes effect there only after
    /// they are rebuilt.
    /// </summary>
    public static class FHDiagnosticsParam
    {
        public const string ExtAttr1 = "extAttr1";
        public const string ExtAttr2 = "extAttr2";
        public const string ExtAttr3 = "extAttr3";
        public const string ExtAttr4 = "extAttr4";
        public const string Payload = "payload";
        public const string SSID = "ssid";
        public const string BSSID = "bssid";
        public const string Fhisconfig = "fhisconfig";
        public const string ProbeURL = "probeURL";
        public const string CaptivePageSource = "captivePageSource";
        public const string Regex = "regex";
        public const string RegexMatch = "regexMatch";
        public const string FhisActionsQueue = "fhisActionsQueue";
    }
    #endregion

    /// <summary>
    /// Unlike the enums above, this one carries no DataContract or EnumMember attributes. Members
    /// are grouped by thousands, e.g. all Gis names sit in 17000 to 17999 and all FH names in 22000
    /// to 22999.
    /// </summary>
    public enum SqmCode
    {
        Unknown = 0,

        InheritedConnection = 14407,

        GisProtocolError = 17001,
        GisSuccess = 17050,
        WrongCredentials = 17100,
        AuthenticationServerTimeout = 17102,
        LocationNotGisCapable = 17103,
        ServerDisabled = 17105,
        GatewayError = 17255,
        GisLookupFailure = 17300,
        GisAuthPollError = 17301,
        NoRedirectUrl = 17302,
        NoCaptchaPollUrl = 17303,
        UnexpectedResponseToLoginPost = 17304,
        RedirectUrlError = 17402,
        NoGisTagsFound = 17501,
        GisMaxRedirectCountExceeded = 17502,
        GisInsecureGateway = 17503,

        AssociationFailure = 19001,
        IPConfigurationFailure = 19002,
        LoginPostFailure = 19003,
        HttpError = 19103,
        AmIOnFailure = 19106,

        CaptchaFailure = 20001,
        CaptchaTimeout = 20002,
        CaptchaMaxRetry = 20003,

        EapAuthSuccess = 21050,

        FHLoginSucceeded = 22000,
        FHCaptivePageNotFoundLoginFailed = 22002,
        FHAmiOnFailed = 22005,
        FHUnknownError = 22009,
        FHLookupTimedOut = 22010,
        FHWebviewLoadFailed = 22011,
        /// <summary>
        /// From 22100 on, the FH codes come in pairs that differ by one: the x00 member's name ends
        /// in a login success and the x01 member's in a login failure, e.g. 22200 and 22201.
        /// </summary>
        FHSSIDNotFoundLoginSucceeded = 22100,
        FHSSIDNotFoundLoginFailed = 22101,
        FHRegexNotFoundLoginSucceeded = 22200,
        FHRegexNotFoundLoginFailed = 22201,
        FHActionIDNotFoundLoginSucceed = 22300,
        FHActionIDNotFoundLoginFailed = 22301,
        FHDatabaseNotAvailableLoginSucceed = 22400,
        FHDatabaseNotAvailableLoginFailed = 22401,

        GenericConnectionSuccess = 23000,
        ConnectionCancelledByUser = 23003,
        ConnectionDroppedExternally = 23004,
        ExternalAuthenticatorFailure = 23005,
        WifiNetworkLostError = 23010,
        GeneralAuthenticationFailure = 23401,
        CertificateValidationFailure = 23415,
        RemoteCertificateNotAvailable = 23416,
        RemoteCertificateNameMismatch = 23417,
        RemoteCertificateChainErrors = 23418,
        RemoteCertificateNoChain = 23419,
    }

    #region SubmitMessage.cs definitions
    /// <summary>
    /// Like the other contract enums, members carry the EnumMember attribute.
    /// </summary>
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum UserAction : byte
    {
        /// <summary>
        /// Backed by byte with Action_Unknown as 0, so an unset action reads as Action_Unknown.
        /// </summary>
        [EnumMember(Value = "Action_Unknown")]
        Action_Unknown	= 0,
        [EnumMember(Value = "Action_Response")]
        Action_Response	= 1,
        [EnumMember(Value = "Action_Cancel")]
        Action_Cancel	= 2
    }
    #endregion
}
