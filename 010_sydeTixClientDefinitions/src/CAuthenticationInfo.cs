/*
 * Gathers the credential parts for one authentication account. Each part comes with a Contains
 * flag telling whether that part is present, and the class also holds the formatted username and
 * password.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CAuthenticationInfo
    {
        [DataMember]
        public string AuthAccountName { get; set; }

        /// <summary>
        /// Each Contains flag and its value are set separately. Nothing here keeps them consistent,
        /// so a false flag can sit beside a non-null value.
        /// </summary>
        [DataMember]
        public bool ContainsPrefix { get; set; }
        
        [DataMember]
        public string Prefix { get; set; }

        [DataMember]
        public bool ContainsUsername { get; set; }

        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public bool ContainsDomain { get; set; }

        [DataMember]
        public string Domain { get; set; }

        [DataMember]
        public bool ContainsPassword { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public bool ContainsPin { get; set; }

        [DataMember]
        public string Pin { get; set; }

        [DataMember]
        public bool ContainsToken { get; set; }

        [DataMember]
        public string Token { get; set; }

        [DataMember]
        public bool ContainsAuthFormat { get; set; }

        [DataMember]
        public string AuthFormat { get; set; }
        
        /// <summary>
        /// FormattedUsername and FormattedPassword are stored as given; no formatting happens in
        /// this class.
        /// </summary>
        [DataMember]
        public string FormattedUsername { get; set; }

        [DataMember]
        public string FormattedPassword { get; set; }
    }
}
