/*
 * An NtwkProfRule maps a network name and media type to a target profile name by string. All
 * fields are public and unchecked.
 */
namespace sydeTix.EngineDefinitions
{
    public class NtwkProfCriteria
    {
        public string NetworkName;
        public Constants.EnumMediaType Media;

        public NtwkProfCriteria() { }

        public NtwkProfCriteria(string networkName, Constants.EnumMediaType media)
        {
            NetworkName = networkName;
            Media = media;
        }
    }

    public class NtwkProfRule
    {
        public NtwkProfCriteria Criteria;
        public string TargetProfile;
    }
}
