/*
 * Holds one locale entry read from the XML attributes Name, DisplayName and Mapping, and renders
 * itself as "Name -> Mapping", printing <null> for a missing Mapping.
 */
namespace sydeTix.galroLor
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;

    public class LocaleMapping
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("DisplayName")]
        public string DisplayName { get; set; }

        [XmlAttribute("Mapping")]
        public string Mapping { get; set; }

        public override string ToString()
        {
            return String.Format("{0} -> {1}", this.Name, this.Mapping ?? "<null>");
        }
    }
}
