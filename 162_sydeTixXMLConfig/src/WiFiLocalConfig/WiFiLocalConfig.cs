/*
 * Reads an XML cache into telleNixLocalConfig, with access point entries that have MAC and SSID
 * attributes listed under an NBCache element. GetCacheConfig returns null when the file is missing
 * or when reading or parsing fails, so callers must check for null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace sydeTix.XMLConfig.WiFiLocalConfig
{
    [Serializable]
    public class telleNixLocalConfig
    {
        /// <summary>
        /// A new object starts with an empty list rather than null, and XmlSerializer requires this
        /// parameterless constructor.
        /// </summary>
        public telleNixLocalConfig()
        {
            AccessPointList = new List<AccessPointInfo>();
        }

        [XmlArray("NBCache")]
        [XmlArrayItem("AccessPointInfo", typeof(AccessPointInfo))]
        public List<AccessPointInfo> AccessPointList { get; set; }
    }

    [Serializable]
    public class AccessPointInfo
    {
        [XmlAttribute("MAC")]
        public string MAC { get; set; }

        [XmlAttribute("SSID")]
        public string SSID { get; set; }
    }

    public class WiFiLocalConfig
    {
        public static telleNixLocalConfig GetCacheConfig(string _configFileFullPath)
        {
            telleNixLocalConfig _NBconfig = null;

            // The serializer is built outside the try, so an error while building it reaches the
            // caller.
            XmlSerializer oXmlSerializer = new XmlSerializer(typeof(telleNixLocalConfig));

            try
            {
                if (File.Exists(_configFileFullPath))
                {
                    using (FileStream oFileStream = new FileStream(_configFileFullPath, FileMode.Open, FileAccess.Read))
                    {
                        _NBconfig = (telleNixLocalConfig)oXmlSerializer.Deserialize(oFileStream);
                    }
                }
            }
            catch
            {
                // ignore
            }

            return _NBconfig;
        }
    }
}
