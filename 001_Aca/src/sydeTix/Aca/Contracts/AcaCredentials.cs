/*
 * Holds one credential set, with type, username, password, domain, prefix and activation email, as
 * a data contract that MigrationResponse carries; each property is serialized under its own
 * lowercase name.
 */
using System.Runtime.Serialization;

namespace sydeTix.Aca.Contracts
{
    [DataContract]
    class AcaCredentials
    {
        [DataMember]
        internal string credtype { get; set; }

        [DataMember]
        internal string username { get; set; }

        [DataMember]
        internal string password { get; set; }

        [DataMember]
        internal string domain { get; set; }

        [DataMember]
        internal string prefix { get; set; }

        [DataMember]
        internal string activationemail { get; set; }
    }
}
