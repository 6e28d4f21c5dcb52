using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.GenericMediaHandler;
using sydeTix.Logger;
using sydeTix.MobilityService.Events;
using sydeTix.NetworkStructs;
using System;
using sydeTix.EventDispatchAndSink;

// tabSize=4 indentSize=4
namespace sydeTix.DSLMediaHandler
{
    /// <summary>
    /// Takes network lists for DSL, has them characterized, and then sends a count event. The lock
    /// keeps each pass atomic, so the characterized list and the count event from one pass are
    /// never interleaved with another pass.
    /// </summary>
    public class DSLNetworkCollector : AbstractNetworkCollector
    {
        IAppLog _log;
        private DSLNetworkCharacterizer _characterizer;
        object _lockObj = new object();

        public DSLNetworkCollector() {
            _log = new AppLog("DSLCltr: ", true);
            InitCharacterizer();
        }

        void InitCharacterizer() {
            _characterizer = new DSLNetworkCharacterizer();
        }

        #region AbstractNetworkCollector

        /*-------------------------------
        * CollectNetworks
        * DESCRIPTION: Collects the DSL networks and dispatches a NetworksAvailableEvent
        * 
		* PARAMETERS: 
		*     networkList	- IN	List of networks to collect
		*     
		* RETURN VALUE: None
		*---------------------------------*/
        public override void CollectNetworks(NetworkList networkList)
        {
            // The characterizer dispatches its own event before this count event, so listeners get
            // the network list before the count.
            lock (_lockObj)
            {
                NetworkList filteredNetworks = FilterNetworks(networkList);
                _characterizer.PerformCharacterization(filteredNetworks);

                MediaHandlerNetworksAvailableEvent evt
                    = new MediaHandlerNetworksAvailableEvent(EnumMediaType.DSL, (filteredNetworks == null) ? 0 : filteredNetworks.Count);

                MobilityEngineEventDispatcher.DispatchEvent(evt);
            }
        }

        /*-------------------------------
		* FilterNetworks
		* DESCRIPTION: Filters out unwanted networks from the mediaads provided list
		*     
		* PARAMETERS: 
		*     networkList	- IN	List of networks as provided by mediaad
		*     
		* RETURN VALUE: Filtered network list
		*---------------------------------*/
        public override NetworkList FilterNetworks(NetworkList networkList)
        {
            return networkList;
        }

        #endregion AbstractNetworkCollector
    }
}
