/*
 * Defines the enumerations shared by venue discovery: the opcode kinds, the resource kinds, and
 * the status codes returned throughout. The EnumMember values set the text form used by
 * data-contract serialization. Each one equals its member name except RESOURCE_TYPE.UNKNOWN, which
 * is written as "Unknown".
 */
using System.Runtime.Serialization;

namespace sydeTix.Shared.VenueDiscovery 
{
    /// <summary>
    /// Values count up from GATEWAY = 0, so SSID is 12; inserting a member shifts the numeric value
    /// of every later one.
    /// </summary>
    public enum OPCODE_TYPE
    {
        [EnumMember(Value = "GATEWAY")]
        GATEWAY=0,
        [EnumMember(Value = "DHCPSERVER")]
        DHCPSERVER,
        [EnumMember(Value = "NETWORKDEVICE")]
        NETWORKDEVICE,
        [EnumMember(Value = "DNS")]
        DNS,
        [EnumMember(Value = "HOST")]
        HOST,
        [EnumMember(Value = "DOMAIN")]
        DOMAIN,
        [EnumMember(Value = "PRINTER")]
        PRINTER,
        [EnumMember(Value = "URL")]
        URL,
        [EnumMember(Value = "NETWORKDRIVE")]
        NETWORKDRIVE,
        [EnumMember(Value = "VIRTUALADAPTER")]
        VIRTUALADAPTER,
        [EnumMember(Value = "REGISTRYENTRY")]
        REGISTRYENTRY,
        [EnumMember(Value = "IPRANGE")]
        IPRANGE,
        [EnumMember(Value = "SSID")]
        SSID,
    }

    /// <summary>
    /// The two enums agree only in part: here GATEWAY is 1 while OPCODE_TYPE.GATEWAY is 0, and
    /// VIRTUALADAPTERS and REGISTRY differ from VIRTUALADAPTER and REGISTRYENTRY. They cannot be
    /// converted by number or by name.
    /// </summary>
    public enum RESOURCE_TYPE
    {
        [EnumMember(Value = "Unknown")]
        UNKNOWN = 0,
        [EnumMember(Value = "GATEWAY")]
        GATEWAY,
        [EnumMember(Value = "DNS")]
        DNS,
        [EnumMember(Value = "DNSHOST")]
        DNSHOST,
        [EnumMember(Value = "DHCP")]
        DHCP,
        [EnumMember(Value = "PRINTER")]
        PRINTER,
        [EnumMember(Value = "NAT")]
        NAT,
        [EnumMember(Value = "NETWORKDEVICE")]
        NETWORKDEVICE,
        [EnumMember(Value = "NETWORKDRIVE")]
        NETWORKDRIVE,
        [EnumMember(Value = "DOMAIN")]
        DOMAIN,
        [EnumMember(Value = "URL")]
        URL,
        [EnumMember(Value = "VIRTUALADAPTERS")]
        VIRTUALADAPTERS,
        [EnumMember(Value = "REGISTRY")]
        REGISTRY,
        [EnumMember(Value = "ASSIGNEDIP")]
        ASSIGNEDIP,
        [EnumMember(Value = "CONNECTEDNETWORK")]
        CONNECTEDNETWORK,
    }

    public enum VENUE_DISCOVERY_RETURN_CODES
    {
        /// <summary>
        /// FAILED is 0, so an unset or default value reads as FAILED. Every check in this code
        /// treats SUCCEEDED alone as success.
        /// </summary>
        FAILED,
        SUCCEEDED,
        ERROR_NULL_OR_INVALID_INPUT_DATA,
        ERROR_UNSUPPORTED_OVERLOADED_METHOD,
        ERROR_INVALID_RESOURCE_ID,
        ERROR_INVALID_CONDITION_ID,
        ERROR_INVALID_CONDITION_SCORE,
        ERROR_INVALID_RULE_ID,
        ERROR_INVALID_PASS_SCORE,
        ERROR_INVALID_DATA_SOURCE,
        ERROR_INVALID_DATA_NODE,
        ERROR_INVALID_OPCODE,
        ERROR_NO_CONDITION_DATA_FOR_RULES,
        ERROR_UNKNOWN_VENUE_TYPE,
        ERROR_UNKNOWN_VENUE_ID,
        ERROR_NO_RULE_FOR_ADAPTER,
        ERROR_NO_DATA_FOR_ADAPTERS,
        ERROR_RESOURCES_NOT_SPECIFIED,
        ERROR_DATASOURCE_UNAVAILABLE,
        ERROR_INITIALIZATION_NOT_DONE,
        ERROR_NO_DATA_FOR_RESOURCE
    }
}
