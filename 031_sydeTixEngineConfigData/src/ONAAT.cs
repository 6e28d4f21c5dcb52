/*
 * Holds the ONAAT section's Tolerance element as unparsed string text.
 */
using System.Xml.Serialization;

namespace sydeTix.EngineConfigData
{
    public partial class ONAAT
    {
        #region Schema Elements

        [XmlElement("Tolerance")] 
        public string Tolerance { get; set; }
        #endregion

    }
}
