/*
 * Turns scanned WiFi networks into scored OpenMobileNetwork objects and dispatches them as one
 * WiFiNetworksEvent per scan. Networks are matched against a cache by Key and DeviceID: the first
 * time, a network gets directory data from the provisioned-network store, provider type, auth
 * account and confidence, and is then cached. Later scans clone the cached entry and refresh only
 * signal, history and provisioner scores plus a set of reset flags. Separately, connection-history
 * events for WiFi networks are rescored for confidence and re-sent as NetworkAssessedEvent.
 * ClearCharacterizerCache empties the cache, so the next scan redoes the full setup for every
 * network.
 */
using System.Collections.Generic;
using sydeTix.AdapterCommon;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.EngineConfigData;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.GenericMediaHandler;
using sydeTix.Logger;
using sydeTix.MobilityService.Events;
using sydeTix.MobilityServiceDataAccess;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.NetworkStructs;
using System.IO;

namespace sydeTix.WiFiMediaHandler
{
    public class WiFiNetworkCharacterizer : AbstractNetworkCharacterizer
    {
        delegate void ConnectionHistoryUpdatedDelegate(ConnectionHistoryUpdatedEvent evt);
        static private readonly IAppLog _log = new AppLog("WiFiNtwkChar: ", true);
        /// <summary>
        /// Cache of fully set-up networks, identified by Key plus DeviceID; new entries are added
        /// only in PerformCharacterization and removed only by ClearCharacterizerCache.
        /// </summary>
        private readonly List<OpenMobileNetwork> _characterizedNetworks = new List<OpenMobileNetwork>();
        private NetworkAssessHelper _networkAssessHelper = new NetworkAssessHelper();

		/// <summary>
		/// Each instance loads the assessment config and registers its own history handler with the
		/// dispatcher, so creating several characterizers means several handlers receive each
		/// event.
		/// </summary>
		public WiFiNetworkCharacterizer():base(EnumMediaType.WiFi)
        {
            _networkAssessHelper.SetNetworkAssessConfig();
            // Register for ConnectionHistoryUpdated event from AssessmentMgr
            MobilityEngineEventDispatcher.RegisterEvent(new ConnectionHistoryUpdatedDelegate(HandleConnectionHistoryUpdate));
		}

        /// <summary>
        /// Empties each cached network's _matchingNetworks list before dropping the cache, so
        /// directory clones made for it are released too; an empty cache is left as is and nothing
        /// is logged.
        /// </summary>
        public void ClearCharacterizerCache()
        {
            if (_characterizedNetworks != null && _characterizedNetworks.Count > 0)
            {
                foreach (OpenMobileNetwork ommNwk in _characterizedNetworks)
                {
                    ommNwk._matchingNetworks.Clear();
                }

                _characterizedNetworks.Clear();

                _log.Verbose("Cleared Characterizer Cache");
            }
        }
        
        /// <summary>
        /// Only WiFi networks are handled; events carrying a null network or another media type are
        /// ignored without logging.
        /// </summary>
        private void HandleConnectionHistoryUpdate(ConnectionHistoryUpdatedEvent evt)
        {
            OpenMobileNetwork network = evt.Network;
            if (null != network && network.MediaType == EnumMediaType.WiFi)
            {
                _networkAssessHelper.SetNetworkConfidence(network);

                _log.Info("Dispatching WiFiNetwork after NetworkAssessment : {0}", network.NetworkName);
                MobilityEngineEventDispatcher.DispatchEvent(new NetworkAssessedEvent(network));
            }
        }

