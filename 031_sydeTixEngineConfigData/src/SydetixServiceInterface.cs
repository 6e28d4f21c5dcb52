/*
 * Maps the DialerIdServer element onto ClientIDService, whose URL element is kept as plain string
 * text.
 */
using System.Xml.Serialization;

namespace sydeTix.EngineConfigData
{
    public partial class sydeTixServerInterface
    {
        [XmlElement("DialerIdServer")] public ClientIDService ClientIDService { get; set; }
    }

    public partial class ClientIDService
    {
        [XmlElement("URL")] public string URL { get; set; }
    }
}
