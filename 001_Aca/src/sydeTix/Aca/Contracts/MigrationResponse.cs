/*
 * Reply shape: a result string plus credentials and email details, any of which stays null when
 * its key is absent.
 */
using System.Runtime.Serialization;

namespace sydeTix.Aca.Contracts
{
    [DataContract]
    class MigrationResponse
    {
        [DataMember]
        internal string result { get; set; }

        [DataMember]
        internal AcaCredentials credentials { get; set; }

        [DataMember]
        internal EmailDetails emaildetails { get; set; }
    }
}
