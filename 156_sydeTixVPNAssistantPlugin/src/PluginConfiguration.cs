using System.Xml.Serialization;

namespace sydeTix.VPNAssistantPlugin
{
    /// <summary>
    /// The assistant's own behaviour: reconnecting after a network change, tearing the tunnel down
    /// on the corporate network, and watching the tunnel. A missing element deserializes as
    /// switched off.
    /// </summary>
    public class PluginConfiguration
    {
        [XmlElement("AutoReconnect")]
        public AutoReconnect AutoReconnect { get; set; } = new AutoReconnect();

        [XmlElement("AutoTeardown")]
        public AutoTeardown AutoTeardown { get; set; } = new AutoTeardown();

        [XmlElement("TunnelMonitoring")]
        public TunnelMonitoring TunnelMonitoring { get; set; } = new TunnelMonitoring();

        [XmlElement("VpnOnCorpNetwork")]
        public VpnOnCorpNetwork VpnOnCorpNetwork { get; set; } = new VpnOnCorpNetwork();

        /// <summary>
        /// Seconds a connect may take before it counts as timed out.
        /// </summary>
        [XmlElement("WaitConnectionTimeout")]
        public int WaitConnectionTimeout { get; set; }
    }
}
