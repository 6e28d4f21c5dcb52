using sydeTix.EngineDefinitions;
using System.Collections.Generic;
using System.Linq;

namespace sydeTix.OCRConfigMgr
{
    /// <summary>
    /// Source of the auth protocol definitions read from an XML file.
    /// </summary>
    internal interface IAuthProtocolElements
    {
        /// <summary>
        /// Get the list of all the eap, password configurations from the provided xml file 
        /// </summary>
        /// <returns></returns>
        List<CampusAuthProtocol> GetAuthProtocolElementsList();

    }

}
