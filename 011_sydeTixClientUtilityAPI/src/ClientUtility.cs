/*
 * Exposes the service's client-facing operations, mostly by delegating to process-wide instances:
 * ConfigManager for client registration, profile and update data, AcaMgr for activation,
 * VPNConfigManager for VPN settings and CertificateUtility for certificate lists. Clients first
 * call GetCookie to get a random cookie, which registers them and starts a process monitor. They
 * later pass that cookie back to update preferences or the view and to shut down. Several URL
 * getters build endpoints by splicing a server name from the server config into templates held in
 * the profile config. Activation URLs and events are routed by host prefix or by enum type.
 * SwitchProfile tears down and rebuilds every data store and then reloads the configuration and
 * venue instances.
 */
namespace sydeTix.ClientUtilityAPI
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Diagnostics;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;

    using sydeTix.Aca;
    using sydeTix.ConfigMgr;
    using sydeTix.Constants;
    using sydeTix.DataStoreHelpers;
    using sydeTix.EngineDefinitions;
    using sydeTix.EPcmdHelper;
    using sydeTix.EventDispatchAndSink;
    using sydeTix.Logger;
    using sydeTix.OCRConfigMgr;
    using sydeTix.ServiceStatusReporter;
    using sydeTix.Shared.VenueDiscovery;
    using sydeTix.VPNConfigManagerAPI;
    using sydeTix.galroLor;

    /// <summary>
    /// Holds no per-client state of its own, so every instance works against the same shared
    /// managers.
    /// </summary>
    public class ClientUtility : IClientUtility
    {
        /// <summary>
        /// Polling interval in milliseconds passed to the process monitor for each client
        /// registered through GetCookie.
        /// </summary>
        private const int ClientProcessMonitorFrequency = 15000; //15 seconds , frequency to monitor the client process

        /// <summary>
        /// Set once by the static constructor to major.minor of the assembly file version.
        /// </summary>
        private static readonly Version _apiVersion;
        /// <summary>
        /// Logger shared by all methods of this instance for info and error messages.
        /// </summary>
        private readonly IAppLog _log = new AppLog("", true);
        /// <summary>
        /// Watches client processes so their registrations can be cleaned up; started from
        /// GetCookie.
        /// </summary>
        private readonly IClientProcessMonitor _clientMonitor = new ClientProcessMonitor();

        public ClientUtility()
            : base()
        {
            // The values are discarded; the reads exist only to touch each provider's static
            // property. For ConfigFileUpdatedEventProvider this creates its singleton, whose
            // constructor subscribes it to config-file updates before any client asks.
            var forceConfigUpdateProvider = ClientUpdateEventProvider.UpdateProvider;
            var configFileUpdatedEventProvider = ConfigFileUpdatedEventProvider.UpdateProvider;
            var provisionProgressEventProvider = AcaProgressEventProvider.Provider;
        }

        static ClientUtility()
        {
            //Changing API versioning only for minor version changes
            var versionAttributes = typeof(ClientUtility).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyFileVersionAttribute), false);
            System.Reflection.AssemblyFileVersionAttribute fileVersion = (System.Reflection.AssemblyFileVersionAttribute)versionAttributes[0];
            Version clientUtilVersion = new Version(fileVersion.Version);
            _apiVersion = new Version(clientUtilVersion.Major, clientUtilVersion.Minor);
        }

        #region Public Methods
        public Version GetServiceVersion()
        {
            return _apiVersion;
        }

        /// <summary>
        /// Order matters: all stores are un-initialized before the path changes, and the singletons
        /// are reloaded only after the stores are re-initialized on directoryPath, so they read the
        /// new profile.
        /// </summary>
        public void SwitchProfile(string secureKey, string directoryPath)
        {
            _log.Info("New profile path = {0}", directoryPath);

            // Failures are logged by message only and not rethrown, so the caller gets no signal.
            // A failure after the un-initialize step can leave the stores down.
            try
            {
                _log.Info("un-initializing all stores");
                IInitDataStores dataStoreInitializer = new InitDataStores();
                dataStoreInitializer.UnInitializeAllStores();

                _log.Info("initializing all stores");
                IDataStorePath dataStorePath = new FromRegistry(Consts.LocalMachine_MobilityClientRegistryPath, "AppDataPath");
                ((FromRegistry)dataStorePath).SetStorePath(directoryPath);
                    
                IDataStorePath dataStorePathRelativeLib = new FromSpecifiedDirectory(directoryPath);

                string commonUserDataPath = sydeTix.galroLor.CurrentUserUtils.GetCommonUserAppDataPath();

                // The same profile directory is passed as both of the first two store paths; the
                // common user app-data path is the third.
                dataStoreInitializer.InitializeAllStores(dataStorePathRelativeLib.GetStorePath(),
                    dataStorePathRelativeLib.GetStorePath(), commonUserDataPath);

                //Re-intialize singletons

                ConfigManager.ConfigManagerInstance.ReloadProfileStore();
                VenueManager.VenueManagerInstance.Reload();
            }
            catch (Exception ex)
            {
                _log.Error("Exception Occured while switching profile: " + ex.Message);
            }
        }
        public void PauseMobilityEngine()
        {
        }

        public void ContinueMobilityEngine()
        {
        }

        /// <summary>
        /// Caps the working set of the given process; any exception is logged and swallowed, so the
        /// caller cannot tell whether the limit was applied.
        /// </summary>
        public void TrimWorkingSet(int processId, long maxWorkingSet)
        {
            try
            {
                ProcessUtils.SetProcessMaxWorkingSet(processId, maxWorkingSet);
            }
            catch (Exception exception)
            {
                _log.Error(exception);
            }
        }

        /// <summary>
        /// Allocates the cookie if the caller passed null, then always replaces its bytes. Each
        /// call therefore hands out a fresh random value even for a process already seen.
        /// </summary>
        public bool GetCookie(int clientProcessId, ref CookieInfo cookie)
        {
            if (cookie == null)
            {
                cookie = new CookieInfo();
            }
            // 50 bytes from the cryptographic RNG form the client's identity token for later
            // calls.
            cookie.Cookie = new byte[50];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(cookie.Cookie);
            }
            cookie.ClientProcessID = clientProcessId;

            // Checked before AddClientEntry, so a monitor is started only when the config manager
            // reports no existing entry for this cookie.
            if (!ConfigManager.ConfigManagerInstance.ContainsClientEntry(cookie))
            {
                _clientMonitor.MonitorClientProcess(clientProcessId, ClientProcessMonitorFrequency);
                _log.Info("Client process monitor started for Process ID : {0}", clientProcessId);
            }
            else
            {
                _log.Info("Client process monitor already exists for Process ID : {0}", clientProcessId);
            }

            // New clients start with an empty preference list; UpdateClientPreference fills it
            // later using the same cookie.
            List<ClientPreference> clientPrefList = new List<ClientPreference>();
            return ConfigManager.ConfigManagerInstance.AddClientEntry(cookie, clientPrefList);
        }

        public bool UpdateClientPreference(CookieInfo cookie, List<ClientPreference> clientPrefList)
        {
            return ConfigManager.ConfigManagerInstance.UpdateClientPreference(cookie, clientPrefList);
        }

        public void UpdateClientView(CookieInfo cookie, EnumClientView view)
        {
            ConfigManager.ConfigManagerInstance.UpdateClientView(cookie, view);
        }

        /// <summary>
        /// Removes the registration made by GetCookie; the result reports whether the config
        /// manager removed an entry.
        /// </summary>
        public bool ClientShutdown(CookieInfo cookie)
        {
            return ConfigManager.ConfigManagerInstance.RemoveClientEntry(cookie);
        }

        public void GetServicePublicKey(ref byte[] publicKey)
        {
            publicKey = ConfigManager.ConfigManagerInstance.GetServicePublicKey();
        }

        public bool GetConfigUpdate()
        {
            return ClientUpdateEventProvider.UpdateProvider.GetConfigUpdate();
        }

        public void SubscribeClientUpdateProgressEvent()
        {
            ClientUpdateEventProvider.UpdateProvider.SubcribeClientUpdateProgressEvent();
        }

        public void UnsubscribeClientUpdateProgressEvent()
        {
            ClientUpdateEventProvider.UpdateProvider.UnSubcribeClientUpdateProgressEvent();
        }

        public void SubscribeConfigFileUpdatedEvent()
        {
            ConfigFileUpdatedEventProvider.UpdateProvider.SubscribeConfigFileUpdatedEvent();
        }

        public void UnSubscribeConfigFileUpdatedEvent()
        {
            ConfigFileUpdatedEventProvider.UpdateProvider.UnSubscribeConfigFileUpdatedEvent();
        }

        /// <summary>
        /// Replaces the caller's list reference with the about-info strings built for the given
        /// brand.
        /// </summary>
        public void GetProfileDetails(ref List<string> profileInfo, String brandInfo)
        {
            AboutInfo aboutInfoObj = new AboutInfo(brandInfo);
            profileInfo = aboutInfoObj.AboutInfoStringList;
        }

        /// <summary>
        /// Returns null, not an empty list, when there is no profile, no target bundle, or no
        /// supported locales. GetCultureInfo throws CultureNotFoundException for an unknown locale
        /// name, and that exception reaches the caller.
        /// </summary>
        public List<CultureInfo> GetSupportedCultures()
        {
            Profile profile = ConfigManager.ConfigManagerInstance.GetProfileProperties();
            List<CultureInfo> cultureList = null;
            if (profile != null && profile.TargetBundle != null)
            {
                List<SupportedLocale> supportedLocaleList = profile.TargetBundle.SupportedLocaleList;
                if (supportedLocaleList != null && supportedLocaleList.Count > 0)
                {
                    cultureList = supportedLocaleList.ConvertAll((o) => CultureInfo.GetCultureInfo(o.Locale));
                }
            }

            return cultureList;
        }

        public bool KeepAlive()
        {
            return true;
        }

        public bool ProcessSQMUploaded(string fileName)
        {
            _log.Info("Uploaded file {0}", fileName);
            return true;
        }

        public bool CopyDownloadedUpdate(string fileName)
        {
            return ConfigManager.ConfigManagerInstance.CopyDownloadedUpdate(fileName);
        }
        public bool ProcessDownloadedUpdate(string parameter)
        {
            return ConfigManager.ConfigManagerInstance.ProcessDownloadedUpdate(parameter);
        }

        public bool ProcessActivationData(string activationXml)
        {
            return ConfigManager.ConfigManagerInstance.ProcessActivationData(activationXml);
        }

        public string GetProfileStatus()
        {
            return ConfigManager.ConfigManagerInstance.ProfileStatus;
        }

        /// <summary>
        /// Falls back to Initialized when no reporter instance exists.
        /// </summary>
        public EnumServiceStatus GetServiceStatus()
        {
            EnumServiceStatus serviceStatus = EnumServiceStatus.Initialized; // Assume as started by default
            ServiceReporter serviceReporter = ServiceReporter.Instance;
            if (serviceReporter != null)
            {
                serviceStatus = serviceReporter.ServiceStatus;
            }
            return serviceStatus;
        }

        /// <summary>
        /// Returns -1 as the process id when no reporter instance exists.
        /// </summary>
        public int GetServiceProcessId()
        {
            int processId = -1;
            ServiceReporter serviceReporter = ServiceReporter.Instance;
            if (serviceReporter != null)
            {
                processId = serviceReporter.ProcessId;
            }
            return processId;
        }


        public Dictionary<string, string> GetVariablesCache()
        {
            return EPCmdProxy.Instance.VariablesCache;
        }

        public List<string> GetTrustedCAList()
        {
            // Both the current-user and machine stores are searched for trusted CA names.
            CertificateUtility util = new CertificateUtility();
            return util.GetTrustedCANames(EnumCertStore.Both);
        }

        public List<CertInfo> GetLocalUserCertList()
        {
            CertificateUtility util = new CertificateUtility();
            return util.GetLocalUserCerts(EnumCertStore.CurrentUser);
        }

        public List<CertInfo> GetSmartCardUserCertList()
        {
            CertificateUtility util = new CertificateUtility();
            return util.GetSmartCardUserCerts();
        }

        public bool ReadConfigurationFile(string filename, ref StringBuilder contents)
        {
            return ConfigManager.ConfigManagerInstance.ReadConfigurationFile(filename, ref contents);
        }


        public List<CertInfo> GetMachineCertList()
        {
            CertificateUtility util = new CertificateUtility();
            return util.GetMachineCerts();
        }

        public void WriteTroubleShootLog(string xmlLogStr)
        {
            TroubleShootLogHelper tslHelper = new TroubleShootLogHelper();
            tslHelper.WriteLogToDisk(xmlLogStr);
        }

        public bool HasUserEnabledClientRunOnStartup()
        {
            return ConfigManager.ConfigManagerInstance.HasUserEnabledClientRunOnStartup();
        }

        public bool IsClientStartupManagedByUser()
        {
            return ConfigManager.ConfigManagerInstance.IsClientStartupManagedByUser();
        }

        public void SaveUserPrefClientRunOnStartup(bool runOnStartup)
        {
            ConfigManager.ConfigManagerInstance.SaveUserPrefClientRunOnStartup(runOnStartup);
        }

        public bool GetInstalledPrinters(out List<PrinterInfo> printersList)
        {
            return ConfigManager.ConfigManagerInstance.GetInstalledPrinters(out printersList); 
        }

        #endregion Public Methods

        #region Public Methods

        public void ProcessEmailIdProvided(string email)
        {
            AcaMgr.Instance.ProcessEmailProvided(email);
        }

        /// <summary>
        /// The Uri constructor throws on a malformed or relative url. Routing uses a
        /// case-insensitive host prefix: hosts starting with "dyncred" go to AcaMgr, and hosts
        /// starting with "provision" go to the updater command. Any other host is only logged.
        /// </summary>
        public void HandleActivationUrl(string url)
        {
            Uri uri = new Uri(url);

            string host = uri.Host;
            _log.Info(" host:{0}", host);
            if (host.StartsWith("dyncred", StringComparison.OrdinalIgnoreCase))
            {
                AcaMgr.Instance.HandleActivationUrl(url);
            }
            else if (host.StartsWith("provision", StringComparison.OrdinalIgnoreCase))
            {
                // Runs the provisioning command on a new thread so this call returns at once. The
                // command text is the command name, a space, and the whole url. A nonzero result
                // is only logged, and retMsg is never read.
                ThreadStart provisionThreadstart = () =>
                {
                    StringBuilder retMsg = new StringBuilder();

                    if (sydeTix.EPcmdHelper.EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.Updater.ProcessProvisionData " + url, ref retMsg) != 0)
                    {
                        _log.Error("Could not execute command {0}", "sydeTix.Updater.ProcessProvisionData");
                    }
                };
                // A new Thread defaults to a foreground thread, so a running provision keeps the
                // process alive until it finishes.
                Thread provisionThread = new Thread(provisionThreadstart);
                provisionThread.Start();
            }
        }

        /// <summary>
        /// Substitutes the profile server into the login URL template. Replace removes the slash
        /// after the placeholder, so the server value must supply its own. For example, template
        /// "a@PROFILE_SERVER/b" with server "s/" gives "as/b". Returns an empty string when either
        /// config is missing; a null template throws.
        /// </summary>
        public string GetUpdateLoginUrl()
        {
            string sUrl = string.Empty;
            ProfileConfig profileConfig = ConfigManager.ConfigManagerInstance.GetProfileConfig();
            ServerConfig  serverConfig = ConfigManager.ConfigManagerInstance.GetServerConfig();
            if (profileConfig != null && serverConfig != null)
            {
                string loginURL =  profileConfig.LoginURL;
                string server =  serverConfig.ProfileServer;
                sUrl = loginURL.Replace("@PROFILE_SERVER/", server);
            }
            return sUrl;
        }
        /// <summary>
        /// Same substitution as GetUpdateLoginUrl, applied to the update URL template.
        /// </summary>
        public string GetUpdateUrl()
        {
            string sUrl = string.Empty;
            ProfileConfig profileConfig = ConfigManager.ConfigManagerInstance.GetProfileConfig();
            ServerConfig serverConfig = ConfigManager.ConfigManagerInstance.GetServerConfig();
            if (profileConfig != null && serverConfig != null)
            {
                string updateURL = profileConfig.UpdateURL;
                string server = serverConfig.ProfileServer;
                sUrl = updateURL.Replace("@PROFILE_SERVER/", server);
            }
            return sUrl;
        }

        /// <summary>
        /// Same profile-server substitution, applied to the profile-finder URL template.
        /// </summary>
        public string ProfileFinderURL()
        {
            string sUrl = string.Empty;
            ProfileConfig profileConfig = ConfigManager.ConfigManagerInstance.GetProfileConfig();
            ServerConfig serverConfig = ConfigManager.ConfigManagerInstance.GetServerConfig();

            if (profileConfig != null && serverConfig != null)
            {
                string profileFinderURL = profileConfig.ProfileFinderURL;
                string server = serverConfig.ProfileServer;

                sUrl = profileFinderURL.Replace("@PROFILE_SERVER/", server);
            }
            return sUrl;
        }


        /// <summary>
        /// The argument arrives boxed. The two type tests are independent, so at most one matches
        /// for a given enum value, and null or any other type is ignored. ACA progress is treated
        /// as a failure report, while provision progress is wrapped in a named event and
        /// dispatched.
        /// </summary>
        public void HandleActivationEvent(object progress)
        {
            if (progress is EnumACAProgress)
                AcaMgr.Instance.HandleActivationFailed((EnumACAProgress)progress);
            if (progress is EnumProvisionProgress)
            {
                var  ipev   = new ProvisionProgressEventArg { ProvisionProgress = (EnumProvisionProgress)progress };
                ipev.Name = "ProvisionProgressEventArg";
                MobilityEngineEventDispatcher.DispatchEvent(ipev);
            }
        }

        public string GetMachineId()
        {
            return AcaMgr.Instance.GetMachineId();
        }

        public List<string> GetAcaActivationDomainList()
        {
            return AcaMgr.Instance.GetAcaActivationDomainList();
        }

        public EnumACAProgress GetAcaProgress()
        {
            return AcaMgr.Instance.GetAcaProgress();
        }

        public void ResetACAState()
        {
            AcaMgr.Instance.ResetACAState();
        }

        public string GetActivationInitUrl()
        {
            string sUrl = string.Empty;
            ProfileConfig profileConfig = ConfigManager.ConfigManagerInstance.GetProfileConfig();
            ServerConfig serverConfig = ConfigManager.ConfigManagerInstance.GetServerConfig();
            if (profileConfig != null && serverConfig != null)
            {
                string initUrl = profileConfig.ActivationServerURL;
                string server = serverConfig.ActivationServer;
                sUrl = initUrl.Replace("@ACTIVATION_SERVER/", server);
            }
            return sUrl;
        }

        /// <summary>
        /// Activation-server substitution applied to the dynamic code validation template.
        /// </summary>
        public string GetActivationCodeValidationUrl()
        {
            string sUrl = string.Empty;
            ProfileConfig profileConfig = ConfigManager.ConfigManagerInstance.GetProfileConfig();
            ServerConfig serverConfig = ConfigManager.ConfigManagerInstance.GetServerConfig();
            if (profileConfig != null && serverConfig != null)
            {
                string validateUrl = profileConfig.DynamicCodeValidationURL;
                string server = serverConfig.ActivationServer;
                sUrl = validateUrl.Replace("@ACTIVATION_SERVER/", server);
            }
            return sUrl;
        }

        /// <summary>
        /// Activation-server substitution applied to the ACA token validation template.
        /// </summary>
        public string GetTokenValidationUrl()
        {
            string sUrl = string.Empty;
            ProfileConfig profileConfig = ConfigManager.ConfigManagerInstance.GetProfileConfig();
            ServerConfig serverConfig = ConfigManager.ConfigManagerInstance.GetServerConfig();
            if (profileConfig != null && serverConfig != null)
            {
                string validationURL = profileConfig.ACATokenValidationURL;
                string server = serverConfig.ActivationServer;
                sUrl = validationURL.Replace("@ACTIVATION_SERVER/", server);
            }
            return sUrl;
        }

        /// <summary>
        /// Profile-server substitution applied to the blacklist URL template.
        /// </summary>
        public string GetBlackListUrl()
        {
            string sUrl = string.Empty;
            ProfileConfig profileConfig = ConfigManager.ConfigManagerInstance.GetProfileConfig();
            ServerConfig serverConfig = ConfigManager.ConfigManagerInstance.GetServerConfig();
            if (profileConfig != null && serverConfig != null)
            {
                string blacklistURL = profileConfig.BlackListURL;
                string server = serverConfig.ProfileServer;
                sUrl = blacklistURL.Replace("@PROFILE_SERVER/", server);
            }
            return sUrl;
        }

        /// <summary>
        /// Profile-server substitution applied to the whitelist URL template.
        /// </summary>
        public string GetWhiteListUrl()
        {
            string sUrl = string.Empty;
            ProfileConfig profileConfig = ConfigManager.ConfigManagerInstance.GetProfileConfig();
            ServerConfig serverConfig = ConfigManager.ConfigManagerInstance.GetServerConfig();
            if (profileConfig != null && serverConfig != null)
            {
                string whitelisturl = profileConfig.WhiteListURL;
                string server = serverConfig.ProfileServer;
                sUrl = whitelisturl.Replace("@PROFILE_SERVER/", server);
            }
            return sUrl;
        }

        /// <summary>
        /// Returns the configured URL as is, with no placeholder substitution. The result is an
        /// empty string only when the server config is missing.
        /// </summary>
        public string GetPrivacyPolicyURL()
        {
            string sUrl = string.Empty;
            ServerConfig serverConfig = ConfigManager.ConfigManagerInstance.GetServerConfig();
            if (serverConfig != null)
            {
                sUrl = serverConfig.PrivacyPolicyURL;
            }
            return sUrl;
        }

        public void ProcessActivationToken(string token)
        {
            AcaMgr.Instance.ProcessActivationToken(token);
        }

        #endregion Public Methods

        #region VPN Related APIs
        public Dictionary<EnumVPNType, string> SupportedVPNs
        {
            get
            {
                return VPNConfigManager.Instance.SupportedVPNs;
            }
        }

        public EnumVPNType ConfiguredType
        {
            get
            {
                return VPNConfigManager.Instance.ConfiguredType;
            }
        }

        /// <summary>
        /// Unlike the other VPN members, this asks ConfigManager rather than VPNConfigManager.
        /// </summary>
        public bool IsVPNConfigurationAllowed
        {
            get { return ConfigManager.ConfigManagerInstance.IsVPNConfigurationAllowed();  }
        }

        public IVPNConfig GetConfigured()
        {
            return VPNConfigManager.Instance.GetConfigured();
        }

        public IVPNConfig GetConfiguration(EnumVPNType vpnType)
        {
            return VPNConfigManager.Instance.GetConfiguration(vpnType);
        }

        public bool SaveConfiguration(IVPNConfig vpnConfig)
        {
            return VPNConfigManager.Instance.SaveConfiguration(vpnConfig);
        }
        #endregion
    }
}
