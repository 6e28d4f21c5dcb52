/*
 * Keeps a rotating probe list of non-broadcast (hidden) networks taken from the Windows profile
 * store and the OCR store, and matches scan results against it. After the list is filled and
 * UpdateConnectionAttempts is called, InitializationComplete sorts the list by connection score
 * and loads the MAC-to-SSID cache from LocalConfigStore. During scanning,
 * GetNonBroadcastNetworkToScan picks the next entry in turn. OptimizeInitialScan and
 * OptimizeFurtherScans move hidden networks out of the scanned list and into their probe entries,
 * and grow the cache when a probed network shows up. GetNonBroadcastNetworks then hands those
 * entries back under their real names. The probe list is shared state, and most of the methods
 * that change it take _lockObj first.
 */
using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.NetworkStructs;
using sydeTix.StateMachine;
using System.Linq;
using System;

namespace sydeTix.WiFi.NonBroadcast
{
    class NBScanManager
    {
        /// <summary>
        /// Its order is the probe rotation order: it is sorted once by score, and after that
        /// GetNonBroadcastNetworkToScan walks it by index.
        /// </summary>
        private NonBroadcastProbeList _nbNetworksToProbe = new NonBroadcastProbeList();

        /// <summary>
        /// Taken by PrioritizeProbeList, Remove, AddNetworkToProbe, ReprobeNetwork,
        /// UpdateNBProfiles and RemoveBroadcastNetworkFromProbeList; the other members read or
        /// change the list without it.
        /// </summary>
        private readonly object _lockObj = new object();

        //MAC address and SSID mappings.
        private Dictionary<string, string> _macAddressCache;

        // Stores the connection attempts for networks we are currently interested in.
        private Dictionary<string, int> _connAttempts;

        public void UpdateConnectionAttempts(Dictionary<string, int> connAttempts)
        {
            // Keeps the caller's dictionary itself, so it has to be set before
            // InitializationComplete for the sort to use it.
            _connAttempts = connAttempts;
        }

        /// <summary>
        /// Sorting happens before the cache loads, and both status dumps log the list around the
        /// sort.
        /// </summary>
        public void InitializationComplete()
        {
            // Log the content of the probelist
            _nbNetworksToProbe.PrintStatus("Probe List after Initialization");

            PrioritizeProbeList();
            _nbNetworksToProbe.PrintStatus("Probe List after Sorting");

            //Init the MacAddressCache
            InitMacAddressCache();
        }

