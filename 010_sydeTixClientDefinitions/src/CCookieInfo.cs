/*
 * Bundles an opaque cookie byte array with the client's process id and the current user's local
 * application data folder, as a serializable data contract.
 */
using System;
using System.Runtime.Serialization;

namespace sydeTix.ClientDefinitions
{
    /// <summary>
    /// Used to hold Cookie information and client process ID.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://MobilityService.example")]
    public class CCookieInfo
    {
        public CCookieInfo()
        {
            // Any failure to read the folder is swallowed, so construction still succeeds and
            // CurrentUserAppDataPath is left null.
            try
            {
                this.CurrentUserAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            }
            catch (Exception)
            {
            }
        }

        [DataMember]
        public int ClientProcessID
        {
            get;
            set;
        }

        [DataMember]
        public byte[] Cookie
        {
            get;
            set;
        }

        [DataMember]
        public string CurrentUserAppDataPath
        {
            get;
            set;
        }
    }
}
