using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.MobilityServiceDataAccess;
using sydeTix.NetworkAssess;
using System;
using System.Collections.Generic;
using System.IO;

namespace sydeTix.WiFiMediaHandler
{
    /// <summary>
    /// This Class is used to interface with NetworkAssess. 
    /// It helps in setting the NetworkAssess Configuration, 
    /// getting the WiFi Connection History, and setting the 
    /// AssessParams.
    /// </summary>
    class NetworkAssessHelper
    {
        readonly IAppLog _log = new AppLog("WiFiNtwkChar:NetworkAssessHelper ", true);

        readonly NetworkAssessHandler _networkAssessHandler = new NetworkAssessHandler();

        /// <summary>
        /// Creates a Network Assess Config Param used configuration on Network Assess
        /// </summary>
        public void SetNetworkAssessConfig()
        {
            string networkAssessFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"NGC\Logs");
            // SetAssessConfig receives a folder path ending in a separator, for example
            // "...\NGC\Logs\".
            networkAssessFilePath += @"\";

            bool setConfigReturn = _networkAssessHandler.SetAssessConfig(networkAssessFilePath);

            _log.Info("NetworkAssess SetConfig return={0}", setConfigReturn);
        }

        /// <summary>
        /// Gets the the WiFi Connection History and stores in a list of RecentWiFiConnectionHistory
        /// </summary>
        /// <param name="omNetwork">A OpenMobileNetwork object</param>
        /// <returns>List of RecentWiFiConnectionHistory</returns>
        public List<RecentWiFiConnectionHistory> GetRecentWiFiConnectionHistory(OpenMobileNetwork omNetwork)
        {
            List<RecentWiFiConnectionHistory> listCnnHistory = new List<RecentWiFiConnectionHistory>();
            VenueHistoryStore vhStore = new VenueHistoryStore();
            vhStore.GetRecentWifiConnectionHistory(omNetwork, listCnnHistory);
            return listCnnHistory;
        }

        /// <summary>
        /// Assess the OpenMobileNetwork to find whether the network is good or poor.
        /// The OpenMobileNetwork's OCN property will have value of 0-6, where 0 is poor and 6 is good.
        /// If the value is -1, assessment was incomplete
        /// </summary>
        /// <param name="omNtwk">OpenMobileNetwork object</param>
        /// <returns>Nothing</returns>
        public void SetNetworkConfidence(OpenMobileNetwork omNtwk)
        {
            SetNetworkConfidenceEach(omNtwk);

            // applying for matching networks too.
            foreach (OpenMobileNetwork ntwk in omNtwk._matchingNetworks)
            {
                SetNetworkConfidenceEach(ntwk);
            }
        }

