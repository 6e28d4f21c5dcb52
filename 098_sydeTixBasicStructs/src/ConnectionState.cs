/*
 * Stages a single connection can report, from link setup through IP acquisition and authentication
 * to connected, plus teardown and the terminal outcomes; each value serializes under its
 * EnumMember name.
 */
using System.Runtime.Serialization;

namespace sydeTix.BasicStructs
{
    [DataContract (Namespace = "http://sydeTix.MobilityService")]
    public enum ConnectionState
    {
        /// <summary>
        /// Disconnected is 0, so default-initialized state fields read as Disconnected. Later
        /// members are numbered in declaration order, so adding one in the middle renumbers the
        /// rest wherever numeric values are stored or compared, while serialized names stay the
        /// same.
        /// </summary>
        [EnumMember (Value="Disconnected")]
        Disconnected = 0,
        
        [EnumMember (Value="LinkConnecting")]
        LinkConnecting,

        [EnumMember (Value="WaitingForUserConsent")]
        WaitingForUserConsent,

        [EnumMember (Value="WaitingForNetworkKey")]
        WaitingForNetworkKey,

        [EnumMember (Value="LinkSensed")]
        LinkSensed,

        [EnumMember (Value="AcquiringIP")]
        AcquiringIP,

        [EnumMember (Value="LinkLocal")]
        LinkLocal,

        [EnumMember (Value="CheckingAmIOn")]
        CheckingAmIOn,

        [EnumMember (Value="LinkConnected")]
        LinkConnected,

        [EnumMember (Value="Authenticating")]
        Authenticating,

        [EnumMember (Value="Reauthenticating")]
        Reauthenticating,

        [EnumMember (Value="WaitingForCredentials")]
        WaitingForCredentials,

        [EnumMember (Value="WaitingForUserInput")]
        WaitingForUserInput,

        [EnumMember (Value="DetectingVenue")]
        DetectingVenue,

        [EnumMember (Value="Connected")]
        Connected,

        [EnumMember (Value="Disconnecting")]
        Disconnecting,

        [EnumMember (Value="LoggingOff")]
        LoggingOff,

        [EnumMember (Value="LinkDisconnecting")]
        LinkDisconnecting,

        [EnumMember (Value="LoggedOff")]
        LoggedOff,

        [EnumMember (Value="AdhocNetworkFormed")]
        AdhocNetworkFormed,

        [EnumMember (Value="Blocked")]
        Blocked,

        [EnumMember (Value="Failed")]
        Failed,

        [EnumMember (Value="Cancelled")]
        Cancelled
    }
}
