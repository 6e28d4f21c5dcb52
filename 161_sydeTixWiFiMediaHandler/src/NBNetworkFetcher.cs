using sydeTix.EngineDefinitions;
using sydeTix.OCRConfigMgr;
using sydeTix.Logger;
using System;
using System.Collections.Generic;
using sydeTix.MobilityServiceDataAccess;
using sydeTix.NetworkStructs;


namespace sydeTix.WiFiMediaHandler
{
    /// <summary>
    /// This Class is used to fetch non broadcast networks from different sources.
    /// One source is the campus directory configuration (OCRConfigMgr).
    /// One source is NetworkAssess
    /// </summary>
    class NBNetworkFetcher
    {

        IAppLog _log = new AppLog(string.Empty, true);

        public NBNetworkFetcher()  { }

        /// <summary>
        /// The fuction fetches non broadcast networks from NetworkAssess.
        /// </summary>
        /// <returns>A list of network names of non-broadcast networks else null</returns>
        public List<string> GetNBNetworksFromDirectory()
        {
            List<string> nbnetworkList = null;

            // Returns null, not an empty list, when the store has no non-broadcast networks or the
            // fetch throws, so callers must check for null.
            using (NetworkStore store = new NetworkStore())
            {
                try
                {
                    NetworkList networkList = store.FetchNonBroadcastNetworks();
                    if (networkList != null)
                    {

                        if (networkList.Count > 0)
                        {
                            nbnetworkList = new List<string>();
                            // Separate non broadcasting network
                            foreach (Network net in (NetworkList)networkList)
                            {
                                // Several stored entries can share one network name. Only the
                                // first is kept, so each name appears once, in first-seen order.
                                if (!nbnetworkList.Contains(net.NetworkName))
                                {
                                    nbnetworkList.Add(net.NetworkName);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex.Message);
                }
            }
            return nbnetworkList;
        }

        /// <summary>
        /// This fucntion fetches non-broadcast networks from campus directory
        /// OCRConfigMgr.
        /// </summary>
        /// <returns>A list of network names for non-broadcast networks else null</returns>
        public List<string> GetNBCampusNetworks()
        {
            try
            {
                // An empty list means no hidden campus networks were found. Null, at the end,
                // means the lookup threw.
                List<string> nbCampusNetwork = new List<string>();

                List<string> ssidList = new List<string>();
                CampusNetworkConfigMgr campusDir = CampusNetworkConfigMgr.Instance;
                campusDir.GetWiFiNetworkSSIDList(ref ssidList);
                if (ssidList != null && ssidList.Count > 0)
                {
                    foreach (string ssid in ssidList)
                    {
                        // Each SSID starts from a new profile, so data read for one SSID is never
                        // reused for the next.
                        CampusNetworkProfile campNet = new CampusNetworkProfile();

                        // SSIDs whose data cannot be read are skipped rather than ending the whole
                        // loop.
                        if (campusDir.GetWiFiNetworkData(ssid, ref campNet))
                        {
                            if (campNet.NonBroadcast)
                            {
                                nbCampusNetwork.Add(ssid);
                            }
                        }
                    }
                }

                // Duplicates are not removed here, unlike GetNBNetworksFromDirectory.
                return (nbCampusNetwork);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return null;
        }
    }

}
