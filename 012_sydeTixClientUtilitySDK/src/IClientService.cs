/*
 * Declares the WCF service contract that ClientServiceClient implements and the service listens
 * on. Each operation carries an explicit Action, and request-reply operations also carry a
 * ReplyAction; messages are matched on these, not on the C# method names. Renaming a method
 * therefore leaves the wire contract unchanged, while editing an Action string breaks calls to a
 * service that still expects the old one. Operations marked IsOneWay get no reply message: no
 * result, no fault and no confirmation. All other operations block until the service replies or
 * the binding's timeout elapses, and declaration order plays no part in dispatch.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Globalization;
using System.Text;
using sydeTix.ClientDefinitions;
using System.Net.NetworkInformation;
using sydeTix.Constants;

namespace sydeTix.ClientUtilitySDK
{
    /// <summary>
    /// Namespace sets the XML namespace for the contract's messages. ConfigurationName is the value
    /// an endpoint's contract attribute must use in configuration, and ClientServiceClient's
    /// configuration-based constructors look it up.
    /// </summary>
    [ServiceContract(Namespace = "http://sydeTix.WCFClientUtilityService", ConfigurationName = "IClientService")]
    public interface IClientService
    {

        /// <summary>
        /// Request-reply: the caller waits for the service's Version object.
        /// </summary>
        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetServiceVersion", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetServiceVersionResponse")]
        System.Version GetServiceVersion();

        /// <summary>
        /// One-way: processId and maxWorkingSet are delivered with no acknowledgment or error back
        /// to the caller.
        /// </summary>
        [OperationContract(IsOneWay = true, Action = "http://sydeTix.WCFClientUtilityService/IClientService/TrimWorkingSet")]
        void TrimWorkingSet(int processId, long maxWorkingSet);

        /// <summary>
        /// One-way, so the caller learns nothing from this call about whether the switch succeeded.
        /// </summary>
        [OperationContract(IsOneWay = true, Action = "http://sydeTix.WCFClientUtilityService/IClientService/SwitchProfile")]
        void SwitchProfile(string secureKey, string directoryPath);

        /// <summary>
        /// PauseMobilityEngine and ContinueMobilityEngine are both one-way and return as soon as
        /// their message is sent.
        /// </summary>
        [OperationContract(IsOneWay = true, Action = "http://sydeTix.WCFClientUtilityService/IClientService/PauseMobilityEngine")]
        void PauseMobilityEngine();

        [OperationContract(IsOneWay = true, Action = "http://sydeTix.WCFClientUtilityService/IClientService/ContinueMobilityEngine")]
        void ContinueMobilityEngine();

        /// <summary>
        /// A ref parameter needs a reply message to carry its new value back, so this cannot be
        /// one-way. The cookie goes to the service and returns updated with the Boolean.
        /// </summary>
        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetCookie", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetCookieResponse")]
        System.Boolean GetCookie(int clientProcessId, ref CCookieInfo dCookie);

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/UpdateClientPreference", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/UpdateClientPreferenceResponse")]
        System.Boolean UpdateClientPreference(CCookieInfo dCookie, List<CClientPreference> dClientPrefList);

        /// <summary>
        /// Unlike UpdateClientPreference and ClientShutdown, which also take the cookie, this
        /// one-way call returns no Boolean and reports no failure.
        /// </summary>
        [OperationContract(IsOneWay = true, Action = "http://sydeTix.WCFClientUtilityService/IClientService/UpdateClientView")]
        void UpdateClientView(CCookieInfo cookie, EnumClientView view);

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/ClientShutdown", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/ClientShutdownResponse")]
        System.Boolean ClientShutdown(CCookieInfo dCookie);

        /// <summary>
        /// Returns void but stays request-reply, because the key comes back through the ref byte
        /// array in the reply.
        /// </summary>
        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetServicePublicKey", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetServicePublicKeyResponse")]
        void GetServicePublicKey(ref System.Byte[] publicKey);

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetConfigUpdate", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetConfigUpdateResponse")]
        Boolean GetConfigUpdate();

        /// <summary>
        /// Request-reply for the same reason: profileInfo is a ref list filled from the reply,
        /// while brandInfo only goes to the service.
        /// </summary>
        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetProfileDetails", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetProfileDetailsResponse")]
        void GetProfileDetails(ref List<string> profileInfo, String brandInfo);

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetSupportedCultures", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetSupportedCulturesResponse")]
        List<CultureInfo> GetSupportedCultures();

        /// <summary>
        /// Request-reply, so a true result shows the service actually received and processed a
        /// message, not just that the channel opened.
        /// </summary>
        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/KeepAlive", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/KeepAliveResponse")]
        System.Boolean KeepAlive();

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/ProcessSQMUploaded", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/ProcessSQMUploadedResponse")]
        System.Boolean ProcessSQMUploaded(System.String fileName);

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/CopyDownloadedUpdate", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/CopyDownloadedUpdateResponse")]
        System.Boolean CopyDownloadedUpdate(System.String fileName);

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/ProcessDownloadedUpdate", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/ProcessDownloadedUpdateResponse")]
        System.Boolean ProcessDownloadedUpdate(System.String parameter);

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/ProcessActivationData", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/ProcessActivationDataResponse")]
        System.Boolean ProcessActivationData(System.String activationXml);

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetProfileStatus", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetProfileStatusResponse")]
        System.String GetProfileStatus();

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetServiceProcessId", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetServiceProcessIdResponse")]
        Int32 GetServiceProcessId();

        /// <summary>
        /// The dictionary is sent as a key/value list and rebuilt on the client, so keys are unique
        /// strings.
        /// </summary>
        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetVariablesCache", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetVariablesCacheResponse")]
        Dictionary<String, String> GetVariablesCache();

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetTrustedCAList", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetTrustedCAListResponse")]
        List<String> GetTrustedCAList();

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetLocalUserCertList", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetLocalUserCertListResponse")]
        List<CCertInfo> GetLocalUserCertList();

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetSmartCardUserCertList", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetSmartCardUserCertListResponse")]
        List<CCertInfo> GetSmartCardUserCertList();

        /// <summary>
        /// The StringBuilder is serialized both ways: whatever the caller put in is sent, and the
        /// reply's builder replaces the caller's reference.
        /// </summary>
        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/ReadConfigurationFile", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/ReadConfigurationFileResponse")]
        Boolean ReadConfigurationFile(String filename, ref System.Text.StringBuilder contents);

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetMachineCertList", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetMachineCertListResponse")]
        List<CCertInfo> GetMachineCertList();

        /// <summary>
        /// Returns void yet is request-reply, so the caller blocks until logging finishes and sees
        /// service faults. That differs from the one-way operations.
        /// </summary>
        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/WriteTroubleShootLog", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/WriteTroubleShootLogResponse")]
        void WriteTroubleShootLog(String xmlLogStr);

        /// <summary>
        /// These three run-on-startup operations are all request-reply, including the void setter,
        /// so a following read waits until the write has been processed.
        /// </summary>
        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/IsClientStartupManagedByUser", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/IsClientStartupManagedByUserResponse")]
        Boolean IsClientStartupManagedByUser();

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/HasUserEnabledClientRunOnStartup", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/HasUserEnabledClientRunOnStartupResponse")]
        Boolean HasUserEnabledClientRunOnStartup();

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/SaveUserPrefClientRunOnStartup", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/SaveUserPrefClientRunOnStartupResponse")]
        void SaveUserPrefClientRunOnStartup(Boolean runOnStartup);

        /// <summary>
        /// An out parameter has no value on the way in; the list exists only in the reply.
        /// </summary>
        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetInstalledPrinters", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetInstalledPrintersResponse")]
        Boolean GetInstalledPrinters(out List<CPrinterInfo> printersList);

        /// <summary>
        /// ProcessEmailIdProvided and HandleActivationUrl are one-way: the email or URL is sent,
        /// and nothing comes back.
        /// </summary>
        [OperationContract(IsOneWay = true, Action = "http://sydeTix.WCFClientUtilityService/IClientService/ProcessEmailIdProvided")]
        void ProcessEmailIdProvided(String email);

        [OperationContract(IsOneWay = true, Action = "http://sydeTix.WCFClientUtilityService/IClientService/HandleActivationUrl")]
        void HandleActivationUrl(String url);

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetUpdateLoginUrl", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetUpdateLoginUrlResponse")]
        string GetUpdateLoginUrl();

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetUpdateUrl", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetUpdateUrlResponse")]
        string GetUpdateUrl();

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/ProfileFinderURL", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/ProfileFinderURLResponse")]
        string ProfileFinderURL();

        /// <summary>
        /// progress is typed object, so the serializer must be told which concrete types may fill
        /// it. The two ServiceKnownType entries allow EnumProvisionProgress and EnumACAProgress
        /// values; any other non-primitive type fails to serialize. Being one-way, errors on the
        /// service side are not reported.
        /// </summary>
        [OperationContract(IsOneWay = true, Action = "http://sydeTix.WCFClientUtilityService/IClientService/HandleActivationEvent")]
        [ServiceKnownType(typeof(EnumProvisionProgress))]
        [ServiceKnownType(typeof(EnumACAProgress))]
        void HandleActivationEvent(object progress);

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetMachineId", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetMachineIdResponse")]
        string GetMachineId();

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetAcaActivationDomainList", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetAcaActivationDomainListResponse")]
        List<String> GetAcaActivationDomainList();

        /// <summary>
        /// EnumACAProgress is also one of the known types for HandleActivationEvent, so the same
        /// enum can flow in both directions.
        /// </summary>
        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetAcaProgress", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetAcaProgressResponse")]
        EnumACAProgress GetAcaProgress();

        /// <summary>
        /// One-way reset with no confirmation.
        /// </summary>
        [OperationContract(IsOneWay = true, Action = "http://sydeTix.WCFClientUtilityService/IClientService/ResetACAState")]
        void ResetACAState();

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetActivationInitUrl", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetActivationInitUrlResponse")]
        string GetActivationInitUrl();

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetActivationCodeValidationUrl", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetActivationCodeValidationUrlResponse")]
        string GetActivationCodeValidationUrl();

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetTokenValidationUrl", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetTokenValidationUrlResponse")]
        string GetTokenValidationUrl();

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/IsVPNConfigurationAllowed", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/IsVPNConfigurationAllowedResponse")]
        bool IsVPNConfigurationAllowed();

        /// <summary>
        /// The keys are EnumVPNType values, which can be passed to GetVPNConfiguration.
        /// </summary>
        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetSupportedVPNs", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetSupportedVPNsResponse")]
        Dictionary<EnumVPNType, String> GetSupportedVPNs();

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetConfiguredVPNType", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetConfiguredVPNTypeResponse")]
        EnumVPNType GetConfiguredVPNType();

        /// <summary>
        /// GetConfiguredVPN takes no argument, while GetVPNConfiguration below takes the VPN type
        /// to look up.
        /// </summary>
        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetConfiguredVPN", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetConfiguredVPNResponse")]
        CVPNConfig GetConfiguredVPN();

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetVPNConfiguration", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetVPNConfigurationResponse")]
        CVPNConfig GetVPNConfiguration(EnumVPNType vpnType);

        /// <summary>
        /// The Boolean reply is the only sign of whether the service stored the configuration.
        /// </summary>
        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/SaveVPNConfiguration", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/SaveVPNConfigurationResponse")]
        Boolean SaveVPNConfiguration(CVPNConfig vpnConfig);

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetBlackListUrl", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetBlackListUrlResponse")]
        string GetBlackListUrl();

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetWhiteListUrl", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetWhiteListUrlResponse")]
        string GetWhiteListUrl();

        [OperationContract(Action = "http://sydeTix.WCFClientUtilityService/IClientService/GetPrivacyPolicyURL", ReplyAction = "http://sydeTix.WCFClientUtilityService/IClientService/GetPrivacyPolicyURLResponse")]
        string GetPrivacyPolicyURL();

        /// <summary>
        /// One-way: the token is delivered with no result, so outcomes must be observed through
        /// other operations.
        /// </summary>
        [OperationContract(IsOneWay = true, Action = "http://sydeTix.WCFClientUtilityService/IClientService/ProcessActivationToken")]
        void ProcessActivationToken(string token);

    }
}
