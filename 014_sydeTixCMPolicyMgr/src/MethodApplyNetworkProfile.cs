/*
 * Applies a named network profile from the configuration store to the network the policy engine is
 * handling. On scan, the profile's flags visit this object and mark the current network as home,
 * phone or MiFi, or barred from auto-connect or VPN auto-connect. On connect, the profile's system
 * settings for the current event visit it while the logged-on user is impersonated, changing
 * global proxy settings or the default printer. Stop restores the default profile's system
 * settings if a connect run completed. The visitor methods write through _networkParams, so each
 * Execute must store the incoming parameters before any Accept call.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;

using sydeTix.ConfigMgr;
using sydeTix.ConfigMgr.NPCfg;
using sydeTix;
using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.SystemSettingsHelper;
using System.Xml.Serialization;
using sydeTix.galroLor;
using sydeTix.EventDispatchAndSink;
using sydeTix.EngineDefinitions;


namespace sydeTix.CMPolicyMgr
{
    internal class MethodApplyNetworkProfile : AbstractNPMethod, INPCfgVisitor
    {
        /// <summary>
        /// Limits impersonation of the logged-on user to a using block: the factory starts it and
        /// Dispose ends it.
        /// </summary>
        public class Impersonator : IDisposable
        {
            /// <summary>
            /// Throws if impersonation fails; in that case no instance reaches the caller, so there
            /// is nothing to dispose.
            /// </summary>
            public static Impersonator ImpersonateCurrentUser()
            {
                Impersonator instance = new Impersonator();
                instance.Impersonate();
                return instance;
            }

            /// <summary>
            /// Private, so the only way to get an instance is through ImpersonateCurrentUser, which
            /// makes sure Impersonate has run.
            /// </summary>
            private Impersonator()
            {
            }

			private CurrentUserUtils _cs = new CurrentUserUtils();
            /// <summary>
            /// Records whether impersonation took effect, so Dispose undoes only what was actually
            /// done.
            /// </summary>
            private bool impersonated = false;

            private void Impersonate()
            {
                impersonated = _cs.ImpersonateCurrentLoggedOnUser();
                if (!impersonated)
                    throw new Exception("Impersonation failed...");
            }

            public void Dispose()
            {
                if (impersonated)
                    _cs.UndoImpersonateCurrentLoggedOnUser();

				_cs = null;
            }
        }

        /// <summary>
        /// Parameters of the call in progress. ExecuteOnScan and ExecuteOnConnect store them, and
        /// the Visit methods that mark the current network read them.
        /// </summary>
        private CCParams _networkParams = null;        
        /// <summary>
        /// Set once a connect run has visited every applicable setting. Stop uses it to decide
        /// whether the default profile must be restored, and clears it afterwards.
        /// </summary>
        private bool _isApplied = false;

        public MethodApplyNetworkProfile()
            : base()
        {
        }

        /// <summary>
        /// Returns false when the store has no profile of that name. An empty or missing Store
        /// parameter falls back to User. An unknown store name makes Enum.Parse throw,
        /// and nothing here catches it.
        /// </summary>
        private bool GetConfiguredProfile(out string name, out NtwkProfConfig profile)
        {
            name = GetParamValue("Name");

            string sStore = GetParamValue("Store");
            EnumNtwkProfStore store = EnumNtwkProfStore.User;
            if (!string.IsNullOrEmpty(sStore))
                store = (EnumNtwkProfStore)Enum.Parse(typeof(EnumNtwkProfStore), sStore);

            return ConfigManager.ConfigManagerInstance.GetNtwkProfFromStore(name, store, out profile);
        }

        public override bool ExecuteOnScan(ref CCParams ccParams)
        {
            _networkParams = ccParams;
            NtwkProfConfig profile;
            string name;

            // A false return means the named profile was not found, so the method reports that
            // nothing was applied.
            if (GetConfiguredProfile(out name, out profile))
            {
                // Each flag receives this object as its INPCfgVisitor, so the flag-specific Visit
                // methods below are what mark the current network.
                foreach (Flag flag in profile.Flags)
                    flag.Accept(this);
                // This is an assignment, not a combination: a profile with zero flags leaves
                // IsTransformed false even if it was true before.
                _networkParams.CurrentNetwork.IsTransformed = profile.Flags.Length > 0;
                return true;
            }
            return false;
        }

        public override bool ExecuteOnConnect(ref CCParams ccParams)
        {
            _networkParams = ccParams;
            NtwkProfConfig profile;
            string name;

            if (GetConfiguredProfile(out name, out profile))
            {
                try
                {
                    using (Impersonator impersonator = Impersonator.ImpersonateCurrentUser())
                    {
                        foreach (SystemSettingCfg item in profile.SystemSettings)
                        {
                            // Only settings whose IsApplicableEvent accepts the current event are
                            // visited; the rest wait for another event.
                            if (item.IsApplicableEvent(_networkParams.CurrentEvent))
                                item.Accept(this);
                            
                        }

                        // Reached only when impersonation succeeded and no setting threw, so a
                        // partial run does not arm the restore in Stop.
                        _isApplied = true;
                    }
                    return true;
                }
                catch (Exception ex)
                {
                    // Failures, including failed impersonation, are logged and still return true,
                    // because the profile itself was found.
                    _log.Error(ex);
                    return true;
                }
            }
            return false;
        }

        public override bool Stop(EnumPolicyStopReason reason)
        {
            // Nothing is restored unless a connect run completed.
            if (_isApplied)
            { 
                // retrieve system settings of the default profile (no name)
                NtwkProfConfig defProfile = null;
                ConfigManager.ConfigManagerInstance.GetDefaultNtwkProf(out defProfile);
                // With no default profile, the current settings stay in place and _isApplied stays
                // true.
                if (defProfile != null)
                {
                    using (Impersonator impersonator = Impersonator.ImpersonateCurrentUser())
                    {
                        // Unlike ExecuteOnConnect, this visits every default system setting,
                        // whatever the current event.
                        foreach (SystemSettingCfg item in defProfile.SystemSettings)
                        {
                            item.Accept(this);
                        }
                        _isApplied = false;
                    }
                }
            }
            return true;
        }

        #region INPCfgVisitor Members
        void INPCfgVisitor.VisitProxySetting(ProxySettingCfg proxy)
        {
            // States other than NoProxy and UseProxy fall through the switch and change nothing.
            switch (proxy.State)
            {
                case EnumProxyState.NoProxy:
                    {
                        //Firefox, IE settings have been separated from system settings so no worries about having seperate back up files for them.
                        bool success = ProxySettingsServices.DeleteGlobalProxySettings();
                        _log.Info("Global Proxy settings being cleared, using no proxy, result = {0}.", success ? "Success" : "Failed");
                        break;
                    }
                case EnumProxyState.UseProxy:
                    {
                        string proxyServer = string.Empty;
                        // Item holds either one server for all protocols or a set of servers, one
                        // per protocol.
                        if (proxy.Item is ServerAddressCfg)
                        {
                            ServerAddressCfg item = proxy.Item as ServerAddressCfg;
                            proxyServer = item.ToString();
                        }
                        else if (proxy.Item is ProtocolSpecificServersCfg)
                        {
                            ProtocolSpecificServersCfg item = proxy.Item as ProtocolSpecificServersCfg;
                            var serverPerProtocolList =
                                new[]{
                                new KeyValuePair<string, ServerAddressCfg>("http", item.HttpServer),
                                new KeyValuePair<string, ServerAddressCfg>("https", item.HttpsServer),
                                new KeyValuePair<string, ServerAddressCfg>("ftp", item.FtpServer),
                                new KeyValuePair<string, ServerAddressCfg>("socks", item.SocksServer),
                            };

                            // Null servers are skipped. Example: if the http server prints as
                            // p1:8080 and the ftp server as p2:21, with https and socks null,
                            // proxyServer becomes "http=p1:8080;ftp=p2:21;".
                            foreach (var serverPerProtocol in serverPerProtocolList)
                            {
                                if (serverPerProtocol.Value != null)
                                {
                                    string protocol = serverPerProtocol.Key;
                                    if (!string.IsNullOrEmpty(protocol))
                                    {
                                        ServerAddressCfg server = serverPerProtocol.Value as ServerAddressCfg;
                                        proxyServer += string.Format("{0}={1};", protocol, server.ToString());
                                    }
                                }
                            }
                        }

                        // Example: Exceptions "*.corp" with BypassLocalAddresses set gives
                        // "*.corp; <local>". Without it, the result is "*.corp; " with a trailing
                        // space.
                        string xceptions = string.Format("{0}; {1}", proxy.Exceptions, proxy.BypassLocalAddresses ? "<local>" : string.Empty);
                        {
                            //apply proxy server and xceptions
                            bool success = ProxySettingsServices.SetGlobalProxySettings(proxyServer, xceptions, proxy.AutoConfigURL, proxy.AutoDetect);
                            _log.Info("Changing global proxy settings to, Proxy server = {0},  Xceptions = {1}, AutoConfigUrl = {2}, autoDetect = {3} result = {4}.",
                                proxyServer, xceptions, proxy.AutoConfigURL, proxy.AutoDetect, success ? "Success" : "Failed");
                        }
                        break;
                    }

            }
        }

        void INPCfgVisitor.VisitPrinterSetting(PrinterSettingCfg printerSetting)
        {
            // The result is only logged; a failed assignment does not stop the remaining settings
            // from being visited.
            bool success = PrinterServices.AssignDefaultPrinter(printerSetting.DefaultPrinterPath);
            _log.Info("Setting default printer to = {0}, result = {1}.", printerSetting.DefaultPrinterPath, success ? "Success" : "Failed");

        }

        void INPCfgVisitor.VisitHomeNetwork(HomeNetworkFlag flag)
        {
            _networkParams.CurrentNetwork.HomeNetwork = true;
            // 100 is the same score MethodSortToTop gives a network it moves to the top.
            _networkParams.CurrentNetwork.SortPriorityScore = 100.0;

        }

        void INPCfgVisitor.VisitPhoneOrMiFiNetwork(PhoneOrMiFiNetworkFlag flag)
        {
            _networkParams.CurrentNetwork.PhoneOrMifiNetwork = true;
        }


        void INPCfgVisitor.VisitDisableVPNAutoConnect(DisableVPNAutoConnectFlag flag)
        {
            _networkParams.CurrentNetwork.AllowVPNAutoConnect = false;
        }

        void INPCfgVisitor.VisitAutoConnect(DisableAutoConnectFlag flag)
        {
            _networkParams.CurrentNetwork.AllowAutoConnect = false;
        }

        #endregion
    }
}
