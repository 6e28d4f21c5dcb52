/*
 * Holds a username, password and domain, each paired with a flag telling whether the user may edit
 * it, plus save and cache switches for the password.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    [Serializable]
    [DataContract(Namespace = "http://sydeTix.MobilityService")]
    public class CAuthSetting
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public bool AllowEditUsername { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public bool AllowEditPassword { get; set; }

        [DataMember]
        public string Domain { get; set; }

        [DataMember]
        public bool AllowEditDomain { get; set; }

        /// <summary>
        /// SavePassword and CachePassword are separate flags, and nothing here ties one to the
        /// other.
        /// </summary>
        [DataMember]
        public bool SavePassword { get; set; }

        [DataMember]
        public bool AllowEditSavePassword { get; set; }

        [DataMember]
        public bool CachePassword { get; set; }
    }
}
