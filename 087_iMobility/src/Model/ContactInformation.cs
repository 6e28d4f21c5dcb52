/*
 * Describes the XML shape for contact details: a ContactInformation root holding one
 * ContactDisplayInfo element, with a display attribute and Name, Company, Email, Phone, URL and
 * Other child elements.
 */
using System.Xml.Serialization;

namespace iMobility.Model
{
    [XmlRoot("ContactInformation", IsNullable = false)]
    public class ContactInformation
    {
        [XmlElement("ContactDisplayInfo")]
        public ContactDisplayInfo DisplayInfo { get; set; }
    }

    /// <summary>
    /// Because this is a struct, DisplayInfo always has a value, with every string null when
    /// nothing was set.
    /// </summary>
    [XmlRoot("ContactDisplayInfo")]
    public struct ContactDisplayInfo
    {
        [XmlAttribute("display")]
        public string Display { get; set; }

        [XmlElement("Name")]
        public string Name { get; set; }

        [XmlElement("Company")]
        public string Company { get; set; }

        [XmlElement("Email")]
        public string Email { get; set; }

        [XmlElement("Phone")]
        public string Phone { get; set; }

        [XmlElement("URL")]
        public string URL { get; set; }

        [XmlElement("Other")]
        public string Other { get; set; }
    }
}
