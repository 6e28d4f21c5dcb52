using System.Xml.Serialization;

namespace sydeTix.EngineDefinitions
{
    /// <summary>
    /// The profile part of activation or provisioning data: the profile's id, its customer, and
    /// the jobs (an UpdateResponse document) that download it.
    /// </summary>
    [XmlRoot(ElementName = "Profile", IsNullable = false)]
    public class ActivationDataProfile
    {
        public string ProfileID { get; set; }

        public string CustomerID { get; set; }

        public string JobData { get; set; }
    }
}
