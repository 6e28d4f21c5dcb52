/*
 * Exposes client-side utility operations over WCF. The IClientService contract declares the
 * operations, and ClientService implements each one by forwarding it to a per-session
 * ClientUtility instance, the static PluginPipeListener or the EPCmdProxy singleton. Where the
 * contract uses data-contract types such as cookies, preferences, certificates, printers or VPN
 * settings, the implementation converts them to engine types with Translate2EngineData before the
 * call, and converts the results back with Translate2DataContract. Operations marked one-way send
 * no reply, so the caller neither waits for them nor sees their failures. The static constructor
 * registers an event translator once, before any session instance does work.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.ServiceModel;
using System.Text;
using sydeTix.ClientDefinitions;
using sydeTix.ClientTranslation;
using sydeTix.ClientUtilityAPI;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.TranslationBase;
using EngineDefinitions = sydeTix.EngineDefinitions;

namespace sydeTix.WCFClientUtilityService
{
    /// <summary>
    /// Operations with IsOneWay = true must return void and cannot take ref or out parameters.
    /// Because WCF sends no reply for them, switching an operation between one-way and two-way
    /// changes whether clients block on it and whether they receive faults.
    /// </summary>
    [ServiceContract(Namespace = "http://sydeTix.WCFClientUtilityService")]
    public interface IClientService
    {
        [OperationContract(IsOneWay = false)]
        Version GetServiceVersion();

        /// <summary>
        /// One-way, so the caller continues at once and is not told whether the trim succeeded.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void TrimWorkingSet(int processId, long maxWorkingSet);

        [OperationContract(IsOneWay = true)]
        void SwitchProfile(string secureKey, string directoryPath);

        [OperationContract(IsOneWay = true)]
        void PauseMobilityEngine();

        [OperationContract(IsOneWay = true)]
        void ContinueMobilityEngine();

        /// <summary>
        /// The cookie is passed by ref, so WCF serializes it in both directions and the reply
        /// carries the service's version back to the client.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool GetCookie(int clientProcessId, ref CCookieInfo dCookie);

        [OperationContract(IsOneWay = false)]
        bool UpdateClientPreference(CCookieInfo dCookie, List<CClientPreference> dClientPrefList);

        [OperationContract(IsOneWay = true)]
        void UpdateClientView(CCookieInfo cookie, EnumClientView view);

        [OperationContract(IsOneWay = false)]
        bool ClientShutdown(CCookieInfo dCookie);

        /// <summary>
        /// The key comes back to the client through the ref array in the reply, since the operation
        /// itself returns void.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        void GetServicePublicKey(ref byte[] publicKey);

        [OperationContract(IsOneWay = false)]
        bool GetConfigUpdate();

        [OperationContract(IsOneWay = false)]
        void GetProfileDetails(ref List<string> profileInfo, string brandInfo);


        [OperationContract(IsOneWay = false)]
        List<CultureInfo> GetSupportedCultures();

        [OperationContract(IsOneWay = false)]
        bool KeepAlive();

        [OperationContract(IsOneWay = false)]
        bool ProcessSQMUploaded(string fileName);

        [OperationContract(IsOneWay = false)]
        bool CopyDownloadedUpdate(string fileName);

        [OperationContract(IsOneWay = false)]
        bool ProcessDownloadedUpdate(string parameter);

        [OperationContract(IsOneWay = false)]
        bool ProcessActivationData(string activationXml);

        [OperationContract(IsOneWay = false)]
        string GetProfileStatus();

        [OperationContract(IsOneWay = false)]
        int GetServiceProcessId();

        [OperationContract(IsOneWay = false)]
        Dictionary<string, string> GetVariablesCache();

        [OperationContract(IsOneWay = false)]
        List<string> GetTrustedCAList();

        [OperationContract(IsOneWay = false)]
        List<CCertInfo> GetLocalUserCertList();

        [OperationContract(IsOneWay = false)]
        List<CCertInfo> GetSmartCardUserCertList();

        /// <summary>
        /// The file contents come back to the client through the ref StringBuilder, and the bool
        /// reports the outcome.
        /// </summary>
        [OperationContract(IsOneWay = false)]
        bool ReadConfigurationFile(string filename, ref StringBuilder contents);

        [OperationContract(IsOneWay = false)]
        List<CCertInfo> GetMachineCertList();

        [OperationContract(IsOneWay = false)]
        void WriteTroubleShootLog(string xmlLogStr);

        [OperationContract(IsOneWay = false)]
        bool IsClientStartupManagedByUser();

        [OperationContract(IsOneWay = false)]
        bool HasUserEnabledClientRunOnStartup();

        [OperationContract(IsOneWay = false)]
        void SaveUserPrefClientRunOnStartup(bool runOnStartup);

        [OperationContract(IsOneWay = false)]
        int ExecuteEPCmd(string command, out string outputstr);

        [OperationContract(IsOneWay = false)]
        bool SubscribePluginPipeEvents(int processId);

        [OperationContract(IsOneWay = false)]
        bool UnsubscribePluginPipeEvents(int processId);

        [OperationContract(IsOneWay = true)]
        void SetPluginPipeCommandResponse(int processId, int commandTransactionId, string response);


        [OperationContract(IsOneWay = false)]
        bool GetInstalledPrinters(out List<CPrinterInfo> printersList);


        [OperationContract(IsOneWay = true)]
        void ProcessEmailIdProvided(string email);

        [OperationContract(IsOneWay = true)]
        void HandleActivationUrl(string url);


        [OperationContract(IsOneWay = false)]
        string GetUpdateLoginUrl(string url);

        [OperationContract(IsOneWay = false)]
        string GetUpdateUrl(string url);

        [OperationContract(IsOneWay = false)]
        string ProfileFinderURL();

        /// <summary>
        /// The parameter is typed object, so the data contract serializer can only accept the known
        /// types listed here. A progress value of any other type cannot be deserialized by the
        /// service.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [ServiceKnownType(typeof(EnumACAProgress))]
        [ServiceKnownType(typeof(EnumProvisionProgress))]
        void HandleActivationEvent(object progress);

        [OperationContract(IsOneWay = false)]
        string GetMachineId();

        [OperationContract(IsOneWay = false)]
        List<string> GetAcaActivationDomainList();

        [OperationContract(IsOneWay = false)]
        EnumACAProgress GetAcaProgress();

        [OperationContract(IsOneWay = true)]
        void ResetACAState();

        [OperationContract(IsOneWay = false)]
        string GetActivationInitUrl();

        [OperationContract(IsOneWay = false)]
        string GetActivationCodeValidationUrl();

        [OperationContract(IsOneWay = false)]
        string GetTokenValidationUrl();

        [OperationContract(IsOneWay = false)]
        string GetBlackListUrl();

        [OperationContract(IsOneWay = false)]
        string GetWhiteListUrl();

        [OperationContract(IsOneWay = false)]
        string GetPrivacyPolicyURL();

        [OperationContract(IsOneWay = true)]
        void ProcessActivationToken(string token);

        [OperationContract(IsOneWay = false)]
        bool IsVPNConfigurationAllowed();

        [OperationContract(IsOneWay = false)]
        Dictionary<EnumVPNType, string> GetSupportedVPNs();

        [OperationContract(IsOneWay = false)]
        EnumVPNType GetConfiguredVPNType();

        [OperationContract(IsOneWay = false)]
        CVPNConfig GetConfiguredVPN();

        [OperationContract(IsOneWay = false)]
        CVPNConfig GetVPNConfiguration(EnumVPNType vpnType);

        [OperationContract(IsOneWay = false)]
        bool SaveVPNConfiguration(CVPNConfig vpnConfig);

    }

    /// <summary>
    /// PerSession gives each client session its own ClientService, and with it its own
    /// ClientUtility and logger. Reentrant lets only one call at a time run in an instance, but
    /// allows that call to make outgoing calls and be re-entered. UseSynchronizationContext = false
    /// keeps incoming calls off any captured synchronization context, such as a UI thread.
    /// </summary>
    [ServiceBehavior(Name = "ClientService", Namespace = "http://sydeTix.WCFClientUtilityService",
        ConcurrencyMode = ConcurrencyMode.Reentrant, InstanceContextMode = InstanceContextMode.PerSession,
        UseSynchronizationContext = false)]
    public class ClientService : IClientService
    {
        /// <summary>
        /// Used only by GetProfileDetails in this class.
        /// </summary>
        private readonly IAppLog _log = new AppLog("", true);
        /// <summary>
        /// The engine-side API that most operations delegate to. Because of PerSession mode, each
        /// session has a separate instance.
        /// </summary>
        private readonly ClientUtility _clientUtilityAPI = new ClientUtility();

        /// <summary>
        /// Runs once per application domain, before the first ClientService is created. The event
        /// translator is therefore registered exactly once, however many sessions open.
        /// </summary>
        static ClientService()
        {
            EventTranslatorTask.Instance.RegisterTranslator(new EventTranslator());
        }

        public Version GetServiceVersion()
        {
            return _clientUtilityAPI.GetServiceVersion();
        }

        public void SwitchProfile(string secureKey, string directoryPath)
        {
            _clientUtilityAPI.SwitchProfile(secureKey, directoryPath);
        }

        public void PauseMobilityEngine()
        {
            _clientUtilityAPI.PauseMobilityEngine();
        }

        public void ContinueMobilityEngine()
        {
            _clientUtilityAPI.ContinueMobilityEngine();
        }

        public void TrimWorkingSet(int processId, long maxWorkingSet)
        {
            _clientUtilityAPI.TrimWorkingSet(processId, maxWorkingSet);
        }

        /// <summary>
        /// Builds an engine cookie from the caller's cookie, or starts from a new empty engine
        /// cookie when the caller sent null. The engine then fills it in, and the result is
        /// converted back into the caller's ref parameter.
        /// </summary>
        public bool GetCookie(int clientProcessId, ref CCookieInfo dcookie)
        {
            var bReturnVal = false;

            var cookie = (dcookie == null)
                ? new EngineDefinitions.CookieInfo()
                : Translate2EngineData.Convert(dcookie);

            bReturnVal = _clientUtilityAPI.GetCookie(clientProcessId, ref cookie);

            // The ref value is replaced even when the engine returned false, so a caller should
            // check the return value before relying on the cookie.
            dcookie = Translate2DataContract.Convert(cookie);

            return bReturnVal;
        }

        /// <summary>
        /// Both the cookie and the whole preference list are converted to engine types before the
        /// call, and the engine's bool is returned unchanged.
        /// </summary>
        public bool UpdateClientPreference(CCookieInfo dcookie, List<CClientPreference> dclientPrefList)
        {
            return _clientUtilityAPI.UpdateClientPreference(
                Translate2EngineData.Convert(dcookie), Translate2EngineData.Convert(dclientPrefList));
        }

        /// <summary>
        /// One-way, so the conversion and the engine call happen after the client has already moved
        /// on, and any error stays on the service side.
        /// </summary>
        public void UpdateClientView(CCookieInfo cookie, EnumClientView view)
        {
            _clientUtilityAPI.UpdateClientView(Translate2EngineData.Convert(cookie), view);
        }

        public bool ClientShutdown(CCookieInfo dcookie)
        {
            var cookie = Translate2EngineData.Convert(dcookie);

            return _clientUtilityAPI.ClientShutdown(cookie);
        }

        public void GetServicePublicKey(ref byte[] publicKey)
        {
            _clientUtilityAPI.GetServicePublicKey(ref publicKey);
        }

        public bool GetConfigUpdate()
        {
            return _clientUtilityAPI.GetConfigUpdate();
        }

        /// <summary>
        /// The engine fills profileInfo by ref. The strings are then joined with a newline after
        /// each one and logged, so ["a", "b"] is logged as "a\nb\n". Nothing is logged when the
        /// list is null or empty, and logging does not alter the list returned to the caller.
        /// </summary>
        public void GetProfileDetails(ref List<string> profileInfo, string brandInfo)
        {
            _clientUtilityAPI.GetProfileDetails(ref profileInfo, brandInfo);

            if (profileInfo != null && profileInfo.Count > 0)
            {
                var sb = "";

                foreach (var s in profileInfo)
                {
                    sb += s + "\n";
                }

                _log.Info(string.Format("Server Content of ProfileDetails:\n{0}", sb));
            }
        }

        public List<CultureInfo> GetSupportedCultures()
        {
            return _clientUtilityAPI.GetSupportedCultures();
        }

        public bool KeepAlive()
        {
            return _clientUtilityAPI.KeepAlive();
        }

        public bool ProcessSQMUploaded(string fileName)
        {
            return _clientUtilityAPI.ProcessSQMUploaded(fileName);
        }

        public bool CopyDownloadedUpdate(string fileName)
        {
            return _clientUtilityAPI.CopyDownloadedUpdate(fileName);
        }

        public bool ProcessDownloadedUpdate(string parameter)
        {
            return _clientUtilityAPI.ProcessDownloadedUpdate(parameter);
        }

        public bool ProcessActivationData(string activationXml)
        {
            return _clientUtilityAPI.ProcessActivationData(activationXml);
        }

        public string GetProfileStatus()
        {
            return _clientUtilityAPI.GetProfileStatus();
        }

        public int GetServiceProcessId()
        {
            return _clientUtilityAPI.GetServiceProcessId();
        }

        public Dictionary<string, string> GetVariablesCache()
        {
            return _clientUtilityAPI.GetVariablesCache();
        }

        public List<string> GetTrustedCAList()
        {
            return _clientUtilityAPI.GetTrustedCAList();
        }

        /// <summary>
        /// Fetches the engine's certificate records and converts the whole list to data-contract
        /// CCertInfo objects. GetSmartCardUserCertList and GetMachineCertList follow the same
        /// pattern.
        /// </summary>
        public List<CCertInfo> GetLocalUserCertList()
        {
            var engineCertList = _clientUtilityAPI.GetLocalUserCertList();

            return Translate2DataContract.Convert(engineCertList);
        }

        public List<CCertInfo> GetSmartCardUserCertList()
        {
            var engineCertList = _clientUtilityAPI.GetSmartCardUserCertList();

            return Translate2DataContract.Convert(engineCertList);
        }

        public bool ReadConfigurationFile(string filename, ref StringBuilder contents)
        {
            return _clientUtilityAPI.ReadConfigurationFile(filename, ref contents);
        }


        public List<CCertInfo> GetMachineCertList()
        {
            var engineCertList = _clientUtilityAPI.GetMachineCertList();

            return Translate2DataContract.Convert(engineCertList);
        }

        public void WriteTroubleShootLog(string xmlLogStr)
        {
            _clientUtilityAPI.WriteTroubleShootLog(xmlLogStr);
        }

        public bool IsClientStartupManagedByUser()
        {
            return _clientUtilityAPI.IsClientStartupManagedByUser();
        }

        public bool HasUserEnabledClientRunOnStartup()
        {
            return _clientUtilityAPI.HasUserEnabledClientRunOnStartup();
        }

        public void SaveUserPrefClientRunOnStartup(bool runOnStartup)
        {
            _clientUtilityAPI.SaveUserPrefClientRunOnStartup(runOnStartup);
        }

        /// <summary>
        /// Goes through the shared EPCmdProxy singleton rather than the per-session API, so every
        /// session uses the same proxy. Both the return code and outputstr come straight from it.
        /// </summary>
        public int ExecuteEPCmd(string command, out string outputstr)
        {
            return EPcmdHelper.EPCmdProxy.Instance.ExecuteEPCmd(command, out outputstr);
        }

        /// <summary>
        /// Subscriptions are handled by the static PluginPipeListener rather than by per-session
        /// state, and they are identified by the given process id. The unsubscribe and response
        /// methods below use that same id.
        /// </summary>
        public bool SubscribePluginPipeEvents(int processId)
        {
            return PluginPipeListener.SubscribePluginPipeEvents(processId);
        }

        public bool UnsubscribePluginPipeEvents(int processId)
        {
            return PluginPipeListener.UnsubscribePluginPipeEvents(processId);
        }

        public void SetPluginPipeCommandResponse(int processId, int commandTransactionId, string response)
        {
            PluginPipeListener.SetPluginPipeCommandResponse(processId, commandTransactionId, response);
        }


        /// <summary>
        /// printersList is always assigned from the converted engine list, whatever bool the engine
        /// returns.
        /// </summary>
        public bool GetInstalledPrinters(out List<CPrinterInfo> printersList)
        {
            List<EngineDefinitions.PrinterInfo> printers = null;

            var retVal = _clientUtilityAPI.GetInstalledPrinters(out printers);

            printersList = Translate2DataContract.Convert(printers);

            return retVal;
        }


        #region VPN Configuration

        /// <summary>
        /// These getters read properties of the engine API instead of calling methods, and return
        /// the values as they are.
        /// </summary>
        public bool IsVPNConfigurationAllowed()
        {
            return _clientUtilityAPI.IsVPNConfigurationAllowed;
        }

        public Dictionary<EnumVPNType, string> GetSupportedVPNs()
        {
            return _clientUtilityAPI.SupportedVPNs;
        }

        public EnumVPNType GetConfiguredVPNType()
        {
            return _clientUtilityAPI.ConfiguredType;
        }

        /// <summary>
        /// The engine result is cast with as, so any result that is not an
        /// EngineDefinitions.VPNConfig reaches the converter as null.
        /// </summary>
        public CVPNConfig GetConfiguredVPN()
        {
            return Translate2DataContract.Convert(_clientUtilityAPI.GetConfigured() as EngineDefinitions.VPNConfig);
        }

        public CVPNConfig GetVPNConfiguration(EnumVPNType vpnType)
        {
            return Translate2DataContract.Convert(
                _clientUtilityAPI.GetConfiguration(vpnType) as EngineDefinitions.VPNConfig);
        }

        /// <summary>
        /// The data-contract configuration is converted to its engine form before saving, and the
        /// engine's success flag is returned.
        /// </summary>
        public bool SaveVPNConfiguration(CVPNConfig vpnConfig)
        {
            return _clientUtilityAPI.SaveConfiguration(Translate2EngineData.Convert(vpnConfig));
        }

        #endregion


        public void ProcessEmailIdProvided(string email)
        {
            _clientUtilityAPI.ProcessEmailIdProvided(email);
        }

        public void HandleActivationUrl(string url)
        {
            _clientUtilityAPI.HandleActivationUrl(url);
        }

        public string GetUpdateLoginUrl(string url)
        {
            return _clientUtilityAPI.GetUpdateLoginUrl();
        }

        public string GetUpdateUrl(string url)
        {
            return _clientUtilityAPI.GetUpdateUrl();
        }

        public string ProfileFinderURL()
        {
            return _clientUtilityAPI.ProfileFinderURL();
        }

        /// <summary>
        /// The progress object is forwarded unchanged, as whichever declared known type the client
        /// sent.
        /// </summary>
        public void HandleActivationEvent(object progress)
        {
            _clientUtilityAPI.HandleActivationEvent(progress);
        }

        public string GetMachineId()
        {
            return _clientUtilityAPI.GetMachineId();
        }

        public List<string> GetAcaActivationDomainList()
        {
            return _clientUtilityAPI.GetAcaActivationDomainList();
        }

        public EnumACAProgress GetAcaProgress()
        {
            return _clientUtilityAPI.GetAcaProgress();
        }

        public void ResetACAState()
        {
            _clientUtilityAPI.ResetACAState();
        }

        public string GetActivationInitUrl()
        {
            return _clientUtilityAPI.GetActivationInitUrl();
        }

        public string GetActivationCodeValidationUrl()
        {
            return _clientUtilityAPI.GetActivationCodeValidationUrl();
        }

        public string GetTokenValidationUrl()
        {
            return _clientUtilityAPI.GetTokenValidationUrl();
        }

        public string GetBlackListUrl()
        {
            return _clientUtilityAPI.GetBlackListUrl();
        }

        public string GetWhiteListUrl()
        {
            return _clientUtilityAPI.GetWhiteListUrl();
        }

        public string GetPrivacyPolicyURL()
        {
            return _clientUtilityAPI.GetPrivacyPolicyURL();
        }

        public void ProcessActivationToken(string token)
        {
            _clientUtilityAPI.ProcessActivationToken(token);
        }
    }
}
