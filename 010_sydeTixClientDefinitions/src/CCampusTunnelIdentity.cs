/*
 * Holds one tunnel identity for a campus protocol: its type, format and format value, unsupported
 * characters, credential source and authentication mode. All of these are plain strings with no
 * checks.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CCampusTunnelIdentity
    {
        [DataMember]
        public string IdentityType { get; set; }
        
        [DataMember]
        public string IdentityFormat { get; set; }
        
        [DataMember]
        public string IdentityFormatValue { get; set; }
        
        [DataMember]
        public string UnsupportedChars { get; set; }
        
        [DataMember]
        public string UnsupportedIndependentChars { get; set; }
        
        [DataMember]
        public string CredentialSource { get; set; }
        
        [DataMember]
        public string AuthMode { get; set; }
    }
}
