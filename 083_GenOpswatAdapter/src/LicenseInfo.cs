/*
 * XmlSerializer maps the gendate, expirydate and data elements onto these properties;
 * LicenseProvider returns only License.
 */
using System;
using System.Xml.Serialization;

namespace GenOpswatAdapter
{
    public class LicenseInfo
    {
        [XmlElement("gendate")]
        public DateTime Gendate { get; set; }

        [XmlElement("expirydate")]
        public DateTime ExpiryDate { get; set; }
        
        [XmlElement("data")]
        public string License { get; set; }
    }

}
