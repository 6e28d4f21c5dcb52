/*
 * Loads the list of supported VPN client definitions from an XML config file and caches it.
 * VpnClientDiscoveryHelper deserializes OpswatShimConfig on the first GetSupportedVpnClients call.
 * It tries the file beside the executing assembly first, then the plug-in folder under the current
 * directory.
 */
namespace sydeTix.OpswatVpnWrapper
{
    using System;
    using System.Collections;
    using System.IO;
    using System.Xml;
    using System.Xml.Serialization;
    using System.Diagnostics;

    public class OpswatShimConfig
    {
        /// <summary>
        /// Each VPN element inside the SupportedVPNs wrapper becomes a VPN object in this untyped
        /// list.
        /// </summary>
        [XmlArrayItem("VPN", typeof(VPN)), XmlArray("SupportedVPNs")]
        public ArrayList SupportedVpnList
        {
            get { return _supportedVpnList; }
            set { _supportedVpnList = value; }
        }
        private ArrayList _supportedVpnList = new ArrayList();
    }

    public class VPN
    {
        private ArrayList _configFileOps = new ArrayList();

        [XmlElement("VpnFriendlyName")]
        public string VpnFriendlyName { get; set; }

        [XmlElement("VpnProductName")]
        public string VpnProductName { get; set; }

        [XmlElement("VpnProductId")]
        public int VpnProductId { get; set; }

        [XmlElement("TunnelMonitoringMethod")]
        public string TunnelMonitoringMethod { get; set; }
    }

    public class VpnClientDiscoveryHelper
    {
        private OpswatShimConfig _supportedVpns;

        public OpswatShimConfig GetSupportedVpnClients()
        {
            // The file is read lazily, once; later calls return the cached object without
            // rereading it.
            if (null == _supportedVpns)
            {
                SerializeProductConfiguration();
            }
            return _supportedVpns;
        }

        private void SerializeProductConfiguration()
        {
            string dllPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string configFilePath = Path.Combine(dllPath, Defs.CONFIG_FILENAME);

            if (!File.Exists(configFilePath))
            {
                //The config file is not there in OMA and it's in common location
                dllPath = Environment.CurrentDirectory;
                // Plain concatenation works because PLUGIN_FOLDER starts and ends with a
                // backslash, so C:\App gives
                // C:\App\Plug-ins\sydeTix.VPNAssistantPlugin\OpswatShimConfig.xml.
                configFilePath = dllPath + Defs.PLUGIN_FOLDER + Defs.CONFIG_FILENAME;


                Debug.WriteLine("Path to config was not found in OMA so updated config = " + configFilePath);
            }

            //Serialize the config file in OpswatShimConfig instance
            XmlSerializer deserializer = new XmlSerializer(typeof(OpswatShimConfig));
            // The fallback path is not checked. A missing file throws here, leaving _supportedVpns
            // null, so the next call tries again.
            FileStream fs = new FileStream(configFilePath, FileMode.Open, FileAccess.Read);
            _supportedVpns = (OpswatShimConfig)deserializer.Deserialize(fs);
            fs.Close();
        }
    }
}
