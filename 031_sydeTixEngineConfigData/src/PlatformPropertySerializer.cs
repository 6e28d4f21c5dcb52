/*
 * Adds a Platforms element to the partial Engine class. Its PlatformProperty maps a Windows
 * wrapper element, and each ClientMode child becomes a ClientMode object whose Value holds the
 * child's text. WinProperty is an empty abstract base for ClientMode.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace sydeTix.EngineConfigData
{
    public partial class Engine
    {
        
        #region Schema Elements

        [XmlElement("Platforms")] 
        public PlatformProperty PlatformConfig { get; set; }
        
        #endregion
    }
    
    public partial class PlatformProperty
    {
        #region Properties

        [XmlArray(ElementName = "Windows")]
        [XmlArrayItem(ElementName = "ClientMode")]
        public List<ClientMode> Properties
        {
            get { return _properties; }
            set { _properties = value; }
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Initialized so a new PlatformProperty exposes an empty list instead of null.
        /// </summary>
        private List<ClientMode> _properties = new List<ClientMode>();
        #endregion
    }

    public abstract partial class WinProperty { }

    

    public partial class ClientMode : WinProperty
    {

        #region Schema Elements


        [XmlText]
        public string Value { get; set; }

        #endregion
    }
}
