using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Globalization;

using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.Utils;

namespace sydeTix.ClientUtilitySDK
{
    /// <summary>
    /// Client-side view of the background utility service. Preference, view and shutdown calls take
    /// the cookie returned by GetCookie, so GetCookie has to succeed first.
    /// </summary>
    public interface IClientUtilityMgr
    {
        /// <summary>
        /// Get version of ClientUtilityService
        /// </summary>
        Version GetServiceVersion();
        /// <summary>
        /// Pauses MobilityEngine module
        /// </summary>
        bool PauseMobilityEngine();
        /// <summary>
        /// Resumes/Continues MobilityEngine module
        /// </summary>
        bool ContinueMobilityEngine();
        /// <summary>
        /// Trim process working set.
        /// </summary>
        bool TrimWorkingSet(int processId, long maxWorkingSet);
        /// <summary>
        /// Get Cookie
        /// </summary>
        bool GetCookie(int clientProcessId, ref CCookieInfo cookie);
        /// <summary>
        /// Update client preference
        /// </summary>
        bool UpdateClientPreference(CCookieInfo cookie, List<CClientPreference> clientPreferences);
        /// <summary>
        /// Update client view
        /// </summary>
        void UpdateClientView(CCookieInfo cookie, EnumClientView view);
        /// <summary>
        /// Notification client is shutting down
        /// </summary>
        bool ClientShutdown(CCookieInfo cookie);
        /// <summary>
        /// Subscribe service event
        /// </summary>
        void SubscribeServiceEvents(Action<CNTServiceEvent> handler);
        /// <summary>
        /// Service is available
        /// </summary>
        bool IsServiceAvailable();
        /// <summary>
        /// Get service public key
        /// </summary>
        byte[] GetServicePublicKey();
        /// <summary>
        /// Gets the status of the service
        /// </summary>
        EnumServiceStatus GetServiceStatus();
        /// <summary>
        /// Gets the ProcessID of the service
        /// </summary>
        int GetServiceProcessId();
        /// <summary>
        /// Gets the key value pairs of brand configuration file cache
        /// </summary>
        Dictionary<string, string> GetVariablesCache();
        /// <summary>
        /// Event when the client has been updated
        /// </summary>
        void SubscribeClientUpdateEvent(Action<CClientUpdateEventArg> handler);
        /// <summary>
        /// Get profile details
        /// </summary>
        List<string> GetProfileDetails(string brandInfo);

        /// <summary>
        /// Returns the profile status as a plain string, with no parsing of it on this side.
        /// </summary>
        string GetProfileStatus();
        /// <summary>
        /// To switch profile
        /// </summary>
        bool SwitchProfile(string secureKey, string directoryPath);

        /// <summary>
        /// Lists the cultures the client may offer for display.
        /// </summary>
        List<CultureInfo> GetSupportedCultures();

        /// <summary>
        /// Each file operation below reports success through its bool result rather than by
        /// throwing.
        /// </summary>
        bool ProcessSQMUploaded(string fileName);

        bool CopyDownloadedUpdate(string fileName);

        bool ProcessDownloadedUpdate(string parameter);

        /// <summary>
        /// Takes the activation data as raw XML text and hands it to the service unchanged.
        /// </summary>
        bool ProcessActivationData(string activationXml);
        /// <summary>
        /// Keep alive for network idle trigger.
        /// </summary>
        bool KeepAlive();
        /// <summary>
        /// Get Trusted Authority certificate list
        /// </summary>
        List<string> GetTrustedCAList();
        /// <summary>
        ///  Get User cert list
        /// </summary>
        List<CCertInfo> GetLocalUserCertList();
        /// <summary>
        /// Get SmartCard User cert list
        /// </summary>
        List<CCertInfo> GetSmartCardUserCertList();
        /// <summary>
        /// Get Machine cert list
        /// </summary>
        List<CCertInfo> GetMachineCertList();

        /// <summary>
        /// Only asks for a refresh; the outcome arrives through the handler given to
        /// SubscribeConfigFileUpdate.
        /// </summary>
        void RequestConfigUpdate();

        /// <summary>
        /// Event when configuration file update.
        /// </summary>
        void SubscribeConfigFileUpdate(Action<CConfigFileUpdatedEvent> handler);
        /// <summary>
        /// The out string carries the file text only when the call returns true.
        /// </summary>
        bool ReadConfigurationFile(string filename, out string contents);
        /// <summary>
        /// The log entry is passed as a serialized XML string.
        /// </summary>
        void WriteTroubleShootLog(string xmlLogStr);

        /// <summary>
        /// Decides whether the run-on-startup preference below applies at all.
        /// </summary>
        bool IsClientStartupManagedByUser();
        bool HasUserEnabledClientRunOnStartup();
        void SaveUserPrefClientRunOnStartup(bool runOnStartup);
        /// <summary>
        /// The printer list is returned through the out argument, and the bool reports whether it
        /// was read.
        /// </summary>
        bool GetInstalledPrinters(out List<CPrinterInfo> printersList);

        /// <summary>
        /// These calls return nothing, so progress has to be followed through the ACA and provision
        /// events.
        /// </summary>
        void ProcessEmailIdProvided(string email);
        void HandleActivationUrl(string url);
        void HandleActivationEvent(object progress);

        string GetUpdateLoginUrl();
        string GetUpdateUrl();
        string ProfileFinderURL();
        string GetMachineId();
        List<string> GetAcaActivationDomainList();

        /// <summary>
        /// Progress can be polled here or received from SubscribeACAProgressEvent; ResetACAState
        /// clears it.
        /// </summary>
        EnumACAProgress GetAcaProgress();
        void ResetACAState();
        string GetActivationInitUrl();
        string GetActivationCodeValidationUrl();

        //Added to support token based activation
        string GetTokenValidationUrl();

        /// <summary>
        /// Check this before SaveVPNConfiguration.
        /// </summary>
        bool IsVPNConfigurationAllowed();
        /// <summary>
        /// Maps each VPN type the client supports to its display text.
        /// </summary>
        Dictionary<EnumVPNType, string> GetSupportedVPNs();
        EnumVPNType GetConfiguredVPNType();
        CVPNConfig GetConfiguredVPN();
        CVPNConfig GetVPNConfiguration(EnumVPNType vpnType);
        bool SaveVPNConfiguration(CVPNConfig vpnConfig);

        /// <summary>
        /// Each subscribe call has a matching unsubscribe that takes the same delegate instance, so
        /// keep the reference to remove the handler later.
        /// </summary>
        void SubscribeACAProgressEvent(Action<CAcaProgressEventArg> handler);
        void UnSubscribeACAProgressEvent(Action<CAcaProgressEventArg> handler);
       
        void SubscribeProvisionProgressEvent(Action<CProvisionProgressEventArg> hanlder);
        void UnSubscribeProvisionProgressEvent(Action<CProvisionProgressEventArg> hanlder);
        string GetBlackListUrl();
        string GetWhiteListUrl();
        string GetPrivacyPolicyURL();

        void ProcessActivationToken(string token);
  }
}
