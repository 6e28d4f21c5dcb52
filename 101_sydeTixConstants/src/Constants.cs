/*
 * Defines the enumerations that name states, event kinds, error codes and option choices. Most of
 * the enums carry a DataContract with one shared contract namespace, and each of their members has
 * an EnumMember Value. DataContractSerializer writes and reads that Value string rather than the
 * number. Changing a Value therefore breaks any peer still using the old text, while renaming only
 * the C# member does not. Five enums carry no contract attributes at all. An enum field that is
 * never assigned holds 0, so the member given 0 in each enum is what such a field reads as.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.Constants
{
    /// <summary>
    /// The values are distinct powers of two (1, 2 and 4), so they can be OR-ed into one mask and
    /// tested with AND. For example, REGULAR | ODF is 5, and 5 &amp; ODF is 4, which is non-zero.
    /// The enum has no Flags attribute, so ToString on a combined value such as 5 prints the number
    /// rather than member names. It has no data contract attributes either.
    /// </summary>
    public enum EnumIntergrationType
    {
        /// <summary>
        /// A new member has to take the next free bit, 0x00000008, so that masks built from the
        /// existing members stay unambiguous.
        /// </summary>
        MB_INTEGRATION_REGULAR = 0x00000001,
        MB_INTEGRATION_GENERIC_WIN7 = 0x00000002,
        MB_INTEGRATION_ODF = 0x00000004
    }

    /// <summary>
    /// Mediahandler State
    /// </summary>
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumMediaHandlerState
    {
        /// <summary>
        /// NotSupported sits at -1, below the lifecycle values 0 to 4, so a field that is never set
        /// reads as UnInitialized, not NotSupported. The numbers differ from EnumServiceStatus for
        /// similar names: Initialized is 3 here and 2 there. Values must therefore not be cast
        /// between the two enums by number.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "NotSupported")]
        NotSupported = -1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "UnInitialized")]
        UnInitialized = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "UnInitializing")]
        UnInitializing = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Initializing")]
        Initializing = 2,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Initialized")]
        Initialized = 3,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Failed")]
        Failed = 4,
    };

    /// <summary>
    /// The C# names differ from their wire strings. InputParamInvalid travels as INVALID_INPUT and
    /// UserPromptNeeded as USER_PROMPT_REQUIRED_ERROR, so a peer matching on text must use the
    /// Value strings. Success is 1 and UnknownError is 0, so a zero-initialized result reads as an
    /// error rather than a success.
    /// </summary>
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumTokenError
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "UNKNOWN_ERROR")]
        UnknownError = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "SUCCESS")]
        Success = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "INVALID_INPUT")]
        InputParamInvalid = 2,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "PIN_UNSPECIFIED_ERROR")]
        PinUnspecified = 3,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "TOKEN_PROVIDER_UNAVAILABLE_ERROR")]
        TokenProviderUnavailable = 4,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "TOKEN_PROVIDER_INIT_ERROR")]
        TokenProviderInitError = 5,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "SERVER_CHALLENGE_UNRESOLVED_ERROR")]
        ServerChallengeUnresolved = 6,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "SAVE_PIN")]
        SavePin = 7,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "USER_PROMPT_REQUIRED_ERROR")]
        UserPromptNeeded = 8,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "NO_TOKEN_ACCOUNTS")]
        NoTokenAccounts = 9,
    };

   
    /// <summary>
    /// Undefined at 0 is the default, so a notification whose code is never set is neither Info nor
    /// Error.
    /// </summary>
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumUpdateNotificationCode
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Undefined")]
        Undefined = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Info")]
        Info = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Error")]
        Error = 2,
    };
    
    
    /// <summary>
    /// Each wire string equals its member name, so the XML carries text such as WiFi or DSL. The
    /// numbers 0 to 7 are contiguous, with Undefined as the default. A medium added at the end
    /// would take 8. It also needs its own EnumMember attribute, because a member without one is
    /// not part of the data contract and cannot be serialized.
    /// </summary>
    [Serializable()]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumMediaType
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Undefined")]
        Undefined = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Virtual")]
        Virtual = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "WiFi")]
        WiFi = 2,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Ethernet")]
        Ethernet = 3,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "MobileData")]
        MobileData = 4,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Dial")]
        Dial = 5,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "WiMax")]
        WiMax = 6,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "DSL")]
        DSL = 7
    };

    /// <summary>
    /// Plain enum with no contract attributes; Personal at 0 is what an unset field holds.
    /// </summary>
    public enum EnumNetworkProfileType
    {
        Personal = 0,
        CampusProfile = 1
    }

    

    /// <summary>
    /// Unknown at 0 is the default. The scan ranges take 1 to 3 with no Flags attribute, yet
    /// HomeNetworks | PreferredNetworks (1 | 2) equals 3, which is AllNetworks. A combined value
    /// therefore cannot be told apart from the AllNetworks member.
    /// </summary>
    [Serializable()]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumMBNetworkScanType
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Unknown")]
        Unknown = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "HomeNetworks")]
        HomeNetworks = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "PreferredNetworks")]
        PreferredNetworks = 2,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "AllNetworks")]
        AllNetworks = 3
    };

    /// <summary>
    /// Undefined at 0 is the default. ScanInProgress, NetworksFound and NetworksNotFound take 1 to
    /// 3 as plain values, so a field holds exactly one of these states at a time.
    /// </summary>
    [Serializable()]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumNetworkState
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Undefined")]
        Undefined = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ScanInProgress")]
        ScanInProgress = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "NetworksFound")]
        NetworksFound = 2,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "NetworksNotFound")]
        NetworksNotFound = 3
    };

    /// <summary>
    /// Any at 3 is its own member. Infrastructure | Independent (1 | 2) also gives 3, but the enum
    /// has no Flags attribute, so Any is meant as a named value rather than a combination of bits.
    /// </summary>
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumNetworkMode
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Undefined")]
        Undefined = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Infrastructure")]
        Infrastructure = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Independent")]
        Independent = 2,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Any")]
        Any = 3
    };

    /// <summary>
    /// Only the first member has an explicit number, 100, and every later member takes the previous
    /// value plus one. Connecting is therefore 101, Connected 104, ScanComplete 116, and the last
    /// member, RoamingEnd, 124. Inserting a member anywhere but the end shifts the number of every
    /// member after it. That changes any value stored or passed as an integer, though the
    /// EnumMember wire strings stay the same. No member is 0, so a field left at its default
    /// matches none of them.
    /// </summary>
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumNetworkEventType
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Default_Start")]
        sydeTix_Default_Start = 100,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_Connecting")]
        sydeTix_Media_Connecting,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_AcquiringIP")]
        sydeTix_Media_AcquiringIP,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_LinkLocal")]
        sydeTix_Media_LinkLocal,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_Connected")]
        sydeTix_Media_Connected,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_ConnectionFail")]
        sydeTix_Media_ConnectionFail,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_Disconnecting")]
        sydeTix_Media_Disconnecting,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_Disconnected")]
        sydeTix_Media_Disconnected,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_DisconnectionFail")]
        sydeTix_Media_DisconnectionFail,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_Authenticating")]
        sydeTix_Media_Authenticating,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_Authenticated")]
        sydeTix_Media_Authenticated,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_AuthenticationFail")]
        sydeTix_Media_AuthenticationFail,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_NetworkAvailable")]
        sydeTix_Media_NetworkAvailable,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_NetworkNotAvailable")]
        sydeTix_Media_NetworkNotAvailable,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_Scanfail")]
        sydeTix_Media_Scanfail,
        /// <summary>
        /// The single device-level event sits at 115, between the scan failure event (114) and the
        /// scan complete event (116).
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Device_RadioStateChange")]
        sydeTix_Device_RadioStateChange,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_ScanComplete")]
        sydeTix_Media_ScanComplete,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_NbScanComplete")]
        sydeTix_Media_NbScanComplete,
        /// <summary>
        /// The four campus network events take 118 to 121 in declaration order.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_CampusNetwork_AuthFailure_Event")]
        sydeTix_Media_CampusNetwork_AuthFailure_Event,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_CampusNetwork_WrongCredential_Event")]
        sydeTix_Media_CampusNetwork_WrongCredential_Event,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_CampusNetwork_ConnectionFailure_Event")]
        sydeTix_Media_CampusNetwork_ConnectionFailure_Event,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_CampusNetwork_Input_Req_Event")]
        sydeTix_Media_CampusNetwork_Input_Req_Event,
        /// <summary>
        /// The three Wi-Fi events take 122 to 124; 124 is the largest value in the enum.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_WiFi_ProfileChange_Event")]
        sydeTix_Media_WiFi_ProfileChange_Event,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_WiFi_AdhocNetworkFormed_Event")]
        sydeTix_Media_WiFi_AdhocNetworkFormed_Event,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "sydeTix_Media_WiFi_RoamingEnd_Event")]
        sydeTix_Media_WiFi_RoamingEnd_Event
    };

    /// <summary>
    /// Undefined at 0 keeps an unread radio state apart from On (1) and Off (2), so a default field
    /// is never mistaken for Off.
    /// </summary>
    [Serializable()]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumRadioState
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Undefined")]
        Undefined = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "On")]
        On = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Off")]
        Off = 2
    }

    /// <summary>
    /// Here the first real choice, Local, is 0, so an unset field reads as Local rather than as an
    /// undefined value. The wire strings match the member names exactly, for example RADIUSLDAP.
    /// </summary>
    [Serializable()]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumNortelVPNAuthType
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Local")]
        Local = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ConnectionProfile")]
        ConnectionProfile = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "RADIUSLDAP")]
        RADIUSLDAP = 2
    }

    /// <summary>
    /// Holds a single member at 0 and carries no contract attributes, so its default value and its
    /// only named value are the same.
    /// </summary>
    public enum EnumFlagPurpose
    {
        MB_FLAG_INTEGRATION = 0,
    };

    /// <summary>
    /// Disconnected is 0, so a stop reason that is never set reads as Disconnected, not as Exit or
    /// Reload.
    /// </summary>
    [Serializable()]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumPolicyStopReason
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Disconnected")]
        Disconnected = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Exit")]
        Exit = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Reload")]
        Reload = 2
    }


    /// <summary>
    /// UNKNOWN at 0 is the default; the wire strings are upper case and match the member names
    /// exactly.
    /// </summary>
    [Serializable()]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumProviderType
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "UNKNOWN")]
        UNKNOWN = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "PARTNER")]
        PARTNER = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "CUSTOMER")]
        CUSTOMER = 2,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "PERSONAL")]
        PERSONAL = 3,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "SYDETIX")]
        SYDETIX = 4
    }

    /// <summary>
    /// Plain enum without contract attributes; Admin at 0 is the store an unset field reads as.
    /// </summary>
    public enum EnumNtwkProfStore
    {
        Admin = 0,
        User = 1
    }

    

    /// <summary>
    /// Undefined is -1, not 0, so the default of an unset field is the disable value at 0. Only an
    /// explicit assignment of Undefined marks the setting as unknown.
    /// </summary>
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumISEELParams
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Undefined")]
        Undefined = -1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "DisableiSEEL")]
        DisableiSEEL = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "EnableiSEEL")]
        EnableiSEEL = 1
    }


   

    

    /// <summary>
    /// Notification is 0 and therefore the default; Confirmation has to be assigned explicitly.
    /// </summary>
    [Serializable()]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumMessageType
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Notification")]
        Notification = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Confirmation")]
        Confirmation = 1
    }


    /// <summary>
    /// The lifecycle runs UnKnown 0, Initializing 1, Initialized 2, UnIntializing 3 and
    /// UnInitialized 4. These numbers do not match EnumMediaHandlerState for similar names, so
    /// conversion between the two has to go by name or by an explicit mapping, not by casting the
    /// integer. The wire string for 3 is exactly the member name, UnIntializing, and a peer has to
    /// send that text.
    /// </summary>
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumServiceStatus
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "UnKnown")]
        UnKnown = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Initializing")]
        Initializing = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Initialized")]
        Initialized = 2,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "UnIntializing")]
        UnIntializing = 3,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "UnInitialized")]
        UnInitialized = 4
    }

    /// <summary>
    /// ActivationInProgress is 0, so an unset progress field reads as in progress; the three
    /// failure outcomes follow as 1 to 3.
    /// </summary>
    [Serializable()]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumProvisionProgress
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ActivationInProgress")]
        ActivationInProgress = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ServerNotReachable")]
        ServerNotReachable = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "TokenActivationFailed")]
        TokenActivationFailed = 2,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Error")]
        Error = 3
    };

    /// <summary>
    /// None at 0 is the default; SoftToken is 1 and HardToken is 2.
    /// </summary>
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumTokenType
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "None")]
        None = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "SoftToken")]
        SoftToken = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "HardToken")]
        HardToken = 2
    };



    /// <summary>
    /// Success is 0 here, whereas EnumErrorCode and EnumMBReturnCodes put ERROR_FAIL at 0 and
    /// ERROR_SUCCESS at 1. A test such as value == 0 means success only for this enum, so results
    /// from these enums cannot be compared or cast by number.
    /// </summary>
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumSCError
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Success")]
        Success = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Failed")]
        Failed = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "AccessDenied")]
        AccessDenied = 2,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "DisabledByPolicy")]
        DisabledByPolicy = 3,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "NoProfileCreated")]
        NoProfileCreated = 4
    }

    /// <summary>
    /// No contract attributes. The seven states run 0 to 6 in the order Starting, Started,
    /// Suspending, Suspended, Resuming, Stopping, Stopped, with Starting as the default of an unset
    /// field.
    /// </summary>
    public enum EnumServiceInternalState
    {
        Starting = 0,
        Started = 1,
        Suspending = 2,
        Suspended = 3,
        Resuming = 4,
        Stopping = 5,
        Stopped = 6
    }

    /// <summary>
    /// No member has an explicit number, so they take their positions in declaration order:
    /// Undefined 0, SERVICE_STOPPED 1, SERVICE_STARTED 2. Reordering the members would change these
    /// numbers but not the wire strings.
    /// </summary>
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumServiceEvent
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Undefined")]
        Undefined,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "SERVICE_STOPPED")]
        SERVICE_STOPPED,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "SERVICE_STARTED")]
        SERVICE_STARTED,
    }

    /// <summary>
    /// Automatic is 0 and therefore what an unset scan mode reads as.
    /// </summary>
    [Serializable()]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumMBNetworkScanMode
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Automatic")]
        Automatic = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Manual")]
        Manual = 1
    }

    /// <summary>
    /// Unknown is 0, then Home 1 through Roaming 4. These are plain values, not bits, so each field
    /// holds one roaming type.
    /// </summary>
    [Serializable()]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumMBNetworkRoamingType
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Unknown")]
        Unknown = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Home")]
        Home = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "HomeEquivalent")]
        HomeEquivalent = 2,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "PreferredRoaming")]
        PreferredRoaming = 3,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Roaming")]
        Roaming = 4
    }

    /// <summary>
    /// ERROR_FAIL is 0 and ERROR_SUCCESS is 1, the reverse of the platform convention where
    /// ERROR_SUCCESS is 0. A raw native return code therefore cannot be cast into this enum, since
    /// a native 0 would read as ERROR_FAIL. The first two values match EnumErrorCode, but from 2
    /// onward the same number means different things in the two enums.
    /// </summary>
    [Serializable()]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumMBReturnCodes
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_FAIL")]
        ERROR_FAIL = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_SUCCESS")]
        ERROR_SUCCESS = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_RESTRICTED_BY_POLICY")]
        ERROR_RESTRICTED_BY_POLICY = 2,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_UNSUPPORTED_BY_DEVICE")]
        ERROR_UNSUPPORTED_BY_DEVICE = 3,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_NO_ACTIVE_DEVICE")]
        ERROR_NO_ACTIVE_DEVICE = 4,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_AUTH_DETAILS_REQUIRED")]
        ERROR_AUTH_DETAILS_REQUIRED = 5
    }

    /// <summary>
    /// Required is 0, so a field requirement that is never set reads as Required rather than
    /// Notrequired or Notsupported.
    /// </summary>
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumMBField
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Required")]
        Required = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Notrequired")]
        Notrequired = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Notsupported")]
        Notsupported = 2
    }

    /// <summary>
    /// None at 0 is the default; PAP is 1 and CHAP is 2.
    /// </summary>
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumMBAuthType
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "None")]
        None = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "PAP")]
        PAP = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "CHAP")]
        CHAP = 2
    }

    /// <summary>
    /// Ipv4_Ipv6_Both at 4 is a member of its own. OR-ing IP (1) with IPV6 (3) would give 3, not 4,
    /// so the combined type cannot be built from the other two.
    /// </summary>
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumMBPDPType
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "UNKNOWN")]
        UNKNOWN = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "IP")]
        IP = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "PPP")]
        PPP = 2,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "IPV6")]
        IPV6 = 3,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Ipv4_Ipv6_Both")]
        Ipv4_Ipv6_Both = 4
    }

    /// <summary>
    /// Undefined is -1 and Unknown is 0, so a field that is never assigned reads as Unknown, while
    /// Undefined has to be set on purpose. The values run contiguously from -1 to 20 with no gaps.
    /// </summary>
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumSIMState
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Undefined")]
        Undefined = -1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Unknown")]
        Unknown = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "NoSIM")]
        NoSIM = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Unlocked")]
        Unlocked = 2,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Locked")]
        Locked = 3,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "PukRequired")]
        PukRequired = 4,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Puk2Required")]
        Puk2Required = 5,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "NetworkReject")]
        NetworkReject = 6,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "SimRemoved")]
        SimRemoved = 7,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "PHNETLocked")]
        PHNETLocked = 8,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "PHNETPuked")]
        PHNETPuked = 9,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "CustomPinRequired")]
        CustomPinRequired = 10,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "Pin2Required")]
        Pin2Required = 11,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "DeviceSIMPinRequired")]
        DeviceSIMPinRequired = 12,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "DeviceFirstSIMPinRequired")]
        DeviceFirstSIMPinRequired = 13,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "NetworkPinRequired")]
        NetworkPinRequired = 14,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "NetworkSubsetPinRequired")]
        NetworkSubsetPinRequired = 15,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "SvcProviderPinRequired")]
        SvcProviderPinRequired = 16,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "CorporatePinRequired")]
        CorporatePinRequired = 17,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "SubsidyPinRequired")]
        SubsidyPinRequired = 18,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "UnHandledSIMState")]
        UnHandledSIMState = 19,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "KnownUnHandledSIMState")]
        KnownUnHandledSIMState = 20
    }

    /// <summary>
    /// The member names are upper case but the wire strings are not: ALL travels as All and NEW as
    /// New, so a peer parsing the text must use those strings. ALL at 0 is the default.
    /// </summary>
    [Serializable()]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumSMSRetrieveType
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "All")]
        ALL = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "New")]
        NEW = 1
    }

    /// <summary>
    /// None is 1, not 0. An unset field therefore reads as WindowsORDeviceUsername, and None has to
    /// be assigned explicitly.
    /// </summary>
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumSQMUsernameAlternates
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "WindowsORDeviceUsername")]
        WindowsORDeviceUsername = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "None")]
        None = 1
    }

    /// <summary>
    /// The codes sit in numbered bands with gaps: 0 and 1 for fail and success, 2 to 13 for Wi-Fi,
    /// Ethernet and adapter errors, 100 to 109 for campus errors, 200 to 205 for import and export,
    /// 400 for scanning, and 500 to 506 for the network profile store. Because of the gaps, not
    /// every number in a range is a member; Enum.IsDefined is false for 14 or 110, for example.
    /// ERROR_FAIL at 0 is the default, so an unset result reads as a failure.
    /// </summary>
    [Serializable()]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumErrorCode
    {
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_FAIL")]
        ERROR_FAIL = 0,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_SUCCESS")]
        ERROR_SUCCESS = 1,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_WIFI_PROFILE_NOT_AVAILABLE")]
        ERROR_WIFI_PROFILE_NOT_AVAILABLE = 2,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_WIFI_DEVICE_EMPTY")]
        ERROR_WIFI_DEVICE_EMPTY = 3,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_WIFI_DONTSEND_EVENT")]
        ERROR_WIFI_DONTSEND_EVENT = 4,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_WIFI_SETTING_PROFILE")]
        ERROR_WIFI_SETTING_PROFILE = 5,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_WIFI_BAD_PROFILE")]
        ERROR_WIFI_BAD_PROFILE = 6,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_WIFI_NETWORK_NOTAVAILABLE")]
        ERROR_WIFI_NETWORK_NOTAVAILABLE = 7,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_WIFI_DEVICE_NOT_EXIST")]
        ERROR_WIFI_DEVICE_NOT_EXIST = 8,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_ENET_DEVICE_EMPTY")]
        ERROR_ENET_DEVICE_EMPTY = 9,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_ENET_DONTSEND_EVENT")]
        ERROR_ENET_DONTSEND_EVENT = 10,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_ENET_NETWORK_NOTAVAILABLE")]
        ERROR_ENET_NETWORK_NOTAVAILABLE = 11,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_ENET_ADAPTER_NOT_ATTACHED")]
        ERROR_ENET_ADAPTER_NOT_ATTACHED = 12,
        /// <summary>
        /// Carries no WIFI or ENET prefix and closes the band that starts at 2; the next member
        /// jumps to 100.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_ADAPTER_NOT_LINKEDUP")]
        ERROR_ADAPTER_NOT_LINKEDUP = 13,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_CAMPUS_PROFILE_NOT_AVAILABLE")]
        ERROR_CAMPUS_PROFILE_NOT_AVAILABLE = 100,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_CAMPUS_WRONG_OR_MISSING_CREDENTIALS")]
        ERROR_CAMPUS_WRONG_OR_MISSING_CREDENTIALS = 101,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_CAMPUS_NO_TRUSTED_CA_FOUND")]
        ERROR_CAMPUS_NO_TRUSTED_CA_FOUND = 102,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_BAD_CAMPUS_PROFILE")]
        ERROR_BAD_CAMPUS_PROFILE = 103,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED")]
        ERROR_CAMPUS_USER_PROFILE_NOT_REQUIRED = 104,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_CAMPUS_MACHINE_CERT_NOT_FOUND")]
        ERROR_CAMPUS_MACHINE_CERT_NOT_FOUND = 105,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_CAMPUS_USER_CERT_NOT_FOUND")]
        ERROR_CAMPUS_USER_CERT_NOT_FOUND = 106,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_UNSUPPORTED_CAMPUS_IDENTITY")]
        ERROR_UNSUPPORTED_CAMPUS_IDENTITY = 107,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_CAMPUS_HOTFIX_KB958071_NOT_FOUND")]
        ERROR_CAMPUS_HOTFIX_KB958071_NOT_FOUND = 108,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_CAMPUS_CONNECTION_NOT_SUPPORTED_IN_CBL")]
        ERROR_CAMPUS_CONNECTION_NOT_SUPPORTED_IN_CBL = 109,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_IMPORT_EXPORT_DISABLED_BY_POLICY")]
        ERROR_IMPORT_EXPORT_DISABLED_BY_POLICY = 200,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_IMPORT_FILE_DOES_NOT_EXIST")]
        ERROR_IMPORT_FILE_DOES_NOT_EXIST = 201,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_IMPORT_FILE_CORRUPTED")]
        ERROR_IMPORT_FILE_CORRUPTED = 202,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_IMPORT_EXPORT_INVALID_FILE_EXTENSION")]
        ERROR_IMPORT_EXPORT_INVALID_FILE_EXTENSION = 203,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_NO_PROFILE_TO_EXPORT")]
        ERROR_NO_PROFILE_TO_EXPORT = 204,
        /// <summary>
        /// Its value, 205, differs from ERROR_SUCCESS, so any check that treats every value other
        /// than ERROR_SUCCESS as failure also counts a partial import as failure.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_IMPORT_PARTIAL_SUCCESS")]
        ERROR_IMPORT_PARTIAL_SUCCESS = 205,
        /// <summary>
        /// The scanning band has this single member at 400, and 206 to 399 are unused.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_CANNOT_SCAN_AT_THIS_TIME")]
        ERROR_CANNOT_SCAN_AT_THIS_TIME = 400,
        /// <summary>
        /// The network profile store band starts here at 500 and runs contiguously to 506.
        /// </summary>
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_NTWKPROF_STORE_NOT_INITIALIZED")]
        ERROR_NTWKPROF_STORE_NOT_INITIALIZED = 500,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_NTWKPROF_ALREADY_EXISTS")]
        ERROR_NTWKPROF_ALREADY_EXISTS = 501,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_NTWKPROF_NOT_FOUND")]
        ERROR_NTWKPROF_NOT_FOUND = 502,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_NTWKPROF_IN_USE")]
        ERROR_NTWKPROF_IN_USE = 503,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_NTWKPROF_RULE_ALREADY_EXISTS")]
        ERROR_NTWKPROF_RULE_ALREADY_EXISTS = 504,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_NTWKPROF_RULE_NOT_FOUND")]
        ERROR_NTWKPROF_RULE_NOT_FOUND = 505,
        [System.Runtime.Serialization.EnumMemberAttribute(Value = "ERROR_NTWKPROF_BAD_RULE")]
        ERROR_NTWKPROF_BAD_RULE = 506
    }
}
