/*
 * Adds to the partial Engine class a list of directory entries read from a NetworkDirectory
 * element, one DirectoryProperties per Directory child. Each entry carries string fields, an
 * Account and a USID switch, plus an auto-connect flag computed from its raw text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace sydeTix.EngineConfigData
{
   public partial class Engine
    {
        [XmlArray(ElementName = "NetworkDirectory")]
        [XmlArrayItem(ElementName = "Directory")]
        public List<DirectoryProperties> DirectoryList
        {
            get { return _directoryList; }
            set { _directoryList = value; }
        }
        /// <summary>
        /// Every new Engine starts with an empty list, so DirectoryList reads as empty rather than
        /// null until something assigns it.
        /// </summary>
        private List<DirectoryProperties> _directoryList = new List<DirectoryProperties>();
    }
    
    public partial class DirectoryProperties
    {
       

        #region  Schema Elements

        [XmlElement("DirectoryID")]
        public string DirectoryID { get; set; }
        
        [XmlElement("DirectoryFileName")] 
        public string DirectoryFileName { get; set; }
        
      
        [XmlElement("Media")] 
        public string Media { get; set; }
        
        [XmlElement("Account")]
        public Account Account { get; set; }
        
        
        [XmlElement("Icon")] 
        public string Icon { get; set; }
        
        [XmlElement("USID")]
        public EnableableFeature Usid { get; set; }

        /// <summary>
        /// Raw yes/no text. AutoConnectEnabled treats a missing value (null) as enabled and
        /// otherwise needs "yes" in any case: "YES" gives true, while "no", "" or "true" give
        /// false.
        /// </summary>
        [XmlElement("AutoConnectEligible")]
        public string AutoConnectEligible { get; set; }

        //check for key element existence is case insensitive
        [XmlIgnore]
        public Boolean AutoConnectEnabled { get { return (AutoConnectEligible == null)? true:(AutoConnectEligible.Equals("yes", StringComparison.OrdinalIgnoreCase)); } }
        
        public int Priority { get; set; }
        
        #endregion
  
    }
}
