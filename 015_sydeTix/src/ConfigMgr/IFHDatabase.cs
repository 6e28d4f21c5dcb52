using System.Collections.Generic;

namespace sydeTix.ConfigMgr
{
    /// <summary>
    /// The FHIS network database (fhis.sqlite) of the active profile.
    /// </summary>
    public interface IFHDatabase
    {
        /// <summary>
        /// Unpacks the database again from the profile's archive and reopens it.
        /// </summary>
        void ReInitialize();

        /// <summary>
        /// The FHIS networks stored under this network name.
        /// </summary>
        bool GetNetwork(string networkName, out List<FHNetwork> fhNetworks);
    }
}
