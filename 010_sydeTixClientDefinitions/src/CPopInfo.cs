/*
 * Holds per-POP dialing details as a data contract: prefix and suffix, two switches, the
 * authentication format and the country code.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    /// <summary>
    /// POP information
    /// </summary>
    [Serializable]
    [DataContract(Namespace = ClientDefinitionsConst.ClientDefinitionsNamespace)]
    public class CPopInfo
    {
        [DataMember]
        public string PopSuffix { get; set; }
        [DataMember]
        public string PopPrefix { get; set; }
        [DataMember]
        public bool ISEELEnabled { get; set; }
        /// <summary>
        /// Appears together with UsidReqd, as it does in CDialAccountInfo. The two classes keep
        /// separate copies, and nothing here copies values between them.
        /// </summary>
        [DataMember]
        public string AuthFormat { get; set; } 
        [DataMember]
        public bool UsidReqd { get; set; }
        [DataMember]
        public string CountryCode { get; set; }
    }
}