        /// <summary>
        /// A NetworkCharacterizer is responsible to create a OpenMobileNetwork by collecting more details about
        /// that Network. Please refer to the CharacterizedNetwork and NetworkCollector for more information.
        /// This is in all place to dispatch an event of WifiNetworksAvailableEvent.
        /// </summary>
        public override void PerformCharacterization(NetworkList networks)
        {
            // Get the Characterized networks
            List<OpenMobileNetwork> charNetworks = null;

            NepDictionary nepMap = null;

            // Only names of networks not yet in the cache are looked up, since cached networks
            // keep the directory data they were given the first time.
            var networkNames = new List<string>();
            if (networks != null)
            {
                for (int i = 0; i < networks.Count; i++)
                {
                    NetworkStructs.Network network = networks[i];
                    if (_characterizedNetworks.Find(o => o.Key == network.Key && o.DeviceID == network.DeviceID) == null)
                    {
                        networkNames.Add(network.NetworkName);
                    }
                }
            }

            // When every scanned network is already cached, no store lookup happens and nepMap
            // stays null, which no later step needs because only new networks read it.
            if (networkNames != null && networkNames.Count > 0)
            {
                using (var networkStore = new NetworkStore())
                {
                    networkStore.GetProvisionedNetworks(networkNames, out nepMap); 
                }
            }            

            // For a null or empty scan charNetworks stays null, and a WiFiNetworksEvent carrying
            // null is still dispatched below.
            if (networks != null && networks.Count > 0)
            {
                charNetworks = new List<OpenMobileNetwork>();

                // Account data is read once per scan and reused for every new network's auth
                // setup.
                var masterAccountName = MultiAccountMgr.Instance.GetMasterAccountName(false);
                var hasACACredentials = MultiAccountMgr.Instance.HasACACredentials();

                foreach (NetworkStructs.Network net in networks)
                {
                    // A cache hit requires both Key and DeviceID to match, so the same network
                    // seen through two devices is set up and cached twice.
                    OpenMobileNetwork omNetwork = _characterizedNetworks.Find(o => o.Key == net.Key && o.DeviceID == net.DeviceID);
                    OpenMobileNetwork omNet = null;
                    if (omNetwork != null)
                    {
                        // The cached entry is cloned so this scan's signal, scores and flags are
                        // written to the copy; the cached object keeps its first-scan values.
                        omNet = (OpenMobileNetwork) omNetwork.Clone();                        

                        omNet.SignalStrengthBars = GetSignalBars(net.SignalStrength);
                        omNet.SignalStrengthScore = ContributorScores.SignalWeight*
                                                    GetSignalStrengthScore(net.SignalStrength);
                        omNet.Network.SignalStrength = net.SignalStrength;
                        var connectionScore = GetConnectionScore(omNet);
                        omNet.HistoryScore = ContributorScores.ConnHistoryWeight*connectionScore;

                        SetProviderType(omNet, net);

                        int provisionerScore = GetProvisionerScore(omNet.NetworkProvider, omNet.DirPriority);
                        double provisionerTypeScore = provisionerScore*ContributorScores.ProvisionerWeight;
                        omNet.ProvTypeScore = provisionerTypeScore;
                        omNet.AllowAutoConnect = true;

                        // AllowAutoConnect defaults to true and follows the directory's
                        // AutoConnectEnabled only when a directory with this DirID is configured.
                        if (omNet.DirID != null)
                        {
                            var dirProperties = ConfigMgr.ConfigManager.ConfigManagerInstance.GetDirectory(omNet.DirID);
                            if (dirProperties != null)
                            {
                                omNet.AllowAutoConnect = dirProperties.AutoConnectEnabled;
                            }
                        }

                        // Initializing different properties
						omNet.AllowConnect = true;
						omNet.EnableNetwork = true;
						omNet.ShowAsDisabled = false;
						omNet.IgnoreAmIOn = false;
						omNet.HomeNetwork = false;
						omNet.SortPriorityScore = 0;
						omNet.AllowVPNAutoConnect = true;
						omNet.PhoneOrMifiNetwork = false;
					    omNet.IsTransformed = false;
                    }
                    else
                    {
                        // New networks are the only ones given a MediaTypeScore; the cached path
                        // keeps the value carried in the clone.
                        omNet = new OpenMobileNetwork(net)
                                    {
                                        MediaTypeScore = ContributorScores.MediaWeight*MediaScore,
                                        SignalStrengthBars = GetSignalBars(net.SignalStrength),
                                        SignalStrengthScore = ContributorScores.SignalWeight*
                                                              GetSignalStrengthScore(net.SignalStrength)
                                    };
                        omNet.Network.SignalStrength = net.SignalStrength;
                        double connectionScore = GetConnectionScore(omNet);
                        omNet.HistoryScore = ContributorScores.ConnHistoryWeight*connectionScore;

                        // Fills directory fields from the provisioned entries; this must run
                        // before SetProviderType, which reads DirID, and before the provisioner
                        // score, which reads DirPriority.
                        SetDirectoryProperties(net, nepMap, omNet);

                        SetProviderType(omNet);

                        int provisionerScore = GetProvisionerScore(omNet.NetworkProvider, omNet.DirPriority);

                        double provisionerTypeScore = provisionerScore*ContributorScores.ProvisionerWeight;
                        omNet.ProvTypeScore = provisionerTypeScore;
						// For 802.1x networks the account and auth format set from the directory
						// are kept and SetAuthInfoForNtwk is skipped.
						WiFiNetwork wifiNetwork = (WiFiNetwork)omNet.Network;
						if (!wifiNetwork.Is8021x)
                        SetAuthInfoForNtwk(masterAccountName, hasACACredentials, omNet);
                        omNet.MNAATEnabled = MNAATEnabled;
                        _networkAssessHelper.SetNetworkConfidence(omNet);
                        // The same object added to the cache is returned in this scan's list; only
                        // later scans work on clones.
                        _characterizedNetworks.Add(omNet);
                    }

                    // Set all the connection sharing policies
                    SetConnectionSharingPolicies(omNet);
                    charNetworks.Add(omNet);
                }
            }

            // Post the Event
            _log.Verbose("Dispatching WifiNetworks after Characterization : {0}", charNetworks == null ? 0 : charNetworks.Count);
            MobilityEngineEventDispatcher.DispatchEvent(new WiFiNetworksEvent(charNetworks));
        }

