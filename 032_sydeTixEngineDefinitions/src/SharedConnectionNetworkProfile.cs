/*
 * Serializable SSID, network key and security type for a shared connection. The SSID and
 * NetworkKey setters turn null into an empty string, so neither ever reads null.
 */
using System;

namespace sydeTix.EngineDefinitions
{
    [Serializable]
    public class SharedConnectionNetworkProfile
    {
        private string _ssid = string.Empty;
        private string _networkKey = string.Empty;

        public SharedConnectionNetworkProfile()
        {
            // Every new profile starts with this SecurityType until a caller changes it.
            SecurityType = 512L;
        }
        public string SSID
        {
            get { return _ssid; }
            set { _ssid = value ?? string.Empty; }
        }

        public long SecurityType { get; set; }

        public string NetworkKey
        {
            get { return _networkKey; }
            set { _networkKey = value ?? string.Empty; }
        }
    }
}
