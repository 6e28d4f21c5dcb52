/*
 * Describes an application session record as a tree of classes shaped for XmlSerializer. Each
 * property maps to a camelCase XML element under an ApplicationDetails root. The root holds the
 * application type and launch trigger plus four nested parts: common application fields, common
 * session fields, a VPN part and an ROP part. ApplicationRecord fills this tree and serializes it
 * to text for a command call.
 */
using System;
using System.Xml.Serialization;


namespace sydeTix.galroLor
{

    [XmlRoot(ElementName = "ApplicationDetails", IsNullable = false)]
    public class ApplicationDetails
    {
        [XmlElement("applicationType")]
        public ApplicationType AppType { get; set; }
        [XmlElement("commonApplicationFields")]
        public CommonApplicationFields CommonApplicationFields { get; set; }
        [XmlElement("commonSessionFields")]
        public CommonSessionFields CommonSessionFields { get; set; }
        [XmlElement("launchTrigger")]
        public LaunchType LaunchTrigger { get; set; }
        [XmlElement("vpnApplication")]
        public VPNApplicationType VpnApplication { get; set; }
        [XmlElement("ropApplication")]
        public ROPApplicationType RopApplication { get; set; }

    }

    public class CommonApplicationFields
    {
        [XmlElement("name")]
        public string AppName { get; set; }
        [XmlElement("softwareVersion")]
        public string AppVersion { get; set; }
    }

    public class CommonSessionFields
    {
        [XmlElement("stage")]
        public StageType Stage { get; set; }
        [XmlElement("index")]
        public int Index { get; set; }
        /// <summary>
        /// XmlSerializer writes DateTime fields as xs:dateTime text, and local times carry their
        /// UTC offset.
        /// </summary>
        [XmlElement("startTime")]
        public DateTime StartTime { get; set; }
        [XmlElement("endTime")]
        public DateTime EndTime { get; set; }
        [XmlElement("sessionId")]
        public string SessionId { get; set; }
        [XmlElement("userId")]
        public string UserId { get; set; }
        [XmlElement("connectionStatus")]
        public AppConnectionStatus ConnectionStatus { get; set; }
        [XmlElement("connectionStatusCode")]
        public AppConnectionStatusCode ConnectionStatusCode { get; set; }
        [XmlElement("disconnectReasonCode")]
        public AppDisconnectReasonCode DisconnectReasonCode { get; set; }

    }

    /// <summary>
    /// A nested part left null is omitted from the XML, because none of the element attributes mark
    /// it as nullable.
    /// </summary>
    public class VPNApplicationType
    {
        [XmlElement("gateway")]
        public string Gateway { get; set; }
    }

    public class ROPApplicationType
    {
        [XmlElement("ropUid")]
        public string ROPUID { get; set; }
        [XmlElement("date")]
        public DateTime ExecutionDate { get; set; }
        [XmlElement("status")]
        public AppConnectionStatus ExecutionStatus { get; set; }
    }

}
