/*
 * Maps the USID and ISEEL parts of an authentication section for XmlSerializer. ISEEL inherits the
 * Enabled attribute from EnableableFeature and adds PublicKey, KeyVersion and Algorithm, each kept
 * as raw string element text.
 */
using System.Xml.Serialization;

namespace sydeTix.EngineConfigData
{
    public partial class Authentication
    {
       
        #region Schema Elements

        [XmlElement("USID")]
        public EnableableFeature USID { get; set; }
        
        [XmlElement("ISEEL")] 
        public ISEEL ISEEL { get; set; }
        #endregion

    }

    public partial class ISEEL : EnableableFeature
    {
      
        #region Schema Elements

        [XmlElement("PublicKey")]
        public string PublicKey { get; set; }
        
        [XmlElement("KeyVersion")] 
        public string KeyVersion { get; set; }
        
        [XmlElement("Algorithm")] 
        public string Algorithm { get; set; }
        #endregion
    }
}
