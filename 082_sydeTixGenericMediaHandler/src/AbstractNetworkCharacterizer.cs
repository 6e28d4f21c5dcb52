/*
 * Loads network scoring settings from the configuration manager once, during construction. It
 * offers helpers that turn a network's signal strength, venue connection history and provisioner
 * type into scores for the derived PerformCharacterization. The properties have private setters
 * and are filled only by the Init methods, so an existing instance does not see later
 * configuration changes. If the configuration manager is null, every setting keeps its default
 * value.
 */
using System;
using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.ConfigMgr;
using sydeTix.NetworkStructs;
using sydeTix.EngineDefinitions;
using sydeTix.MobilityServiceDataAccess;

namespace sydeTix.GenericMediaHandler
{
    public abstract class AbstractNetworkCharacterizer : IAbstractNetworkCharacterizer
    {
        /// <summary>
        /// Keys looked up in the per-media and per-band configuration dictionaries.
        /// </summary>
        private const string MEDIA_SCORE = "Score";
        private const string SIGNAL_BAR_MIN = "Min";
        private const string SIGNAL_BAR_MAX = "Max";
        private const string SIGNAL_BAR_SCORE = "Score";
        private const string SIGNAL_BAR_NUM = "NoOfBars";
        public const int MIN_SCORE = -100;
        public const int MAX_SCORE = 100;

        public abstract void PerformCharacterization(NetworkList networks);

        protected int MediaScore { get; private set; }
        protected Contributors ContributorScores { get; private set; }
        protected ConnectionHistory ConnectionHistoryScores { get; private set; }
        protected Dictionary<string, int> ProvisionerScores { get; private set; }
        protected List<SignalBarData> SignalBarScores { get; private set; }
        protected EnumMediaType MediaType { get; private set; }
        protected bool MNAATEnabled { get; private set; }

        public AbstractNetworkCharacterizer(EnumMediaType mediaType)
        {
            MediaType = mediaType;
            InitConfiguration();
        }

        /// <summary>
        /// Each Init method fills one group of properties from the same configuration manager.
        /// </summary>
        private void InitConfiguration()
        {
            ConfigManager configMgr = ConfigManager.ConfigManagerInstance;
            if (null != configMgr)
            {
                InitContributorsWeight(configMgr);
                InitMediaScore(configMgr);
                InitSignalBarScores(configMgr);
                InitConnectionHistoryScores(configMgr);
                InitProvisionerScores(configMgr);
                InitMNAATEnabled(configMgr);
            }
        }

        private void InitContributorsWeight(ConfigManager configMgr)
        {
            ContributorScores = new Contributors
            {
                MediaWeight = configMgr.GetMediaTypeWeightage(),
                SignalWeight = configMgr.GetSignalStrengthWeightage(),
                ConnHistoryWeight = configMgr.GetConnectionHistoryWeightage(),
                ProvisionerWeight = configMgr.GetProvisionerTypeWeightage()
            };
        }

        private void InitMediaScore(ConfigManager configMgr)
        {
            Dictionary<string, object> mediaScores = configMgr.GetMediaSettings();
            if (null != mediaScores && mediaScores.ContainsKey(MediaType.ToString()))
            {
                // Settings are nested: the outer dictionary is keyed by the media type name, and
                // the inner one holds the value under "Score". If either level is missing,
                // MediaScore stays 0.
                Dictionary<string, object> mediaScore = mediaScores[MediaType.ToString()] as Dictionary<string, object>;
                if (null != mediaScore)
                {
                    object objMediaScore;
                    mediaScore.TryGetValue(MEDIA_SCORE, out objMediaScore);
                    if (null != objMediaScore)
                    {
                        // Unboxing cast: the stored value must be a boxed int.
                        MediaScore = (int)objMediaScore;
                    }
                }
            }
        }

