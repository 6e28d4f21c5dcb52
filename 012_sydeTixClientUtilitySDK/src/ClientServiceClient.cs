/*
 * A WCF client proxy for the IClientService contract. Each public method passes its arguments
 * unchanged to ClientBase's Channel and returns whatever the service replies, with no logic,
 * caching or error handling of its own. The constructors only choose how that channel is
 * configured: either from an endpoint in the application configuration or from an explicit binding
 * and address. Communication, timeout and fault exceptions reach the caller directly. Once the
 * underlying channel is faulted, ClientBase cannot carry further calls, so a new instance is
 * needed.
 */
namespace sydeTix.ClientUtilitySDK
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.ServiceModel;
    using System.Text;

    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these members, so stepping into a call goes
    /// straight past the forwarding code.
    /// </summary>
    [DebuggerStepThrough()]
    public class ClientServiceClient : ClientBase<sydeTix.ClientUtilitySDK.IClientService>, sydeTix.ClientUtilitySDK.IClientService
    {

        /// <summary>
        /// Uses the configuration endpoint whose contract matches the contract's ConfigurationName,
        /// IClientService. ClientBase throws if no such endpoint exists, or if several match and
        /// none is named.
        /// </summary>
        public ClientServiceClient()
        {
        }

        /// <summary>
        /// Selects the endpoint element with this name from the application configuration instead
        /// of relying on a single default match.
        /// </summary>
        public ClientServiceClient(string endpointConfigurationName) :
                base(endpointConfigurationName)
        {
        }

        /// <summary>
        /// Takes binding and behaviours from the named endpoint but replaces its address with
        /// remoteAddress.
        /// </summary>
        public ClientServiceClient(string endpointConfigurationName, string remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        public ClientServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) :
                base(endpointConfigurationName, remoteAddress)
        {
        }

        /// <summary>
        /// No configuration file is read on this path; binding and address fully define the
        /// channel.
        /// </summary>
        public ClientServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) :
                base(binding, remoteAddress)
        {
        }

        /// <summary>
        /// Every method goes through base.Channel, which ClientBase creates and opens on first use,
        /// so the first call here also pays the connection cost.
        /// </summary>
        public Version GetServiceVersion()
        {
            return base.Channel.GetServiceVersion();
        }

        /// <summary>
        /// The contract marks this one-way, so the call returns once the message is sent. The
        /// caller gets no confirmation, and service-side exceptions never reach it.
        /// </summary>
        public void TrimWorkingSet(int processId, long maxWorkingSet)
        {
            base.Channel.TrimWorkingSet(processId, maxWorkingSet);
        }

        public void SwitchProfile(string secureKey, string directoryPath)
        {
            base.Channel.SwitchProfile(secureKey, directoryPath);
        }

        public void PauseMobilityEngine()
        {
            base.Channel.PauseMobilityEngine();
        }

        public void ContinueMobilityEngine()
        {
            base.Channel.ContinueMobilityEngine();
        }

        /// <summary>
        /// The cookie passed in is serialized to the service, and on return dCookie is reassigned
        /// from the reply. Both the Boolean and the new cookie come from the service.
        /// </summary>
        public System.Boolean GetCookie(Int32 clientProcessId, ref sydeTix.ClientDefinitions.CCookieInfo dCookie)
        {
            return base.Channel.GetCookie(clientProcessId, ref dCookie);
        }

        public System.Boolean UpdateClientPreference(sydeTix.ClientDefinitions.CCookieInfo dCookie, List<sydeTix.ClientDefinitions.CClientPreference> dClientPrefList)
        {
            return base.Channel.UpdateClientPreference(dCookie, dClientPrefList);
        }

        public void UpdateClientView(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.Constants.EnumClientView view)
        {
            base.Channel.UpdateClientView(cookie, view);
        }

        public System.Boolean ClientShutdown(sydeTix.ClientDefinitions.CCookieInfo dCookie)
        {
            return base.Channel.ClientShutdown(dCookie);
        }

        /// <summary>
        /// The key bytes arrive only through the ref parameter: the caller's array reference is
        /// replaced by the array deserialized from the reply.
        /// </summary>
        public void GetServicePublicKey(ref System.Byte[] publicKey)
        {
            base.Channel.GetServicePublicKey(ref publicKey);
        }

        public Boolean GetConfigUpdate()
        {
            return base.Channel.GetConfigUpdate();
        }

        /// <summary>
        /// profileInfo travels both ways and is replaced by the reply's list, while brandInfo is
        /// sent only.
        /// </summary>
        public void GetProfileDetails(ref List<string> profileInfo, String brandInfo)
        {
            base.Channel.GetProfileDetails(ref profileInfo, brandInfo);
        }

        public List<CultureInfo> GetSupportedCultures()
        {
            return base.Channel.GetSupportedCultures();
        }

        /// <summary>
        /// DebuggerNonUserCode makes a Just My Code debugger treat this as external code. The
        /// monitor's responsiveness check calls a KeepAlive and counts any exception as "not
        /// responding".
        /// </summary>
        [DebuggerNonUserCode()]
        public System.Boolean KeepAlive()
        {
            return base.Channel.KeepAlive();
        }

        public System.Boolean ProcessSQMUploaded(System.String fileName)
        {
            return base.Channel.ProcessSQMUploaded(fileName);
        }

        public System.Boolean CopyDownloadedUpdate(System.String fileName)
        {
            return base.Channel.CopyDownloadedUpdate(fileName);
        }

        public System.Boolean ProcessDownloadedUpdate(System.String parameter)
        {
            return base.Channel.ProcessDownloadedUpdate(parameter);
        }

        public System.Boolean ProcessActivationData(System.String activationXml)
        {
            return base.Channel.ProcessActivationData(activationXml);
        }

        public System.String GetProfileStatus()
        {
            return base.Channel.GetProfileStatus();
        }

        public Int32 GetServiceProcessId()
        {
            return base.Channel.GetServiceProcessId();
        }

        public Dictionary<String, String> GetVariablesCache()
        {
            return base.Channel.GetVariablesCache();
        }

        public List<String> GetTrustedCAList()
        {
            return base.Channel.GetTrustedCAList();
        }

        public List<sydeTix.ClientDefinitions.CCertInfo> GetLocalUserCertList()
        {
            return base.Channel.GetLocalUserCertList();
        }

        public List<sydeTix.ClientDefinitions.CCertInfo> GetSmartCardUserCertList()
        {
            return base.Channel.GetSmartCardUserCertList();
        }

        /// <summary>
        /// contents is reassigned to the StringBuilder deserialized from the reply, so any other
        /// reference to the original builder does not see the file text.
        /// </summary>
        public Boolean ReadConfigurationFile(String filename, ref System.Text.StringBuilder contents)
        {
            return base.Channel.ReadConfigurationFile(filename, ref contents);
        }

        public List<sydeTix.ClientDefinitions.CCertInfo> GetMachineCertList()
        {
            return base.Channel.GetMachineCertList();
        }

        public void WriteTroubleShootLog(String xmlLogStr)
        {
            base.Channel.WriteTroubleShootLog(xmlLogStr);
        }

        /// <summary>
        /// Although void, this operation is request-reply in the contract, so it blocks until the
        /// service has processed it and surfaces service faults.
        /// </summary>
        public void SaveUserPrefClientRunOnStartup(Boolean runOnStartup)
        {
            base.Channel.SaveUserPrefClientRunOnStartup(runOnStartup);
        }

        public Boolean HasUserEnabledClientRunOnStartup()
        {
            return base.Channel.HasUserEnabledClientRunOnStartup();
        }

        public Boolean IsClientStartupManagedByUser()
        {
            return base.Channel.IsClientStartupManagedByUser();
        }

        /// <summary>
        /// printersList is assigned from the reply whatever the Boolean result, and nothing from
        /// the caller is sent for it.
        /// </summary>
        public Boolean GetInstalledPrinters(out List<sydeTix.ClientDefinitions.CPrinterInfo> printersList)
        {
            return base.Channel.GetInstalledPrinters(out printersList);
        }

        public void ProcessEmailIdProvided(String email)
        {
            base.Channel.ProcessEmailIdProvided(email);
        }

        public void HandleActivationUrl(String url)
        {
            base.Channel.HandleActivationUrl(url);
        }

        public String GetUpdateLoginUrl()
        {
            return base.Channel.GetUpdateLoginUrl();
        }

        public String GetUpdateUrl()
        {
            return base.Channel.GetUpdateUrl();
        }

        public String ProfileFinderURL()
        {
            return base.Channel.ProfileFinderURL();
        }

        /// <summary>
        /// progress is typed object, so only the types the contract lists with ServiceKnownType,
        /// besides built-in primitives, can be serialized. This call is one-way.
        /// </summary>
        public void HandleActivationEvent(object progress)
        {
            base.Channel.HandleActivationEvent(progress);
        }

        public List<String> GetAcaActivationDomainList()
        {
            return base.Channel.GetAcaActivationDomainList();
        }

        public sydeTix.Constants.EnumACAProgress GetAcaProgress()
        {
            return base.Channel.GetAcaProgress();
        }

        /// <summary>
        /// One-way, like ProcessActivationToken below, so there is no confirmation that the reset
        /// happened.
        /// </summary>
        public void ResetACAState()
        {
            base.Channel.ResetACAState();
        }

        public string GetMachineId()
        {
            return base.Channel.GetMachineId();
        }



        public bool IsVPNConfigurationAllowed()
        {
            return base.Channel.IsVPNConfigurationAllowed();
        }



        public string GetActivationInitUrl()
        {
            return base.Channel.GetActivationInitUrl();
        }

        public string GetActivationCodeValidationUrl()
        {
            return base.Channel.GetActivationCodeValidationUrl();
        }

        public string GetTokenValidationUrl()
        {
            return base.Channel.GetTokenValidationUrl();
        }

        /// <summary>
        /// The dictionary is rebuilt from the reply's key/value list, so its keys are unique
        /// EnumVPNType values.
        /// </summary>
        public Dictionary<sydeTix.Constants.EnumVPNType, string> GetSupportedVPNs()
        {
            return base.Channel.GetSupportedVPNs();
        }

        public sydeTix.Constants.EnumVPNType GetConfiguredVPNType()
        {
            return base.Channel.GetConfiguredVPNType();
        }

        public sydeTix.ClientDefinitions.CVPNConfig GetConfiguredVPN()
        {
            return base.Channel.GetConfiguredVPN();
        }

        public sydeTix.ClientDefinitions.CVPNConfig GetVPNConfiguration(sydeTix.Constants.EnumVPNType vpnType)
        {
            return base.Channel.GetVPNConfiguration(vpnType);
        }

        /// <summary>
        /// Takes the whole CVPNConfig object; the Boolean result is the only feedback on whether
        /// the service accepted it.
        /// </summary>
        public Boolean SaveVPNConfiguration(sydeTix.ClientDefinitions.CVPNConfig vpnConfig)
        {
            return base.Channel.SaveVPNConfiguration(vpnConfig);
        }
        public string GetBlackListUrl()
        {
            return base.Channel.GetBlackListUrl();
        }

        public string GetWhiteListUrl()
        {
            return base.Channel.GetWhiteListUrl();
        }

        public string GetPrivacyPolicyURL()
        {
            return base.Channel.GetPrivacyPolicyURL();
        }

        public void ProcessActivationToken(string token)
        {
            base.Channel.ProcessActivationToken(token);
        }
    }
}
