/*
 * Request body sent with an email address, carrying product, platform, language, machine guid,
 * profile and device make and model but no credentials; each property is serialized under its own
 * name.
 */
using System.Runtime.Serialization;

namespace sydeTix.Aca.Contracts
{
    [DataContract]
    class EmailRequest
    {
        [DataMember]
        internal string targetclass { get; set; }

        [DataMember]
        internal string targetplatform { get; set; }

        [DataMember]
        internal string prodname { get; set; }

        [DataMember]
        internal string prodversion { get; set; }

        [DataMember]
        internal string lang { get; set; }

        [DataMember]
        internal string guid { get; set; }

        [DataMember]
        internal string profile { get; set; }

        [DataMember]
        internal string manufacturer { get; set; }

        [DataMember]
        internal string model { get; set; }

        [DataMember]
        internal string emailaddress { get; set; }
    }
}