        private void InitSignalBarScores(ConfigManager configMgr)
        {
            List<object> signalStrength = ConfigManager.ConfigManagerInstance.GetSignalBarSettings();
            if (null != signalStrength)
            {
                SignalBarScores = new List<SignalBarData>();
                // Each entry is a dictionary describing one signal band. Null entries are skipped,
                // and the bands keep the configured order that GetSignalBarDataOrDefault searches.
                foreach (Dictionary<string, object> signalBar in signalStrength)
                {
                    if (null != signalBar)
                    {
                        object signalBarMin, signalBarMax, signalBarScore, signalBarNum;
                        signalBar.TryGetValue(SIGNAL_BAR_MIN, out signalBarMin);
                        signalBar.TryGetValue(SIGNAL_BAR_MAX, out signalBarMax);
                        signalBar.TryGetValue(SIGNAL_BAR_SCORE, out signalBarScore);
                        signalBar.TryGetValue(SIGNAL_BAR_NUM, out signalBarNum);

                        SignalBarScores.Add(new SignalBarData
                        {
                            LowerLimit = (int)signalBarMin,
                            UpperLimit = (int)signalBarMax,
                            Score = (int)signalBarScore,
                            NumberOfBars = (int)signalBarNum
                        });
                    }
                }
            }
        }

        private void InitConnectionHistoryScores(ConfigManager configMgr)
        {
            // Holds the starting score and the per-success and per-failure amounts used by
            // GetConnectionScore.
            ConnectionHistoryScores = new ConnectionHistory(configMgr.GetConnectionInitialScore(),
                                                                configMgr.GetConnectionSuccessScore(),
                                                                configMgr.GetConnectionFailureScore());
        }

        private void InitProvisionerScores(ConfigManager configMgr)
        {
            Dictionary<string, object> provisionerTypes = configMgr.GetProvisionerTypeSettings();
            if (null != provisionerTypes)
            {
                // Maps each provisioner name to the integer stored under its "Score" key. Entries
                // whose value is not a dictionary are skipped.
                ProvisionerScores = new Dictionary<string, int>();
                foreach (KeyValuePair<string, object> provisioner in provisionerTypes)
                {
                    string key = provisioner.Key;
                    Dictionary<string, object> provisionerValue = provisioner.Value as Dictionary<string, object>;
                    if (null != provisionerValue)
                    {
                        object objProv;
                        provisionerValue.TryGetValue("Score", out objProv);

                        int provScore = (int)objProv;
                        ProvisionerScores.Add(key, provScore);
                    }
                }
            }
        }
        
        private void InitMNAATEnabled(ConfigManager configMgr)
        {
            MNAATEnabled = configMgr.IsMNAATEnabled(MediaType);
        }
        /// <summary>
        /// Copies the two global connection sharing switches onto the network; both are always
        /// overwritten.
        /// </summary>
        protected void SetConnectionSharingPolicies(OpenMobileNetwork omNetwork)
        {
            bool bCSEnabled, bCSOnCndEnabled;
            ConfigManager.ConfigManagerInstance.GetConnectionSharingSettings(out bCSEnabled, out bCSOnCndEnabled);

            omNetwork.EnableConnectionSharing = bCSEnabled;
            omNetwork.EnableConnectionSharingOnCND = bCSOnCndEnabled;
        }

        protected int GetSignalBars(int signalStrength)
        {
            return GetSignalBarDataOrDefault(signalStrength).NumberOfBars;
        }

        protected int GetSignalStrengthScore(int signalStrength)
        {
            return GetSignalBarDataOrDefault(signalStrength).Score;
        }

        private SignalBarData GetSignalBarDataOrDefault(int signalStrength)
        {
            // Takes the first band in list order with LowerLimit ≤ strength ≤ UpperLimit, both
            // ends inclusive. If no band matches, a blank SignalBarData gives 0 bars and a score
            // of 0.
            return SignalBarScores.Find(o => signalStrength >= o.LowerLimit && signalStrength <= o.UpperLimit) ?? new SignalBarData();
        }

