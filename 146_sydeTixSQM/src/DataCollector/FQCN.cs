/*
 * Maps one FQCN XML element to its key attribute and text content.
 */
using System.Xml.Serialization;

namespace sydeTix.SQM.DataCollector
{
    public class FQCN
    {
        [XmlAttribute("key")]
        public string Key { get; set; }

        [XmlText]
        public string Classpath { get; set; }
    }
}