        private void SetNetworkConfidenceEach(OpenMobileNetwork omNtwk)
        {
            // -1 means the assessment was incomplete. It remains the value when DirID is empty or
            // any step throws, because OCN is assigned after the try block.
            int confidenceLevel = -1;

            try
            {
                if (!string.IsNullOrEmpty(omNtwk.DirID))
                {
                    // ASSUMPTION: DirINPR value ranges from 0 to 100, with 0 being the lowest confidence for changes and 100 being the highest. 
                    // DirINPR value -1 corresponds to 100% higher value - more important(for NetworkAssess).
                    int dirConfidenceLevel = omNtwk.DirINPR;
                    // A DirINPR of -1 is sent as 100. Any other value, for example 40, is passed
                    // through unchanged.
                    int recConfidenceLevel = dirConfidenceLevel == -1 ? 100 : dirConfidenceLevel;

                    #region Populate  NetworkAssesment params
                    NetworkAssessParams assessParams = new NetworkAssessParams
                    {
                        NetworkName = omNtwk.NetworkName,
                        DirConfidenceLevel = recConfidenceLevel
                    };
                    // This must run before GetHotspotListing below, which reads the IsWhitelisted
                    // and IsBlacklisted flags this call sets.
                    UpdateAssessmentRating(omNtwk.NetworkName, omNtwk.MacAdress, assessParams);
                    List<RecentWiFiConnectionHistory> connectionHistory = GetRecentWiFiConnectionHistory(omNtwk);
                    assessParams.ClientHistory = new ClientHistoryParams { ConnectionHistoryCount = connectionHistory.Count, ConnectionHistory = connectionHistory };

                    // Connection history is fetched once and used both for the assess params and
                    // for the history availability, so both see the same entries.
                    omNtwk.SetAssessParams(GetHotspotListing(assessParams), GetHotspotAvailability(), GetHistoryAvailability(connectionHistory));

                    #endregion
                    // The return code is only logged. Whatever confidenceLevel the handler leaves
                    // becomes OCN.
                    int funcRetVal = _networkAssessHandler.AssessNetwork(assessParams, ref confidenceLevel);
                    _log.Info("AssessNetwork for {0} return={1} confidence={2}", omNtwk.NetworkName, funcRetVal, confidenceLevel);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            omNtwk.OCN = confidenceLevel;
        }

        private void UpdateAssessmentRating(string ssid, string mac, NetworkAssessParams assessParams)
        {
            ulong macValue = GetMAC(mac);
            using (BrownListStore blstore = new BrownListStore())
            {
                // Both lists are checked with the same SSID and MAC. A network can be on both,
                // which GetHotspotListing reports as "both".
                assessParams.IsWhitelisted = blstore.IsWhitelisted(ssid, macValue);
                assessParams.IsBlacklisted = blstore.IsBlacklisted(ssid, macValue);
            }
        }

        private ulong GetMAC(string macAddress)
        {
            // A null or empty MAC becomes 0 and is still used for the list lookups.
            if (!string.IsNullOrEmpty(macAddress))
            {
                string macAdress = macAddress.Replace(":", "");
                // Colons are removed and the rest is parsed as hex, for example
                // "00:1A:2B:3C:4D:5E" becomes 0x001A2B3C4D5E. Any other separator or non-hex text
                // throws, and the caller then leaves OCN at -1.
                return Convert.ToUInt64(macAdress, 16);

            }
            return 0;
        }

        /// <summary>
        /// This function determines the availablity of recent connection history status of a given network
        /// </summary>
        /// <returns>Availability of connection history, "none"= not available, "positive"=At lease on successful attempts, "negative"= all failed connection attempts</returns>
        public string GetHistoryAvailability(List<RecentWiFiConnectionHistory> connectionHistory)
        {
            var availability = NetworkAssessConstants.HISTORY_AVAILABILITY_NONE;

            for (int iCnt = 0; iCnt < connectionHistory.Count; iCnt++)
            {
                RecentWiFiConnectionHistory cnnHistory = connectionHistory[iCnt];
                // A success counts as positive only when it was not an inherited (already connected) one.
                // The first such success wins and stops the scan. Example: [Failed, Success] gives
                // "positive", while [Failed, Success/INHERITED_CONNECTION] gives "negative".
                if (cnnHistory.ConnectionStatus == (int)ManagedLibWrapper.CONNECTION_STATUS.SUCCESS_CODE && cnnHistory.ConnectionStatusCode != (int)ManagedLibWrapper.CONNECTION_STATUS_CODE.INHERITED_CONNECTION)
                {
                    availability = NetworkAssessConstants.HISTORY_AVAILABILITY_POSITIVE;
                    break;
                }
                // Failures only set "negative" and never override an earlier positive, because the
                // loop has already stopped by then. An empty list gives "none".
                if (cnnHistory.ConnectionStatus == (int)ManagedLibWrapper.CONNECTION_STATUS.FAILURE_CODE)
                {
                    availability = NetworkAssessConstants.HISTORY_AVAILABILITY_NEGATIVE;
                }
            }

            return availability;
        }

        /// <summary>
        /// This function determines the availability of hotspot data
        /// </summary>
        /// <returns>"none"= hotspotdata not available, "yes" it is available</returns>
        public string GetHotspotAvailability()
        {
            // This always reports "none", so SetAssessParams never receives "yes" or "no".
            var availability = NetworkAssessConstants.HOTSPOT_AVAILABILITY_NONE;
            // hot spot tests are not included for now.
            return availability;
        }

        /// <summary>
        /// This function determines the availability of whitelist or blacklist validation status
        /// </summary>
        /// <param name="assessParams">NetworkAssess parameters</param>
        /// <returns>
        /// "none" = If neither in whitelist or blacklist
        /// "whiteList"= It is in whiteList
        /// "blackList"= It is in blackList
        /// "both" = It is in both lists
        /// </returns>
        public string GetHotspotListing(NetworkAssessParams assessParams)
        {
            if (assessParams != null)
            {
                // "both" is checked first, because each flag alone would otherwise match one of
                // the single-list results.
                if (assessParams.IsBlacklisted && assessParams.IsWhitelisted) return NetworkAssessConstants.HOTSPOT_LISTING_BOTH;
                if (!assessParams.IsBlacklisted && !assessParams.IsWhitelisted) return NetworkAssessConstants.HOTSPOT_LISTING_NONE;
                if (assessParams.IsBlacklisted) return NetworkAssessConstants.HOTSPOT_LISTING_BLACKLIST;
                return NetworkAssessConstants.HOTSPOT_LISTING_WHITELIST;
            }
            // A null params object is treated as being on neither list.
            return NetworkAssessConstants.HOTSPOT_LISTING_NONE;
        }

        public void SetNetworkConfidenceTest(ref OpenMobileNetwork omNtwk)
        {
            omNtwk.OCN = omNtwk.NetworkName.GetHashCode() % 7 - 1;
        }

        public static class NetworkAssessConstants
        {
            public const string HISTORY_AVAILABILITY_NONE = "none";
            public const string HISTORY_AVAILABILITY_POSITIVE = "positive";
            public const string HISTORY_AVAILABILITY_NEGATIVE = "negative";

            public const string HOTSPOT_AVAILABILITY_YES = "yes";
            public const string HOTSPOT_AVAILABILITY_NO = "no";
            public const string HOTSPOT_AVAILABILITY_NONE = "none";

            public const string HOTSPOT_LISTING_NONE = "none";
            public const string HOTSPOT_LISTING_WHITELIST = "whiteList";
            public const string HOTSPOT_LISTING_BLACKLIST = "blackList";
            public const string HOTSPOT_LISTING_BOTH = "both";

            public const string APP_VISIBILITY_FOREGROUND = "foreground";
            public const string APP_VISIBILITY_BACKGROUND = "background";

        }
    }

}
