using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.MobilityService.Events;
using System.Collections.Generic;
using sydeTix.ConfigMgr;
using sydeTix.EventDispatchAndSink;
using sydeTix.Shared.MultiUserAccount;

// tabSize=4 indentSize=4
namespace sydeTix.DSLMediaHandler
{
    internal class DSLNetworkCharacterizer : GenericMediaHandler.AbstractNetworkCharacterizer {
        private static readonly IAppLog _log = new AppLog("DSLNtwkChar: ", true);

        public DSLNetworkCharacterizer() : 
            base(EnumMediaType.DSL) {
        }


        /// <summary>
        /// Produces one characterized copy per input network and dispatches them as a single
        /// DSLNetworksEvent. For a null or empty input, a null list is dispatched.
        /// </summary>
        public override void PerformCharacterization(NetworkStructs.NetworkList networks)
        {
            List<OpenMobileNetwork> networkCharList = null;

            if (networks != null && networks.Count > 0)
            {
                networkCharList = new List<OpenMobileNetwork>();

                // NOTE, DSL really doesn't have "services" as defined by Generic Media Network Mgr!
                // It really only has one username/password maximum for all "services" - networks - it finds!

                // BUT, Generic Media Mgr assumes different networks could have different user info, now DSL/Wifi MH will have to cache dir userid/pswd on mediahandler now.

                // Currently, The GUI code base does handle situation that each network has different user/password, and
                // DSL/WiFi NM assumes we are going to directly connect from the RAS api.

                ConfigManager configMgr = ConfigManager.ConfigManagerInstance;
                OpenMobileNetwork networkChar;
                string adminConfigServiceName;      //Admin specified service name.
                string userPrefServiceName;         // User preferred service name.

                foreach (NetworkStructs.Network network in networks)
                {
                    // NOTE, foreach object is for 'read-only' and can't be modified - so here we make a copy for modification
                    // assignment operator will do a deep-copy needed here.
                    networkChar = new OpenMobileNetwork(network);

                    // Here we need to check for DSL service name.
                    // If User preferred service name is not present then try for Admin configured service name if present.
                    // If Both are present use User preffered the service name.
                    if (configMgr.GetUserPrefDSLServiceName(out userPrefServiceName))
                    {
                        if (string.IsNullOrEmpty(userPrefServiceName))
                        {
                            adminConfigServiceName = configMgr.GetAdminConfigDSLServiceName();
                            if (!string.IsNullOrEmpty(adminConfigServiceName))
                            {
                                network.NetworkName = adminConfigServiceName;
                            }
                        }
                        else
                        {
                            network.NetworkName = userPrefServiceName;
                        }
                    }
                    else
                    {
                        adminConfigServiceName = configMgr.GetAdminConfigDSLServiceName();
                        if (!string.IsNullOrEmpty(adminConfigServiceName))
                        {
                            network.NetworkName = adminConfigServiceName;
                        }
                    }
                    
                    SetAuthInfoForNtwk(networkChar);

                    // set connection sharing policies for networks
                    SetConnectionSharingPolicies(networkChar);

                    networkCharList.Add(networkChar);
                }
            }
            // The dispatch happens even when there are no networks, so listeners always receive
            // the latest result, including an empty one.
            _log.Verbose("Dispatching DSL network after Characterization : {0}", (networkCharList != null) ? networkCharList.Count : 0);
            MobilityEngineEventDispatcher.DispatchEvent(new DSLNetworksEvent(networkCharList));
        }

        /// <summary>
        /// Account lookup tries the network's directory first, then the media type. If both leave
        /// the user name empty, the master account name is used. authFormat comes from whichever
        /// lookup ran last.
        /// </summary>
        private void SetAuthInfoForNtwk(OpenMobileNetwork omNtwk)
        {
            string userName;
            string authFormat;
            string masterAccount = MultiAccountMgr.Instance.GetMasterAccountName(false);
            ConfigManager configMgr = ConfigManager.ConfigManagerInstance;

            if (!configMgr.GetAuthInfoByDirectory(omNtwk.DirID, out userName, out authFormat))
            {
                (configMgr).GetAuthInfoByMedia(omNtwk.MediaType, out userName, out authFormat);
            }

            if (string.IsNullOrEmpty(userName))
            {
                userName = masterAccount;
            }
            omNtwk.DirAccount = userName;
            omNtwk.DirAuthFormat = authFormat;
            omNtwk.DirUseUsidInAuthString = GetUsidflagForNtwk(omNtwk);
        }
    }
}
