/*
 * Request body for token activation: a serial number, key and token together with product,
 * platform, language, machine guid and device make and model. As a data contract, each property is
 * serialized under its own lowercase name, and internal access does not stop that.
 */
using System.Runtime.Serialization;

namespace sydeTix.Aca.Contracts
{
    [DataContract]
    class TokenActivationRequest
    {
        [DataMember]
        internal string serialnumber { get; set; }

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
        internal string manufacturer { get; set; }

        [DataMember]
        internal string model { get; set; }

        [DataMember]
        internal string key { get; set; }

        [DataMember]
        internal string token { get; set; }
    }
}
