/*
 * Defines the adapter types that the connection lists hold. An abstract base stores Id,
 * NetworkName and ConnStatus as XML attributes, and five subclasses name each kind of link. Only
 * the WiFi and Ethernet types add an Inherited attribute.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace sydeTix.EPcmdHelper
{
	[Serializable]
	public abstract class EpAdapter
	{
		#region XmlTags
		[XmlAttribute("Id")]
		public string ID { get; set; }

		[XmlAttribute("NetworkName")]
		public string NetworkName { get; set; }

		/// <summary>
		/// Free-form string; the IsAnyConnected checks treat only the exact value "Connected" as
		/// up.
		/// </summary>
		[XmlAttribute("ConnStatus")]
		public string ConnectionStatus { get; set; }
		#endregion			
	}


    [Serializable]
    public class EpWiFiAdapter : EpAdapter
    {
        [XmlAttribute("Inherited")]
        public string Inherited { get; set; }
    }

    [Serializable]
    public class EpEnetAdapter : EpAdapter
    {
        [XmlAttribute("Inherited")]
        public string Inherited { get; set; }
    }

    [Serializable]
    public class EpMBAdapter : EpAdapter
    {
    }

    [Serializable]
    public class EpDSLAdapter : EpAdapter
    {
    }

    [Serializable]
    public class EpDialAdapter : EpAdapter
    {
    }
}
