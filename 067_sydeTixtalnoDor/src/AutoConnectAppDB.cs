/*
 * Defines the XML shape of the auto-connect list: an Applications element holding Application
 * items whose appname and connecttype attributes fill each entry.
 */
using System.Collections;
using System.Xml.Serialization;

namespace sydeTix.talnoDor
{
    public class AutoConnectAppDB
    {
        [XmlArray("Applications"), XmlArrayItem("Application", typeof(AutoApplication))]
        public ArrayList ApplicationList { get; set; }
    }

    public class AutoApplication
    {
        [XmlAttribute("appname")]
        public string Name { get; set; }

        [XmlAttribute("connecttype")]
        public string ConnectType { get; set; }
    }
}