        /// <summary>
        /// Starts from the initial score and adjusts it by the venue's recorded outcomes. Example:
        /// initial 50, success 5, failure 10, with 4 successes and 1 failure gives 50 + 20 - 10 =
        /// 60. With 20 successes it gives 140, which is clamped to 100.
        /// </summary>
        protected double GetConnectionScore(OpenMobileNetwork omNetwork)
        {
            double confidenceScore = ConnectionHistoryScores.InitialScore;
            
            using (VenueHistoryStore venueHistoryStore = new VenueHistoryStore())
            {
                int venueId;
                venueHistoryStore.GetVenueIDForNetwork(omNetwork, out venueId);
                // A venue id of 0 means no venue was found, and the initial score is returned
                // without clamping.
                if (0 != venueId)
                {
                    int failed = venueHistoryStore.GetFailedConnectionCount(venueId);
                    int success = venueHistoryStore.GetSucessfulConnectionCount(venueId);
                    confidenceScore += (success * ConnectionHistoryScores.SuccessScore)
                        - (failed * ConnectionHistoryScores.FailureScore);
                    // Keeps the result within -100 to 100, the same range as MIN_SCORE and
                    // MAX_SCORE.
                    confidenceScore = Math.Max(-100.00, Math.Min(100.00, confidenceScore));
                }
            }

            return confidenceScore;
        }

        /// <summary>
        /// Customer, sydeTix and partner networks score their directory priority. Personal and
        /// unknown networks take the configured "Personal" and "Unknown" scores, and those keys
        /// must exist or the dictionary indexer throws. Any other type scores 0.
        /// </summary>
        protected int GetProvisionerScore(EnumProviderType providerType, int dirPriority)
        {
            int provisionerScore = 0;
            switch (providerType)
            {
                case EnumProviderType.CUSTOMER:
                case EnumProviderType.SYDETIX:
                case EnumProviderType.PARTNER:
                    provisionerScore = dirPriority;
                    break;
                case EnumProviderType.PERSONAL:
                    provisionerScore = ProvisionerScores["Personal"];
                    break;
                case EnumProviderType.UNKNOWN:
                    provisionerScore = ProvisionerScores["Unknown"];
                    break;
            }
            return provisionerScore;
        }

        /// <summary>
        /// Uses the directory's own flag when the directory lookup succeeds. Otherwise it falls
        /// back to the flag for the network's media type, and stays false if that lookup gives
        /// nothing.
        /// </summary>
        protected bool GetUsidflagForNtwk(OpenMobileNetwork omnetwork)
        {
            bool usidflag = false;

            ConfigManager configManager = ConfigManager.ConfigManagerInstance;
            if (!configManager.GetUsidflagByDirectory(omnetwork.DirID, out usidflag))
            {
                configManager.GetUsidflagByMedia(omnetwork.MediaType, out usidflag);
            }

            return usidflag;
        }

        /// <summary>
        /// Weights of the four score contributors, read from configuration.
        /// </summary>
        protected class Contributors
        {
            public float MediaWeight { get; set; }
            public float SignalWeight { get; set; }
            public float ConnHistoryWeight { get; set; }
            public float ProvisionerWeight { get; set; }
        }

        /// <summary>
        /// Immutable scoring constants for venue connection history.
        /// </summary>
        protected class ConnectionHistory
        {
            public ConnectionHistory(int initialScore, int successScore, int failureScore)
            {
                InitialScore = initialScore;
                SuccessScore = successScore;
                FailureScore = failureScore;
            }

            public int InitialScore { get; private set; }
            public int SuccessScore { get; private set; }
            public int FailureScore { get; private set; }
        }

        /// <summary>
        /// One signal band: an inclusive strength range mapped to a bar count and a score.
        /// </summary>
        protected class SignalBarData
        {
            public int LowerLimit { get; set; }
            public int UpperLimit { get; set; }
            public int NumberOfBars { get; set; }
            public int Score { get; set; }
        }
    }
}
