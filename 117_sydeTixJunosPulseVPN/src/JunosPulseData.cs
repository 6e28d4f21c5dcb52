/*
 * Defines the XmlSerializer shape of JunosErrorDescription.xml: a root element holding an
 * ErrorDescriptionList of ErrorCodeDescription entries, each with a code, a description and a
 * resource ID.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Collections;

namespace sydeTix.JunosPulseVPN
{
    #region JunosPulseData

    [XmlRoot(ElementName = "JunosErrorDescription", IsNullable = false)]
    public class JunosPulseData
    {
        /// <summary>
        /// XmlArrayItem tells the serializer which type the untyped ArrayList holds.
        /// </summary>
        [XmlArray("ErrorDescriptionList")]
        [XmlArrayItem("ErrorCodeDescription", typeof(ErrorCodeDescription))]
        public ArrayList ErrorCodeDescriptionList
        {
            get { return _errorDescrList; } 
            set { _errorDescrList = value; }
        }

        ArrayList _errorDescrList = new ArrayList();
    }
    #endregion

    public class ErrorCodeDescription
    {
        /// <summary>
        /// Code is kept as text; the wrapper compares it with exit codes through int.Parse, so a
        /// non-numeric entry throws during that lookup.
        /// </summary>
        [XmlElement("Code")]
        public string Code { get; set; }

        [XmlElement("Description")]
        public string Description { get; set; }

        [XmlElement("ResourceID")]
        public string ResourceID { get; set; }
    }
}
