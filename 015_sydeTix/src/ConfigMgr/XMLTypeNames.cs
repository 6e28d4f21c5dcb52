/*
 * XPath strings for reading network directory and APN database XML. Paths that start with
 * NetworkDirectory or APNDB begin at the root element. The rest, such as @ssid and
 * Certificate/IssuedTo, are relative paths that name a child or attribute of a node already
 * selected.
 */
namespace sydeTix.ConfigMgr
{
    class XMLNetworkDirectory
    {
        public const string DirectoryID = "NetworkDirectory/@id";
        public const string DirectoryVersion = "NetworkDirectory/@version";
        public const string DirectoryVersionDelimiter = "NetworkDirectory/@delimiter";
        public const string NEPWiFi = "NetworkDirectory/WifiEntryPoint";
        public const string SSID = "@ssid";
        public const string Status = "Status";
        public const string Security = "Security";
        public const string Broadcast = "Broadcast";
        public const string KeyFormat = "KeyFormat";
        public const string KeyValue = "KeyValue";
        public const string CertificateIssuedTo = "Certificate/IssuedTo";
        public const string CertificateIssuedBy = "Certificate/IssuedBy";
        public const string ISEELEnabled = "ISEELEnabled";
        public const string AuthenticationMethod = "AuthenticationMethod";
        public const string Prefix = "Prefix";
        public const string Suffix = "Suffix";
    }

    /// <summary>
    /// The same id, version and delimiter attributes as for a network directory, read here from an
    /// APNDB root element.
    /// </summary>
    class XMLMobileDataNetworks
    {
        public const string DirectoryID = "APNDB/@id";
        public const string DirectoryVersion = "APNDB/@version";
        public const string DirectoryVersionDelimiter = "APNDB/@delimiter";
    }
}
