/*
 * Reasons a connection attempt failed, serialized by the string in each EnumMember attribute, not
 * by number.
 */
using System.Runtime.Serialization;

namespace sydeTix.BasicStructs
{
    [DataContract (Namespace = "http://sydeTix.MobilityService")]
    public enum ConnectionFailure
    {
        /// <summary>
        /// LinkFailure is value 0, so an unset non-nullable field of this type reads as
        /// LinkFailure; HotNetwork.Notifications uses a nullable field to tell "no failure" apart.
        /// </summary>
        [EnumMember (Value="LinkFailure")]
        LinkFailure = 0,

        /// <summary>
        /// Member name and wire name differ here: this value is sent as FailedToObtainIP, so code
        /// that matches serialized text must use that string.
        /// </summary>
        [EnumMember (Value="FailedToObtainIP")]
        IPConfigurationFailure,

        [EnumMember (Value="AmIOnFailure")]
        AmIOnFailure,

        [EnumMember (Value="AuthenticationFailover")]
        AuthenticationFailover,

        [EnumMember (Value="AuthenticationFailure")]
        AuthenticationFailure,

        [EnumMember (Value="ExternalAuthenticationTimeout")]
        ExternalAuthenticationTimeout,

        [EnumMember (Value="WrongCredentials")]
        WrongCredentials,

        [EnumMember (Value="EmptyCredentialsFailure")]
        EmptyCredentialsFailure,

        [EnumMember (Value="EmptyPasswordFailure")]
        EmptyPasswordFailure,

        [EnumMember (Value="CertificateFailure")]
        CertificateFailure,
        
        /// <summary>
        /// Members take implicit numbers in declaration order, so inserting a member shifts the
        /// numeric value of every later one, while their serialized names stay the same.
        /// </summary>
        [EnumMember (Value="CampusNetworkNotDefined")]
        CampusNetworkNotDefined,

        [EnumMember (Value="UnsupportedCampusNetworkCfg")]
        UnsupportedCampusNetworkCfg,

        [EnumMember (Value="CampusNetworkRootCANotFound")]
        CampusNetworkRootCANotFound,

        [EnumMember (Value="CampusNetworkRootCAInvalid")]
        CampusNetworkRootCAInvalid,

        [EnumMember (Value="CampusNetworkRootCAExpired")]
        CampusNetworkRootCAExpired,

        [EnumMember (Value="CampusNetworkRootCAOtherError")]
        CampusNetworkRootCAOtherError,

        [EnumMember (Value="EmptySqmIdentityFailure")]
        EmptySqmIdentityFailure,

        [EnumMember (Value="CampusNetworkAuthenticationTimeout")]
        CampusNetworkAuthenticationTimeout,

        [EnumMember(Value = "CampusHotFixKB958071NotFound")]
        CampusHotFixKB958071NotFound,

        [EnumMember(Value = "CampusConnectionNotSupportedInCBL")]
        CampusConnectionNotSupportedInCBL
    }
}
