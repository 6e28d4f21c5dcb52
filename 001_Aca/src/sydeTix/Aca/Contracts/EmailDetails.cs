/*
 * Pairs an email address with a list of domains, nested in MigrationResponse.
 */
using System.Runtime.Serialization;

namespace sydeTix.Aca.Contracts
{
    [DataContract]
    class EmailDetails
    {
        [DataMember]
        internal string email { get; set; }

        [DataMember]
        internal string[] domainlist { get; set; }
    }
}
