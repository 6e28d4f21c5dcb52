using System.Collections.Generic;
using System.Linq;
using ConflictDetection;
using ConflictDetection.Shared;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;

namespace ConflictDetectionDemo
{
    /// <summary>
    /// The engine as the demo's rules see it: the simulated networks of one owner's application
    /// framework. A network with a CND name counts as an office venue of that name.
    /// </summary>
    public class EngineAccess : IEngineAccess
    {
        private readonly IAppFramework _app;
        private readonly AdapterId _adapterId;

        public EngineAccess(IAppFramework app, string owner)
        {
            _app = app;
            _adapterId = new AdapterId(owner);
        }

        /// <summary>
        /// The simulated layer has nothing to probe: the network list is read again.
        /// </summary>
        void IEngineAccess.ReprobeNetwork(EnumMediaType media, string networkName)
        {
            _app.GetNetworks();
        }

        void IEngineAccess.ManageMedia(EnumMediaType media, bool enable)
        {
            _app.EnableMedia(media, enable);
        }

        bool IEngineAccess.IsMediaManaged(EnumMediaType media)
        {
            return _app.IsMediaEnabled(media);
        }

        List<CNetwork> IEngineAccess.GetNetworks()
        {
            return _app.GetNetworks().Select(ToNetwork).ToList();
        }

        private CNetwork ToNetwork(NetworkInfo info)
        {
            var network = new CNetwork(new UniqueNetworkId(_adapterId, info.Name, info.Media));
            network.ConnectionState = info.Status;
            network.Is8021x = info.Is8021x;
            network.IsNonBroadcast = info.IsNonBroadcast;
            if (!string.IsNullOrEmpty(info.CndName))
            {
                network.VenueType = "Office";
                network.VenueId = info.CndName;
            }
            return network;
        }
    }
}
