/*
 * Request body for migrating an existing username and password, together with product, platform,
 * language, machine guid, device make and model, customer, profile and email. Being a data
 * contract of plain fields, each field name becomes its serialized key despite internal access.
 */
using System.Runtime.Serialization;

namespace sydeTix.Aca.Contracts
{
    [DataContract]
    class CredentialsMigrationRequest
    {
        [DataMember]
        internal string username;

        [DataMember]
        internal string password;

        [DataMember]
        internal string targetclass;

        [DataMember]
        internal string targetplatform;

        [DataMember]
        internal string prodname;

        [DataMember]
        internal string prodversion;

        [DataMember]
        internal string lang;

        [DataMember]
        internal string guid;

        [DataMember]
        internal string manufacturer;

        [DataMember]
        internal string model;

        [DataMember]
        internal string customer;

        [DataMember]
        internal string profile;

        [DataMember]
        internal string emailaddress;
    }
}
