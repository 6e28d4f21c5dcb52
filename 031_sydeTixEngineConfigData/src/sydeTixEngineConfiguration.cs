/*
 * Adds a NetworkProfilesEnabled element to the partial Engine class. AllowUserProfiles is typed as
 * object, so callers must check the runtime type XmlSerializer produced before using it.
 */
using System.Xml.Serialization;

namespace sydeTix.EngineConfigData
{
    public partial class Engine
    {
        
        #region Schema Elements

        [XmlElement("NetworkProfilesEnabled")] 
        public NtwkProfsEnabled NtwkProfsEnabled { get; set; }
        
        #endregion
    }

    public partial class NtwkProfsEnabled
    {
        
        #region Schema Elements

        [XmlElement("AllowUserProfiles")] 
        public object AllowUserProfiles { get; set; }
        #endregion
    }
}