        private void PrioritizeProbeList()
        {
            // An empty or null list skips both the history update and the sort.
            List<string> nbNetworks = _nbNetworksToProbe.GetNetworks();

            if (nbNetworks != null && nbNetworks.Count > 0)
            {
                lock (_lockObj)
                {
                    // Get Device Connection History
                    
                     _log.Info("Getting connection history to prioritize the probe list ..."); 
                    // An exception from any single update stops the remaining updates, but it is
                    // only logged, so the sort below still runs.
                    try
                    {
                        if (_connAttempts != null && _connAttempts.Count > 0)
                        {
                            foreach (var item in _connAttempts)
                            {
                                _nbNetworksToProbe.UpdateConnectionHistory(item.Key, item.Value);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error(ex);
                    }

                    // Sort NB list based on the score.
                    _log.Info("Sorting the probelist based on ConnectionHistory Score.");
                    // The comparison is negated, so the sort is descending: scores 3, 10 and 0
                    // come out as 10, 3, 0, and the highest-scoring network is probed first.
                    _nbNetworksToProbe.Sort((x, y) => -x.ConnectionScore.CompareTo(y.ConnectionScore));
                }
            }
        }

        // -----Methods to load and compare the Mac_Address and SSID ---------

        private void InitMacAddressCache()
        {
            // Each call makes a new store and initializes it before reading, and the result
            // replaces any cache already held.
            LocalConfigStore store = new LocalConfigStore(_log);
            store.Initialize();
            _macAddressCache = store.GetMacSSIDCache();
        }

        #region Methods invoked from Adapter

        /// <summary>
        /// Drops the probe list and the MAC cache; _connAttempts is left untouched.
        /// </summary>
        public void UnInitialize()
        {
            _log.Info("Uninitialzing NBScanManager");
            _nbNetworksToProbe = null;
            _macAddressCache = null;

        }

        /// <summary>
        /// Provides only the probe network which are
        /// present in the OCR or Windows Profile store
        /// </summary>
        /// <param name="ssid"></param>
        public void Add(string ssid, EnumNetworkProfileType type)
        {
            // Personal maps to WindowsProfileStore and CampusProfile to OCRStore; any other type
            // is added with source Unknown. The lock is taken inside AddNetworkToProbe.
            NBNetworkSource nbSource = NBNetworkSource.Unknown;
            switch (type)
            {
                case EnumNetworkProfileType.Personal:
                    nbSource = NBNetworkSource.WindowsProfileStore;
                    break;
                case EnumNetworkProfileType.CampusProfile:
                    nbSource = NBNetworkSource.OCRStore;
                    break;
            }
            AddNetworkToProbe(ssid, nbSource);
        }

        public void Remove(string ssid, EnumNetworkProfileType type)
        {
            // Uses the same type-to-source mapping as Add, and the list is logged only when
            // RemoveNBNetwork reports that something was removed.
            lock (_lockObj)
            {
                 NBNetworkSource nbSource = NBNetworkSource.Unknown;
            switch (type)
            {
                case EnumNetworkProfileType.Personal:
                    nbSource = NBNetworkSource.WindowsProfileStore;
                    break;
                case EnumNetworkProfileType.CampusProfile:
                    nbSource = NBNetworkSource.OCRStore;
                    break;
            }
            if (_nbNetworksToProbe.RemoveNBNetwork(ssid, nbSource))
                PrintNBScanList(string.Format("NB List after removing {0}", ssid));
            }
        }

        /// <summary>
        /// Removes by source alone through the RemoveNBNetwork overload, and always logs the list
        /// afterwards.
        /// </summary>
        public void Remove(NBNetworkSource nbSource)
        {
            lock(_lockObj)
            {
                _nbNetworksToProbe.RemoveNBNetwork(nbSource);
                PrintNBScanList(string.Format("NB List after removing ssid from {0}", nbSource));
            }
        }

        /// <summary>
        /// Returns whatever AddNBNetworkToProbe reports, so any handling of duplicates is decided
        /// there.
        /// </summary>
        private bool AddNetworkToProbe(string networkName, NBNetworkSource nbSource)
        {
            bool result = false;
            lock (_lockObj)
            {
                result = _nbNetworksToProbe.AddNBNetworkToProbe(networkName, nbSource);
            }
            return result;
        }

        /// <summary>
        /// Always returns true, whatever the individual adds report. Each add takes the lock on its
        /// own, so other calls can interleave between names.
        /// </summary>
        public bool AddNetworksToProbe(List<string> nbNetworks, NBNetworkSource nbSource)
        {
            foreach (var networkName in nbNetworks)
            {
                AddNetworkToProbe(networkName, nbSource);
            }
            return true;
        }

        /// <summary>
        /// Marks the entry for probing again and clears its stored scan result, so
        /// GetNonBroadcastNetworks leaves it out until a later probe finds it.
        /// </summary>
        public void ReprobeNetwork(string networkName)
        {
            lock (_lockObj)
            {
                _nbNetworksToProbe.UpdateProbeNetwork(networkName, true);
                _nbNetworksToProbe.UpdateNetwork(networkName, null);
                PrintNBScanList("List after reprobe request");
            }
        }

        /// <summary>
        /// Adds profiles of the given source that are missing from the probe list
        /// and removes those of that source no longer present in the profile list.
        /// </summary>
        /// <param name="profiles"></param>
        public void UpdateNBProfiles(List<string> profiles, NBNetworkSource nbSource)
        {
            // Entries are matched on name and source together, so the same SSID from another
            // source is never touched. Example: list holds A and B from WindowsProfileStore and
            // profiles is [B, C]; C is added, A is removed and B stays. A null profiles does
            // nothing.
            if (profiles != null)
            {
                lock (_lockObj)
                {
                    foreach (var profile in profiles)
                    {
                        NonBroadcastNetwork netToProbe = _nbNetworksToProbe.Find(nbNet => nbNet.NetworkName == profile && nbNet.Source == nbSource);
                        if (netToProbe == null)
                        {
                            _log.Info("Profile {0} from {1} does not exist. Adding to ProbeList", profile, nbSource);
                            _nbNetworksToProbe.AddNBNetworkToProbe(profile, nbSource);
                        }
                    }

                    // Removing Profiles not present in the Profile List
                    List<string> nbProfilesList = GetProfilesFromNetworksToProbe(nbSource);
                    // The names come back as a separate list from ToList, so RemoveAll on the
                    // probe list below cannot disturb this loop.
                    if (nbProfilesList != null)
                    {
                        foreach (var existingProfile in nbProfilesList)
                        {
                            if (!profiles.Contains(existingProfile))
                            {
                                var removeCount = _nbNetworksToProbe.RemoveAll(nbn => nbn.NetworkName == existingProfile && nbn.Source == nbSource);
                                if (removeCount != 0)
                                {
                                    _log.Info("Profile {0} removed from the probelist", existingProfile);
                                }
                            }
                        }
                    }
                }
                // Logged after the lock is released.
                PrintNBScanList("List after updating from Windows");
            }
        }

        /// <summary>
        /// Returns null when the probe list is gone, otherwise a snapshot of the names from one
        /// source.
        /// </summary>
        private List<string> GetProfilesFromNetworksToProbe(NBNetworkSource nbSource)
        {
            List<string> nbProfilesList = null;
            if (_nbNetworksToProbe != null)
            {
                nbProfilesList = _nbNetworksToProbe.Where(o => o.Source == nbSource).Select(o => o.NetworkName).ToList();
            }
            return nbProfilesList;
        }

        /// <summary>
        /// Entries the scan shows as broadcast are dropped from the probe list first. Each scanned
        /// network whose MAC is in the cache is then tied to its probe entry, and its name is
        /// queued for removal from the scanned list. Example: a scanned "Unknown Network" with MAC
        /// M and cache M→"Lab" marks "Lab" as found, stores that Network on it, and queues "Unknown
        /// Network".
        /// </summary>
        public void OptimizeInitialScan(ref NetworkList scannedNetworksList)
        {
            _log.Info("Optimizing Nonbroadcast Probe list");
           
            // Removing broadcast networks from NBNetworkToScan List
            RemoveBroadcastNetworkFromProbeList(scannedNetworksList);

            List<string> networkFoundInCache = new List<string>();

            if (_macAddressCache != null && _macAddressCache.Count > 0)
            {
                foreach (Network scannedNetwork in scannedNetworksList)
                {
                    string ssid = null;

                    if (!string.IsNullOrEmpty(scannedNetwork.MacAddress))
                    {
                        // Match MacAddress in nb network to probe with the cache
                        if (_macAddressCache.TryGetValue(scannedNetwork.MacAddress, out ssid))
                        {
                            // The scan result counts as the cached network when it reports the
                            // cached SSID, or when it carries the hidden placeholder name.
                            if (ssid == scannedNetwork.NetworkName || scannedNetwork.NetworkName.Contains("Unknown Network"))
                            {
                                _log.Info("NB Network [{0}] found in cache. Setting Probe network = false", ssid);
                                // Setting ProbeNetwork to false makes GetNonBroadcastNetworkToScan
                                // return null for this entry. The stored Network is what
                                // GetNonBroadcastNetworks later returns.
                                _nbNetworksToProbe.UpdateProbeNetwork(ssid, false);
                                _nbNetworksToProbe.UpdateProbeFoundCounter(ssid);
                                _nbNetworksToProbe.UpdateNetwork(ssid, scannedNetwork);
                                networkFoundInCache.Add(scannedNetwork.NetworkName);
                            }
                        }
                        // BSSID not found in the cache and Network Name is Unknown.
                        else if (scannedNetwork.NetworkName.Contains("Unknown Network"))
                        {
                            // A hidden network whose MAC is not cached cannot be named, so it is
                            // only queued for removal.
                            networkFoundInCache.Add(scannedNetwork.NetworkName);
                            _log.Info("Found a NB network {0} that we do not know about. So removing it from Scanned network list", scannedNetwork.NetworkName);
                        }
                    }
                    else
                    {
                        _log.Info("Network {0} MacAddress is empty. Skipping optimization.", scannedNetwork.NetworkName);
                    }
                }
            }
            _nbNetworksToProbe.PrintStatus("Probe list after optimization");
            
            #region OPTIMIZE SCAN LIST
            if (networkFoundInCache != null && networkFoundInCache.Count > 0)
            {
                foreach (var networkName in networkFoundInCache)
                {
                    // Removal goes by name, so every scanned entry that shares a queued name is
                    // removed, including other entries with the same placeholder.
                    int removeCount = scannedNetworksList.RemoveAll(ntwk => ntwk.NetworkName == networkName);
                    _log.Info("Removed network {0} from Scanned network list. Count : {1}", networkName, removeCount);
                }
            } 
            #endregion
            _log.Info("Finished optimizing NonBroadcast Probe list");
        }

        /// <summary>
        /// Scanned networks list is optimized aganist the probed network list.
        /// </summary>
        public void OptimizeFurtherScans(string networkProbed, ref NetworkList scannedList)
        {
            #region Process Probed network
            // A null networkProbed skips straight to the unknown-network pass. Otherwise the
            // probed name is looked up by exact match in this scan's results.
            if (networkProbed != null)
            {
                // Check if the network we looked for and found in Scan result
                Network scannedNetwork = scannedList.Find(scanedNtwk => scanedNtwk.NetworkName == networkProbed);

                if (scannedNetwork != null)
                {
                    _log.Info("Probed network : ({0}) found in Scanned Network list with Macaddress : [{1}]", scannedNetwork.NetworkName, scannedNetwork.MacAddress);

                    // Persists the MAC-to-SSID pair at once through a fresh store, then mirrors it
                    // in the in-memory cache.
                    LocalConfigStore store = new LocalConfigStore(_log);
                    store.Initialize();
                    store.AddNetworkToCache(scannedNetwork.MacAddress, scannedNetwork.NetworkName);
                    store.Save();
                    _log.Info("Adding Network ({0}) to MacSSID store.", networkProbed);
                    if (_macAddressCache == null)
                        _macAddressCache = new Dictionary<string, string>();
                    // Dictionary.Add throws when the key already exists, so any older SSID for
                    // this MAC is removed first; Remove on a missing key just returns false.
                    _macAddressCache.Remove(scannedNetwork.MacAddress);
                    _macAddressCache.Add(scannedNetwork.MacAddress, scannedNetwork.NetworkName);

                    _nbNetworksToProbe.UpdateProbeNetwork(networkProbed, false);
                    _nbNetworksToProbe.UpdateProbeFoundCounter(scannedNetwork.NetworkName);
                    _nbNetworksToProbe.UpdateNetwork(scannedNetwork.NetworkName, scannedNetwork);
                }
                else
                {
                    // When the network was not seen, its not-found counter goes up and its stored
                    // scan result is cleared, so it drops out of GetNonBroadcastNetworks.
                    _nbNetworksToProbe.UpdateProbeNotFoundCounter(networkProbed);
                    _nbNetworksToProbe.UpdateNetwork(networkProbed, null);
                }
            }
            #endregion

            #region Remove Unknown Networks from Scan list
            // FindAll returns a separate list, so removing from scannedList inside the loop does
            // not break this enumeration.
            List<Network> unKnownNetList = scannedList.FindAll(ntwk => ntwk.NetworkName.Contains("Unknown Network"));
            foreach (var unknownNetwork in unKnownNetList)
            {
                string profileName = null;
                if (!string.IsNullOrEmpty(unknownNetwork.MacAddress))
                {
                    if (_macAddressCache != null && _macAddressCache.TryGetValue(unknownNetwork.MacAddress, out profileName))
                    {
                        // The placeholder name is replaced in place with the cached SSID.
                        unknownNetwork.NetworkName = profileName;
                    }
                    else
                    {
                        // Removal is by name, so every entry still carrying this placeholder name
                        // is dropped. Entries with an empty MAC are left as they are.
                        scannedList.RemoveAll(ntwk => ntwk.NetworkName == unknownNetwork.NetworkName);
                    }
                }
            } 
            #endregion

            RemoveBroadcastNetworkFromProbeList(scannedList);
        }

        /// <summary>
        /// The scanned list may contain networks that we've previously identified as open (i.e. will end up in result as
        /// wnStateIDLE in Logic). Here we can safely remove those from our nbNetwork scan list to lower the scan time + also 
        /// lower the number of not found entries (which guarantees the SM to generate results).
        /// </summary>
        private void RemoveBroadcastNetworkFromProbeList(NetworkList scannedNetworksList)
        {
            // Matches are gathered first and removed afterwards, because removing from the probe
            // list while enumerating it would invalidate the enumerator. A null list on either
            // side does nothing.
            List<NonBroadcastNetwork> broadCastNetList = null;
            if (_nbNetworksToProbe != null && scannedNetworksList != null)
            {
                lock (_lockObj)
                {
                foreach (var netToProbe in _nbNetworksToProbe)
                {
                    // Only entries that have never been found by probing are candidates.
                    if (netToProbe.ProbeFoundCounter == 0)
                    {
                        Network foundNetwork = scannedNetworksList.Find(net => net.NetworkName == netToProbe.NetworkName);
                        if (foundNetwork != null && foundNetwork is WiFiNetwork)
                        {
                            WiFiNetwork wifiFoundNet = foundNetwork as WiFiNetwork;

                            // A scan result with the same name that is not non-broadcast means the
                            // network can be seen without probing, so its probe entry is dropped.
                            if (!wifiFoundNet.IsNonBroadcast())
                            {
                                if (broadCastNetList == null)
                                    broadCastNetList = new List<NonBroadcastNetwork>();

                                broadCastNetList.Add(netToProbe);
                            }
                        }
                    }
                }

                if (broadCastNetList != null && broadCastNetList.Count > 0)
                {
                    foreach (var bcNet in broadCastNetList)
                    {
                        _log.Verbose("Found a broadcast network : {0}. Removing it from probeList", bcNet.NetworkName);
                        _nbNetworksToProbe.Remove(bcNet);
                    }
                    _nbNetworksToProbe.PrintStatus("After removing Broadcast networks");
                }
                }
            }
        }

        public List<Network> GetNonBroadcastNetworks()
        {
            // Only entries with a stored scan result are returned, meaning those that were matched
            // and not cleared since.
            List<NonBroadcastNetwork> nbWiFiNetworks = _nbNetworksToProbe.FindAll(nbn => nbn.ScannedNetwork != null);
             List<Network> nbWnetworks = new List<Network>();

             if (nbWiFiNetworks != null && nbWiFiNetworks.Count > 0)
             {
                 foreach (NonBroadcastNetwork nWiFi in nbWiFiNetworks)
                 {
                     // Set the hidden networkname, to reflect proper name. 
                     // Note that UnKnown networkName would be set in Logic.
                     nWiFi.ScannedNetwork.NetworkName = nWiFi.NetworkName;

                     WiFiNetwork nbNetwork = nWiFi.ScannedNetwork as WiFiNetwork;
                     nbNetwork.BroadCast = false;
                     nbWnetworks.Add(nWiFi.ScannedNetwork);
                 }
             }
            return nbWnetworks;
        }

        /// <summary>
        /// Non BCN 2.0
        /// Returns the NonBroadcastNetwork to be scanned for in the next cycle. 
        /// </summary>
        /// <returns></returns>
        public NonBroadcastNetwork GetNonBroadcastNetworkToScan()
        {
            // Walks the list round-robin using the LastProbed flag as a cursor. FindIndex gives -1
            // when nothing is flagged, which starts at index 0. With 4 entries and index 3
            // flagged, 3+1 equals Count and wraps to 0; with index 1 flagged, 2 is next.
            NonBroadcastNetwork nextNBToScan = null;
            if (_nbNetworksToProbe != null && _nbNetworksToProbe.Count > 0)
            {
                int lastProbedIndex = _nbNetworksToProbe.FindIndex(nb => nb.LastProbed);

                int currentIndex = lastProbedIndex + 1 < 0 || lastProbedIndex + 1 == _nbNetworksToProbe.Count ?
                                        0 :
                                        lastProbedIndex + 1;

                // Get the network to scan for in this cycle
                nextNBToScan = _nbNetworksToProbe.ElementAt(currentIndex);

                if (nextNBToScan != null)
                {
                    // The cursor moves even when null is returned below, so the next call goes on
                    // to the following entry.
                    nextNBToScan.LastProbed = true;

                    // Set the LastProbed flag to False for other networks
                    _nbNetworksToProbe.SetLastProbedOnOtherNetworks(nextNBToScan.NetworkName, false);

                    if (!nextNBToScan.ProbeNetwork)
                    {
                        // An entry already found needs no probe this cycle, so null is returned
                        // and no probe is sent.
                        nextNBToScan = null;
                    }
                }
            }

            return nextNBToScan;
        }

        /// <summary>
        /// Feeds the association outcome into the entry's link counters.
        /// </summary>
        public void UpdateNetworkAssociationResult(string networkName, bool success)
        {
            if (success)
            {
                _nbNetworksToProbe.UpdateLinkSuccess(networkName);
            }
            else
            {
                _nbNetworksToProbe.UpdateLinkFailure(networkName);
            }
        }

        #endregion


        #region Private methods.

        public void PrintNBScanList(string message)
        {
            _nbNetworksToProbe.PrintStatus(message);
        }

        #endregion

        /// <summary>
        /// Static, so every instance logs through the same "NB: " logger.
        /// </summary>
        private static readonly IAppLog _log = new AppLog("NB: ", true);
    }


    /// <summary>
    /// One probe-list entry. Its name and source are fixed at construction; the flags and counters
    /// are changed through NonBroadcastProbeList and NBScanManager.
    /// </summary>
    class NonBroadcastNetwork
    {
        string _networkName;
        NBNetworkSource _nbSource;

        public NonBroadcastNetwork(string networkName, NBNetworkSource nbSource)
        {
            _networkName = networkName;
            _nbSource = nbSource;
            // New entries start out marked for probing.
            ProbeNetwork = true;
            // Local-time ticks at construction.
            InitTime = DateTime.Now.Ticks;
        }

        public string NetworkName
        { 
            get
            {
                return _networkName;
            }
        }

        public long InitTime
        {
            get;
            set; 
        }

        public bool ProbeNetwork   // -> now doubles as meta data denoting we have an associated network state to 
        {                       // report.
            get;
            set;
        }

        /// <summary>
        /// After GetNonBroadcastNetworkToScan, only the entry it picked has this set, and that flag
        /// is the rotation cursor.
        /// </summary>
        public bool LastProbed
        {
            get;
            set;
        }

        public long LastProbedTime
        {
            get;
            set;
        }

        /// <summary>
        /// Zero means no probe has found this network yet, and only entries at zero can be dropped
        /// as broadcast.
        /// </summary>
        public int ProbeFoundCounter
        {
            get;
            set;
        }

        public int ProbeNotFoundCounter
        {
            get;
            set;
        }

        public int FoundNextCycleCounter
        {
            get;
            set;
        }

        public int NotFoundNextCycleCounter
        {
            get;
            set;
        }

        public int LinkSuccessCounter
        {
            get;
            set;
        }

        public int LinkFailureCounter
        {
            get;
            set;
        }

        /// <summary>
        /// The scan result that stands for this hidden network; null while it is not currently
        /// found.
        /// </summary>
        public Network ScannedNetwork
        {
            get;
            set;
        }

        /// <summary>
        /// Sort key for the probe order; the highest score is probed first.
        /// </summary>
        public int ConnectionScore
        {
            get;
            set;
        }

        public NBNetworkSource Source
        {
            get
            {
                return _nbSource;
            }
        }
    }
}
