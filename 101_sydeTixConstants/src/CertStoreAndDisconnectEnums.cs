/*
 * Declares certificate store locations that serialize as named strings, and numeric disconnect
 * reason codes.
 */
using System.Runtime.Serialization;
namespace sydeTix.Constants

{
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public enum EnumCertStoreLocation
    {
        /// <summary>
        /// With a data contract serializer, the EnumMember Value is the text sent on the wire, so
        /// changing it breaks peers.
        /// </summary>
        [EnumMember(Value = "CurrentUser")]
        CurrentUser = 0
        , [EnumMember(Value = "Machine")]
        Machine
        , [EnumMember(Value = "Both")]
        Both
        , [EnumMember(Value = "SmartCard")]
        SmartCard
    };

    public enum EnumDisconnectReasonCode
    {
        UNKNOWN = 0,
        USER_DISCONNECTED = 1,
        FIREWALL_DOWN = 2,
        VPN_NOT_RUNNING = 3,
        IDLE_TIMEOUT = 4,
        CONNECTION_LIMIT = 5,
        WINDOWS_LOGOFF = 6,
        /// <summary>
        /// The explicit values leave gaps, for example 7 and 8.
        /// </summary>
        ANTIVIRUS_NOTRUNNING = 9,
        THIRDPARTY_APPLICATION_FAILURE = 10,
        DISCONNECT_ON_SUSPEND = 14,
        DISCONNECT_ON_RESUME = 15,
        DISCONNECT_ON_ETHERNET_ENFORCEMENT = 17,
        DISCONNECT_ON_USAGE_ENFORCEMENT = 18,

        DISCONNECT_ON_NETWORK_DISAPPEARANCE = -1500,
        DEFAULT_DISCONNECT_REASON = 100,

        DISCONNECT_ON_SERVICE_SHUTDOWN = 101
    };
}
