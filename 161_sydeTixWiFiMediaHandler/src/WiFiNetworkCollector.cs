/*
 * Receives each WiFi scan, filters it and hands it to the characterizer, then reports how many
 * networks survived the filter. Filtering removes every network whose name contains "Unknown
 * Network", then ad hoc networks unless the config allows them. One lock serializes whole scans,
 * so the characterizer's cache never sees two scans at once.
 */
using System;
using System.Collections.Generic;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;
using sydeTix.GenericMediaHandler;
using sydeTix.Logger;
using sydeTix.NetworkStructs;

namespace sydeTix.WiFiMediaHandler
{
	public class WiFiNetworkCollector : AbstractNetworkCollector
	{
	    private readonly object _lockObj = new object();
        private AppLog _log;
        private WiFiNetworkCharacterizer _characterizer;

        /// <summary>
        /// Constructor.
        /// </summary>
        public WiFiNetworkCollector()
        {
            _log = new AppLog("WiFiNtwkCltr: ", true); 
            InitCharacterizer();
        }

        void InitCharacterizer()
        {
            _characterizer = new WiFiNetworkCharacterizer();
        }

        public void ClearCharacterizerCache()
        {
            if (null != _characterizer)
                _characterizer.ClearCharacterizerCache();
        }

        public override void CollectNetworks(NetworkList networkList)
		{
            // Filtering, characterization and the count event run under one lock, so concurrent
            // scans are handled one after another.
            lock (_lockObj)
            {
                NetworkList networks = FilterNetworks(networkList);
                _characterizer.PerformCharacterization(networks);

                var eventObj = new MediaHandlerNetworksAvailableEvent(EnumMediaType.WiFi, networks == null ? 0 : networks.Count);
                MobilityEngineEventDispatcher.DispatchEvent(eventObj);
            }
		}

        public override NetworkList FilterNetworks(NetworkList networkList)
        {
            bool allowAdhocNetworks = ConfigManager.ConfigManagerInstance.AllowAdhocNetworks();

            // Removal works on the caller's list object itself, so the passed-in list loses those
            // networks too.
            var unknownNetworksFiltered = FilterUnknownNetworks(ref networkList);
            NetworkList filteredNetworks = null;

            // With ad hoc disallowed, Independent-mode networks are dropped, and null is returned
            // instead of an empty list when nothing is left, which leads the count event to report
            // 0.
            if (false == allowAdhocNetworks)
            {
                if (null != networkList && networkList.Count > 0)
                {
                    var networks = networkList.FindAll(
                            ntw => ((WiFiNetwork)ntw).NetworkMode != EnumNetworkMode.Independent);

                    if (null != networks && networks.Count > 0)
                    {
                        filteredNetworks = new NetworkList();
                        filteredNetworks.AddRange(networks);
                    }
                }
            }
            else
            {
                filteredNetworks = networkList;
            }

            _log.Info("Networks collected={0},'Unknown Network's Filtered={1}, AllowAdhoc={2}", networkList != null ? networkList.Count : 0, unknownNetworksFiltered, allowAdhocNetworks);

            return filteredNetworks;
        }

        /// <summary>
        /// Filter the Networks with Names containing "Unknown Network"
        /// </summary>
        /// <param name="networkList"></param>
        /// <returns></returns>
        protected int FilterUnknownNetworks(ref NetworkList networkList)
        {
            int removedCount = 0;
            if (null != networkList && networkList.Count > 0)
            {
                // Matching is a case-sensitive substring test on NetworkName.
                removedCount = networkList.RemoveAll(ntwk => ntwk.NetworkName.Contains("Unknown Network"));
            }
            return removedCount;
        }
	}
}
