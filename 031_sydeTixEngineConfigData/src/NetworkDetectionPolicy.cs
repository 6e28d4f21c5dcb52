/*
 * Describes the network-ranking settings of a NetworkDetection section for XmlSerializer.
 * NetworkRanking adds an Enabled switch from EnableableFeature and one contributor block holding
 * four factors: media type, signal strength, connection history and provisioner type. Each factor
 * has a float Weight attribute. Media type, signal strength and provisioner type add lists of
 * scored items, while connection history holds three integer elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace sydeTix.EngineConfigData
{
    public partial class NetworkDetection
    {
        #region Schema Elements

        /// <summary>
        /// The XML element name is spelled ReccomendNetwork and differs from the property name. The
        /// attribute string, not the property name, decides which element binds.
        /// </summary>
        [XmlElement("ReccomendNetwork")] 
        public string RecommendedNetwork { get; set; }
        
        [XmlElement("NetworkRanking")] 
        public NetworkRanking NetworkRanking { get; set; }
        
        #endregion
    }
    
    public partial class  NetworkRanking : EnableableFeature
    {
        
        #region Schema Elements

        /// <summary>
        /// Bound to a single ContributorList element, not a list, so one Contributor object holds
        /// all four factors.
        /// </summary>
        [XmlElement("ContributorList")] 
        public Contributor Contributors { get; set; }
        #endregion
    }
    
    public partial class Contributor
    {
        
        #region Schema Elements

        [XmlElement("MediaType")] 
        public MediaType MediaType { get; set; }
        
        [XmlElement("SignalStrength")] 
        public SignalStrength SignalStrength { get; set; }
        
        [XmlElement("ConnectionHistory")] 
        public ConnectionHistory ConnectionHistory { get; set; }
        
        [XmlElement("ProvisionerType")] 
        public ProvisionerType ProvisionerType { get; set; }
        #endregion
    }

    public partial class MediaType
    {
        
        #region Schema Elements

        /// <summary>
        /// Weight is an attribute parsed as a float. When the attribute is absent, it keeps its
        /// default of 0.
        /// </summary>
        [XmlAttribute(AttributeName = "Weight")] 
        public float Weight { get; set; }
        
        /// <summary>
        /// MediaList wraps repeated Media items, each giving its Type and an integer Score as
        /// attributes.
        /// </summary>
        [XmlArray(ElementName = "MediaList")]
        [XmlArrayItem(ElementName = "Media")]
        public List<Media> MediaList { get; set; }
        #endregion
    }

    public partial class Media
    {
        
        #region Schema Elements

        [XmlAttribute(AttributeName = "Type")]
        public string MediaType { get; set; }
        
        [XmlAttribute(AttributeName = "Score")] 
        public Int32 Score { get; set; }
        #endregion
    }

    public partial class SignalStrength
    {
        
        #region Schema Elements

        [XmlAttribute(AttributeName = "Weight")]
        public float Weight { get; set; }

        [XmlArray(ElementName = "SignalStrengthBars")]
        [XmlArrayItem(ElementName = "Bar")]
        public List<SignalBar> SignalBars { get; set; }
        #endregion
    }

    public partial class SignalBar
    {
      
        #region Schema Elements
        [XmlAttribute(AttributeName = "Score")]
        public int Score { get; set; }

        [XmlAttribute(AttributeName = "Min")]
        public int Min { get; set; }

        [XmlAttribute(AttributeName = "Max")]
        public int Max { get; set; }

        /// <summary>
        /// The Bar element's text content is parsed as an integer into NoOfBars, while Score, Min
        /// and Max come from attributes of the same element. For example, a Bar with Score 5, Min
        /// 1, Max 2 and text 3 yields NoOfBars 3.
        /// </summary>
        [XmlText(typeof(Int32))]
        public Int32 NoOfBars { get; set; }
        #endregion
    }

    public partial class ConnectionHistory
    {
        
        #region Schema Elements

        [XmlAttribute(AttributeName = "Weight")] 
        public float Weight { get; set; }
        
        /// <summary>
        /// InitialScore, Success and Failure are child elements parsed as integers, unlike the
        /// attribute-based scores of the other factors.
        /// </summary>
        [XmlElement("InitialScore")] 
        public Int32 InitialScore { get; set; }
        
        [XmlElement("Success")] 
        public Int32 Success { get; set; }
        
        [XmlElement("Failure")] 
        public Int32 Failure { get; set; }
        #endregion
    }

    public partial class ProvisionerType
    {
        
        #region Schema Elements

        [XmlAttribute(AttributeName = "Weight")] 
        public float Weight { get; set; }
        
        [XmlArray(ElementName = "ProvisionerList")]
        [XmlArrayItem(ElementName = "Provisioner")]
        public List<Provisioner> ProvisionerList { get; set; }
        #endregion
    }

    public partial class Provisioner
    {
        
        #region Schema Elements

        [XmlAttribute(AttributeName = "Name")] 
        public string Name { get; set; }
        
        [XmlAttribute(AttributeName = "Score")] 
        public Int32 Score { get; set; }
        #endregion
    }
}
