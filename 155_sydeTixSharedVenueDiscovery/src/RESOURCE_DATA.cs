/*
 * Holds the descriptive and addressing strings for one resource. Every setter ignores an empty
 * string, so a later empty assignment cannot clear an earlier value: setting HostName to "web1"
 * and then to "" leaves "web1". HostName is backed by the field hostNames.
 */
using sydeTix.Logger;

namespace sydeTix.Shared.VenueDiscovery
{
    public struct RESOURCE_DATA
    {
        private string dataDescription;
        private string hostAddress;
        private string hostNames;
        private string hostMacAddress;
        private string uri;
        private string _value;

        public string DataDescription { get { return dataDescription; } set { if (value.Length > 0) { dataDescription = value; } } }
        public string HostAddress { get { return hostAddress; } set { if (value.Length > 0) { hostAddress = value; } } }
        public string HostName { get { return hostNames; } set { if (value.Length > 0) { hostNames = value; } } }
        public string HostMacAddress { get { return hostMacAddress; } set { if (value.Length > 0) { hostMacAddress = value; } } }
        public string URI { get { return uri; } set { if (value.Length > 0) { uri = value; } } }
        public string Value { get { return _value; } set { if (value.Length > 0) { _value = value; } } }
    }
}