		/// <summary>
		/// Picks the provisioned entries for this network's name and media and applies them; when
		/// more than one matches, only the first entry per DirectoryKey is kept. The first kept
		/// entry fills omNetwork itself and each further one fills a clone stored in
		/// omNetwork._matchingNetworks. Example: entries with keys A, B, A give two kept entries,
		/// so omNetwork takes A's values and one clone takes B's.
		/// </summary>
		private static void SetDirectoryProperties(NetworkStructs.Network net, NepDictionary nepDict, OpenMobileNetwork omNetwork)
		{
            var matchingNepInfos = new List<NepInfo>();
            if (null != nepDict)
            {
                var nepInfos = nepDict.GetMatchingNeps(net.NetworkName, net.MediaType);
                // With zero or one match the list is used as returned, possibly null, which the
                // check below treats as no directory data.
                if (null != nepInfos && nepInfos.Count > 1)
                {
                    var dirIds = new List<string>();
                    foreach (NepInfo nepInfo in nepInfos)
                    {
                        if (!dirIds.Contains(nepInfo.DirectoryKey))
                        {
                            matchingNepInfos.Add(nepInfo);
                            dirIds.Add(nepInfo.DirectoryKey);
                        }
                    }
                }
                else
                    matchingNepInfos = nepInfos;
            }

            if (null != matchingNepInfos && matchingNepInfos.Count > 0)
            {
                for (int i = 0; i < matchingNepInfos.Count; i++)
                {
                    if (i == 0)
                    {
                        SetDirectoryProperties(matchingNepInfos[i], omNetwork);
                    }
                    else
                    {
                        // The clone is taken after the first entry was applied, so any field the
                        // next entry does not set keeps the first entry's value.
                        var omNet = (OpenMobileNetwork)omNetwork.Clone();
                        SetDirectoryProperties(matchingNepInfos[i], omNet);
                        omNetwork._matchingNetworks.Add(omNet);
                    }
                }
            }
		}

        /// <summary>
        /// Copies one provisioned entry's directory fields onto the network; a null entry leaves it
        /// unchanged.
        /// </summary>
        private static void SetDirectoryProperties(NepInfo nepInfo, OpenMobileNetwork omNetwork)
		{
			if (null != nepInfo)
			{
                // Check for user override
				string accountName = string.Empty;
		        bool isUserOverride = false;
				using (var provider = new NetworkStore())
				{
					// A registry override for this network name replaces the entry's account and
					// clears Usid use, iSEEL, prefix and suffix.
					isUserOverride = provider.CheckRegForAccountOverride(omNetwork.NetworkName, ref accountName);
				}
                if (isUserOverride)
                {
                    omNetwork.DirAccount = accountName;
                    omNetwork.DirUseUsidInAuthString = false;
					omNetwork.DiriSEELEnabled = false;
					omNetwork.DirPrefix = string.Empty;
					omNetwork.DirSuffix = string.Empty;
                }
                else
                {
                    // When ACA credentials exist and the entry's account is the master account,
                    // the ACA account is used with an empty auth format instead.
                    if (MultiAccountMgr.Instance.HasACACredentials() &&
                        MultiAccountMgr.Instance.GetMasterAccountName(false).Equals(nepInfo.DirAccount))
                    {
                        _log.Info("setting ACA account for Network={0}", omNetwork.NetworkName);
                        omNetwork.DirAccount = MultiAccountMgr.Instance.GetACAAccountName();
                        omNetwork.DirAuthFormat = string.Empty;
                    }
                    else
                    {
                        omNetwork.DirAccount = nepInfo.DirAccount;
                    }
					omNetwork.DiriSEELEnabled = nepInfo.DirISeelEnabled;
					omNetwork.DirPrefix = nepInfo.DirPrefix;
					omNetwork.DirSuffix = nepInfo.DirSuffix;
                }
				omNetwork.DirAuthMethod = nepInfo.DirAuthMethod;
				omNetwork.DirBroadcast = nepInfo.DirBroadcast;
                string icon = nepInfo.DirIcon;
                // An icon value that is not an existing file is treated as relative to the active
                // profile path.
                if (!string.IsNullOrEmpty(icon) && !File.Exists(icon))
                {
                    var activeProfilePath = galroLor.ActivePath.GetActiveProfilePath();
                    icon = Path.Combine(activeProfilePath, icon);
                }
				omNetwork.DirIcon = icon;
                omNetwork.DirID = nepInfo.DirID;
                omNetwork.DirKeyIndex = nepInfo.DirKeyIndex;
                omNetwork.DirKeyValue = nepInfo.DirKeyValue;
                omNetwork.DirNetworkID = nepInfo.NepID;
				omNetwork.DirSecurity = nepInfo.DirSecurity;
				omNetwork.DirPriority = nepInfo.DirectoryPriority;
				omNetwork.DirLocalContentURL = nepInfo.DirLocalContentURL;
				omNetwork.DirINPR = nepInfo.DirINPR;

                // Unlike the cached path, a missing directory here sets AllowAutoConnect to true
                // explicitly.
                var directory = ConfigManager.ConfigManagerInstance.GetDirectory(omNetwork.DirID);
                if (null != directory)
                {
                    omNetwork.AllowAutoConnect = directory.AutoConnectEnabled;
                    _log.Verbose("AutoConnectEligible = {0} for Network = {1}",
                                    omNetwork.AllowAutoConnect, omNetwork.NetworkName);
                }
                else
                    omNetwork.AllowAutoConnect = true;
			}
		}

