/*
 * XML-mapped configuration entry with a key, an XPath and a class path. NeedsDeserialization is
 * true only when Deserialize reads "yes" in any letter case, and false when it is null.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace sydeTix.ConfigMgr
{
    public class ConfigItem
    {
        [XmlElement("Key")]
        public string Key { get; set; }

        [XmlElement("Xpath")]
        public string XPath { get; set; }

        [XmlElement("Deserialize")]
        public string Deserialize { get; set; }

        public bool NeedsDeserialization()
        {
            return string.Equals(Deserialize, "yes", StringComparison.OrdinalIgnoreCase);
        }

        [XmlElement("ClassPath")]
        public string ClassPath{ get; set; }
    }
}
