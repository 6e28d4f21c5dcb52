/*
 * Receives Ethernet networks and runs them through a filter that returns its input unchanged. It
 * has the characterizer score and publish them, then announces how many were available.
 */
using System;

using sydeTix.MobilityService.Events;
using sydeTix.Constants;
using sydeTix.BasicStructs;
using sydeTix.NetworkStructs;
using sydeTix.EngineDefinitions;
using sydeTix.GenericMediaHandler;

namespace sydeTix.EthernetMediaHandler
{
   public class EthernetNetworkCollector : AbstractNetworkCollector
    {
        private sydeTix.Logger.IAppLog _log;
        private EthernetNetworkCharacterizer _characterizer;
        /// <summary>
        /// Guards CollectNetworks so overlapping calls filter, characterize and dispatch one batch
        /// at a time.
        /// </summary>
        private Object _lockObj = new Object();
      public EthernetNetworkCollector()
      {
          _log = new sydeTix.Logger.AppLog("ENetCltr: ", true);
          InitCharacterizer();
      }

       void InitCharacterizer()
       {
           _characterizer = new EthernetNetworkCharacterizer();
       }

       public override void CollectNetworks(NetworkList networkList)
        {
                lock(_lockObj)
                {
                  NetworkList filteredEthNetworks =  FilterNetworks(networkList);

                 _characterizer.PerformCharacterization(filteredEthNetworks);

                 // Sent after the characterizer's own EthernetNetworksEvent; a null list reports a
                 // count of 0.
                 MediaHandlerNetworksAvailableEvent networkEvent = new MediaHandlerNetworksAvailableEvent(Constants.EnumMediaType.Ethernet, (filteredEthNetworks != null) ? filteredEthNetworks.Count : 0);
                 sydeTix.EventDispatchAndSink.MobilityEngineEventDispatcher.DispatchEvent(networkEvent);
           }
        }

      public override NetworkList FilterNetworks(NetworkList networkList)
      {
            // No filtering happens: the same list, null included, comes back.
            return networkList;
      }

    }
}