		private static void SetProviderType(OpenMobileNetwork omNetwork)
		{
			SetProviderType(omNetwork, omNetwork.Network);
		}

		private static void SetProviderType(OpenMobileNetwork omNetwork, NetworkStructs.Network network)
		{
			// With no directory, a saved profile name marks the network PERSONAL, otherwise
			// UNKNOWN.
			if (string.IsNullOrEmpty(omNetwork.DirID))
                omNetwork.NetworkProvider = ProfileExists(network) ? EnumProviderType.PERSONAL : EnumProviderType.UNKNOWN;
            else
                omNetwork.NetworkProvider = EnumProviderType.SYDETIX;
		}

        /// <summary>
        /// True when the WiFi network has a non-empty ProfileName.
        /// </summary>
        private static bool ProfileExists(NetworkStructs.Network network)
		{
			bool retVal = false;
		    var wifiNwk = (WiFiNetwork) network;
            if (null != network)
                retVal = (!string.IsNullOrEmpty(wifiNwk.ProfileName));

			return retVal;
		}

        /// <summary>
        /// Chooses the account and auth format for a non-802.1x network. A registry override keeps
        /// the DirAccount already set and disables Usid use; otherwise the directory's auth info is
        /// used, falling back to the media's. If ACA credentials exist, there is no override, and
        /// the account is empty or equals the master account, the ACA account with an empty format
        /// wins. Otherwise an empty account becomes the master account when there is no directory,
        /// or when the directory auth method starts with one of three listed prefixes.
        /// </summary>
        private void SetAuthInfoForNtwk(string masterAcctName, bool hasACACredentials, OpenMobileNetwork omnetwork)
        {
            string accName = string.Empty;
            string authFormat = string.Empty;
            var provider = new NetworkStore();
            string uName = string.Empty;
            bool isUserOverride = provider.CheckRegForAccountOverride(omnetwork.NetworkName, ref uName);
            if (isUserOverride)
            {
                accName = omnetwork.DirAccount;
                omnetwork.DirUseUsidInAuthString = false;
            }
            else
            {
                omnetwork.DirUseUsidInAuthString = GetUsidflagForNtwk(omnetwork);
                var configMgr = ConfigManager.ConfigManagerInstance;
                if (!configMgr.GetAuthInfoByDirectory(omnetwork.DirID, out accName, out authFormat))
                    configMgr.GetAuthInfoByMedia(omnetwork.MediaType, out accName, out authFormat);
            }
            // Example: no override, ACA credentials present and the config returns the master
            // account name; the account becomes the ACA account and the format is cleared.
            if (hasACACredentials && (string.IsNullOrEmpty(accName) || accName.Equals(masterAcctName)) && !isUserOverride)
            {
                accName = MultiAccountMgr.Instance.GetACAAccountName();
                authFormat = string.Empty;
            }
            else
            {
                if (string.IsNullOrEmpty(accName))
                {
                    // With a directory whose auth method has none of the listed prefixes, the
                    // account stays empty.
                    if (!string.IsNullOrEmpty(omnetwork.DirID))
                    {
                        if (!string.IsNullOrEmpty(omnetwork.DirAuthMethod) && (omnetwork.DirAuthMethod.StartsWith("GI") || omnetwork.DirAuthMethod.StartsWith("GC") || omnetwork.DirAuthMethod.StartsWith("CG")))
                            accName = masterAcctName;
                    }
                    else
                        accName = masterAcctName;
                }
            }
            // Both values are always written, so a previous DirAuthFormat is replaced even when
            // the new one is empty.
            omnetwork.DirAccount = accName;
            omnetwork.DirAuthFormat = authFormat;
        }
    }
}
