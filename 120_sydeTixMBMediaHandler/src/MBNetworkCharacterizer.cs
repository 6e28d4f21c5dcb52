/*
 * Turns raw mobile networks into OpenMobileNetwork entries and sends them all in one
 * MBNetworksEvent. For each network it looks up directory details by home network number, resolves
 * the icon path, and fills the media, signal, history and provisioner scores from base-class
 * helpers weighted by ContributorScores. It also sets a fixed sort priority when configuration
 * prefers mobile networks, then adds authentication and connection-sharing settings. When the
 * input is null or empty the event is still sent, carrying a null list.
 */
using System;
using System.Collections.Generic;
using sydeTix.GenericMediaHandler;
using sydeTix.NetworkStructs;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.MB;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.AdapterCommon;
using sydeTix.MobilityService.Events;
using sydeTix.ConfigMgr;
using System.IO;
using sydeTix.galroLor;
using sydeTix.Shared.MultiUserAccount;

namespace sydeTix.MBMediaHandler
{
    class MBNetworkCharacterizer : AbstractNetworkCharacterizer
    {
        private static readonly IAppLog _log = new AppLog("MBNtwkChar: ", true);

        public MBNetworkCharacterizer()
            : base(EnumMediaType.MobileData)
        {

        }
        /// <summary>
        /// Left empty; the collector calls the List&lt;MBNetwork&gt; overload instead.
        /// </summary>
        public override void PerformCharacterization(NetworkList networks)
        {
            
        }
        public void PerformCharacterization(List<MBNetwork> networks)
        {
            List<OpenMobileNetwork> charNetworkList = null;
            if (networks != null && networks.Count > 0)
            {
                charNetworkList = new List<OpenMobileNetwork>();

                foreach (MBNetwork mbNetwork in networks)
                {
                    OpenMobileNetwork tempNetwork = new OpenMobileNetwork(mbNetwork);

                    string ID =  String.Empty;
                    string AccountName = String.Empty;
                    string IconPath = String.Empty;
                    string Prefix = String.Empty;
                    string Suffix = String.Empty;
                    bool IsPrivateAPN = false;
                    // The helper's home network number is used when it has one; otherwise each
                    // network's own number is looked up.
                    String HomeNetworkNumber = MBHelper.Instance.GetHomeNetworkNumber();
                    if (String.IsNullOrEmpty(HomeNetworkNumber))
                    {
                        HomeNetworkNumber = mbNetwork.NetworkNumber;
                    }

                    // When the full number finds no entry and is longer than five characters, the
                    // lookup is retried with its first five, so 123456 is retried as 12345.
                    if (!MBHelper.Instance.GetDirectoryInformation(HomeNetworkNumber, ref ID, ref AccountName, ref IconPath, ref Prefix, ref Suffix, ref IsPrivateAPN))
                    {
                        if(HomeNetworkNumber.Length > 5)
                        {
                            HomeNetworkNumber = HomeNetworkNumber.Substring(0, 5);
                            MBHelper.Instance.GetDirectoryInformation(HomeNetworkNumber, ref ID, ref AccountName, ref IconPath, ref Prefix, ref Suffix, ref IsPrivateAPN);
                        }
                    } 
      
                    tempNetwork.DirID = ID;
                    tempNetwork.DirAccount = AccountName;
                    // An icon path that is set but not found as given is treated as relative to
                    // the active profile path; the combined path is not checked again.
                    if (!string.IsNullOrEmpty(IconPath) && !File.Exists(IconPath))
                    {
                        string profilePathLocation = ActivePath.GetActiveProfilePath();
                        IconPath = Path.Combine(profilePathLocation, IconPath);
                    }
                    tempNetwork.DirIcon = IconPath;
                    tempNetwork.DirPrefix = Prefix;
                    tempNetwork.DirSuffix = Suffix;
                    // The private-APN flag is written back to the source MBNetwork, not to the new
                    // entry.
                    mbNetwork.IsPrivateAPN = IsPrivateAPN;

                    // Media Score
                    tempNetwork.MediaTypeScore = ContributorScores.MediaWeight * MediaScore;

                    // Signal Strength Info
                    tempNetwork.SignalStrengthBars = GetSignalBars(mbNetwork.SignalStrength);
                    tempNetwork.SignalStrengthScore = ContributorScores.SignalWeight * GetSignalStrengthScore(mbNetwork.SignalStrength);

                    // Connection History
                    double conScore = GetConnectionScore(tempNetwork);

                    // Every score stored on the entry is its raw score multiplied by the matching
                    // ContributorScores weight.
                    tempNetwork.HistoryScore = ContributorScores.ConnHistoryWeight * conScore;
                    // A network with a directory ID counts as a customer network; all others are unknown.
                    tempNetwork.NetworkProvider = !string.IsNullOrEmpty(tempNetwork.DirID) ? EnumProviderType.CUSTOMER : EnumProviderType.UNKNOWN;

                    // Provisioner
                    int provScore = GetProvisionerScore(tempNetwork.NetworkProvider, tempNetwork.DirPriority);
                    // The provisioner score depends on the provider type set just above, so the
                    // directory lookup has to run before it.
                    double provisionerScore = (double)provScore * ContributorScores.ProvisionerWeight;
                    tempNetwork.ProvTypeScore = provisionerScore;

                    
                    // Every network gets 200 when the configuration prefers mobile networks, and 0
                    // otherwise.
                    tempNetwork.SortPriorityScore = ConfigManager.ConfigManagerInstance.IsMBNetworkPreferred() ? 200 : 0;

                    SetAuthInfoForNtwk(tempNetwork);
                    tempNetwork.MNAATEnabled = MNAATEnabled;
                    SetConnectionSharingPolicies(tempNetwork);
                    charNetworkList.Add(tempNetwork);
                }
            }
            _log.Verbose("Dispatching MB networks after Characterization : {0}", charNetworkList != null ? charNetworkList.Count : 0);
            MobilityEngineEventDispatcher.DispatchEvent(new MBNetworksEvent(charNetworkList));
        }
        /// <summary>
        /// The user name comes from the directory's auth settings, then from the media type's, and
        /// finally falls back to the master account name; the format comes from whichever lookup
        /// ran last.
        /// </summary>
        private void SetAuthInfoForNtwk(OpenMobileNetwork omNtwk)
        {
            string userName, format, masterAccount;
            ConfigManager manager = ConfigManager.ConfigManagerInstance;
            masterAccount = MultiAccountMgr.Instance.GetMasterAccountName(false);
            if (!manager.GetAuthInfoByDirectory(omNtwk.DirID, out userName, out format))
            {
                manager.GetAuthInfoByMedia(omNtwk.MediaType, out userName, out format);
            }
            if (string.IsNullOrEmpty(userName))
            {
                userName = masterAccount;
            }
            omNtwk.DirAccount = userName;
            omNtwk.DirAuthFormat = format;
            omNtwk.DirUseUsidInAuthString = GetUsidflagForNtwk(omNtwk);
        }
    } //MBNetworkCharacterizer Class
}
