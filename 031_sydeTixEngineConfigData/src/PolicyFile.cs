/*
 * Adds a PolicyList to the partial Engine class, with one PolicyProperties per Policy child. Each
 * entry names an ID and a File as attributes, and the list starts empty on every new Engine.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using sydeTix.Constants;
using System.IO;

namespace sydeTix.EngineConfigData
{
    public partial class Engine
    {
        [XmlArray(ElementName = "PolicyList")]
        [XmlArrayItem(ElementName = "Policy")]
        public List<PolicyProperties> PolicyList
        {
            get { return _policyList; }
            set { _policyList = value; }
        }
       
        private List<PolicyProperties> _policyList = new List<PolicyProperties>();
    }

    public partial class PolicyProperties
    {
        
        #region Schema Elements

        [XmlAttribute(AttributeName = "ID")] 
        public string ID { get; set; }
        
        [XmlAttribute(AttributeName = "File")] 
        public string File { get; set; }
        /// <summary>
        /// Has no XML attribute, so XmlSerializer treats Priority as a child element by default.
        /// </summary>
        public int Priority { get; set; }
        #endregion
    }
}
