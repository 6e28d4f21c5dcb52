/*
 * Turns each raw Ethernet network into a scored OpenMobileNetwork and publishes the batch.
 * PerformCharacterization sets the media, signal, history and provisioner scores. Each one is a
 * base-class score helper multiplied by its ContributorScores weight. It then attaches account and
 * auth-format data through SetAuthInfoForNtwk, plus the MNAAT flag and sharing policies. The whole
 * list goes out in one EthernetNetworksEvent through MobilityEngineEventDispatcher, even when no
 * networks arrived.
 */
using sydeTix.GenericMediaHandler;
using sydeTix.Logger;
using sydeTix.MobilityService.Events;
using sydeTix.NetworkStructs;
using sydeTix.Shared.MultiUserAccount;
using System.Collections.Generic;

namespace sydeTix.EthernetMediaHandler
{
    class EthernetNetworkCharacterizer : AbstractNetworkCharacterizer
    {
        private static readonly IAppLog _log = new AppLog("ENetNtwkChar: ", true);
      public EthernetNetworkCharacterizer() : base(Constants.EnumMediaType.Ethernet) { }

        public override void PerformCharacterization(NetworkList networks)
        {
            // Stays null when the input is null or empty, so the event at the end then carries
            // null rather than an empty list.
            List<EngineDefinitions.OpenMobileNetwork> lstENetNetworks = null;

            if (networks != null && networks.Count > 0)
            {
                lstENetNetworks = new List<EngineDefinitions.OpenMobileNetwork>();
                foreach (NetworkStructs.Network ethNetwork in networks)
                {
                    EngineDefinitions.OpenMobileNetwork omNtwk = new EngineDefinitions.OpenMobileNetwork(ethNetwork);
                    omNtwk.MediaTypeScore = ContributorScores.MediaWeight * MediaScore;

                    omNtwk.SignalStrengthBars = GetSignalBars(ethNetwork.SignalStrength);
                    omNtwk.SignalStrengthScore = ContributorScores.SignalWeight * GetSignalStrengthScore(ethNetwork.SignalStrength);

                    double dConnScore = GetConnectionScore((sydeTix.EngineDefinitions.OpenMobileNetwork)omNtwk);
                    omNtwk.HistoryScore = (ContributorScores.ConnHistoryWeight) * dConnScore;

                    // Ethernet networks get no provider type. It is set before GetProvisionerScore
                    // because that score is computed from it and the directory priority.
                    omNtwk.NetworkProvider = Constants.EnumProviderType.UNKNOWN;
                    int provScore = GetProvisionerScore(omNtwk.NetworkProvider,omNtwk.DirPriority);
                    omNtwk.ProvTypeScore = (provScore) * ContributorScores.ProvisionerWeight;
                    
                    SetAuthInfoForNtwk(omNtwk);
                    
                   omNtwk.MNAATEnabled = MNAATEnabled;

                   SetConnectionSharingPolicies(omNtwk);
                    lstENetNetworks.Add(omNtwk);
                }

            }

            // Logs a count of 0 when the list was never created.
            _log.Verbose("Dispatching Ethernet networks after Characterization : {0}",lstENetNetworks != null ? lstENetNetworks.Count : 0);

            sydeTix.EventDispatchAndSink.MobilityEngineEventDispatcher.DispatchEvent(new EthernetNetworksEvent(lstENetNetworks));

        }

        /// <summary>
        /// Picks the account for a network from the directory's auth info, then the media type's,
        /// then the master account name. A master account is swapped for the ACA account when ACA
        /// credentials exist.
        /// </summary>
        private void SetAuthInfoForNtwk(EngineDefinitions.OpenMobileNetwork omNtwk)
        {
            ConfigMgr.ConfigManager managerInstance = ConfigMgr.ConfigManager.ConfigManagerInstance;
            string usermastername = MultiAccountMgr.Instance.GetMasterAccountName(false);

            string account, forumat;
            if (!managerInstance.GetAuthInfoByDirectory(omNtwk.DirID, out account, out forumat))
                managerInstance.GetAuthInfoByMedia(omNtwk.MediaType, out account, out forumat);
            if (string.IsNullOrEmpty(account))
                account = usermastername;
            // The ACA account takes no configured auth format, so the format is cleared and the
            // default prefix below applies.
            if (account.Equals(usermastername) && MultiAccountMgr.Instance.HasACACredentials())
            {
                account = MultiAccountMgr.Instance.GetACAAccountName();
                forumat = string.Empty;
            }

            omNtwk.DirAccount = account;
            omNtwk.DirAuthFormat = forumat;
            // An empty format, from config or from the ACA swap, gives the fixed SYDETIX/ prefix;
            // otherwise DirPrefix is left untouched.
            if (string.IsNullOrEmpty(forumat))
                omNtwk.DirPrefix = "SYDETIX/";
            omNtwk.DirUseUsidInAuthString = GetUsidflagForNtwk(omNtwk);
        }
    }
}
