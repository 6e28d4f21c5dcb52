/*
 * Takes network lists from the adapter manager's event, passes them through a filter that returns
 * the list unchanged, and hands the result to its characterizer, which sends the scored networks.
 * It then sends a MediaHandlerNetworksAvailableEvent carrying the network count, 0 for a null
 * list. A lock keeps concurrent calls from interleaving, so each characterization and its count
 * event go out together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.NetworkStructs;
using sydeTix.GenericMediaHandler;
using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.MBMediaHandler
{
    public class MBNetworkCollector : AbstractNetworkCollector
    {
        private IAppLog _log;
        private MBNetworkCharacterizer _characterizer;
        private Object _lockObj = new Object();

        public MBNetworkCollector()
        {
            _log = new AppLog("MBCltr: ", true);
            InitCharacterizer();
        }
        private void InitCharacterizer()
        {
            _characterizer = new MBNetworkCharacterizer();
        }
        /// <summary>
        /// Empty, like FilterNetworks below; mobile networks arrive through CollectMBNetworks
        /// instead.
        /// </summary>
        public override void CollectNetworks(NetworkList networkList)
        {
            
        }
        public override NetworkList FilterNetworks(NetworkList networkList)
        {
            return null;
        }

        public void CollectMBNetworks(List<MBNetwork> networkList)
        {
            lock (_lockObj)
            {
                List<MBNetwork> filteredList = FilterMBNetworks(networkList);
                _characterizer.PerformCharacterization(filteredList);

                // The count event is sent after the characterizer has already sent the network
                // list.
                MediaHandlerNetworksAvailableEvent mbNetworkEvent = new MediaHandlerNetworksAvailableEvent(EnumMediaType.MobileData, filteredList == null ? 0 : filteredList.Count);

                MobilityEngineEventDispatcher.DispatchEvent(mbNetworkEvent);
            }
        }

        public List<MBNetwork> FilterMBNetworks(List<MBNetwork> networkList)
        {
            return networkList;
        }
    }
}
