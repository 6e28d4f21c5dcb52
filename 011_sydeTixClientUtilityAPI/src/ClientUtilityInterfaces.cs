using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Pipes;
using System.Text;

using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace sydeTix.ClientUtilityAPI
{
    /// <summary>
    /// Callback signature for client update progress notifications.
    /// </summary>
    public delegate void ClientUpdateEventDelegate(ClientUpdateEventArg updateArg);

    /// <summary>
    /// Callback signature for ACA progress notifications.
    /// </summary>
    public delegate void AcaProgressEventDelegate(AcaProgressEventArg updateArg);

    /// <summary>
    /// ClientUtilityAPI Plug-In Processs Monitoring Interface.
    /// </summary>
    public interface IClientProcessMonitor
    {
        /// <summary>
        /// Starts monitoring a client process with the given process name at the given interval.
        /// Useful for launching applications and helping application programmers.
        /// MobilityEngine_ClientProcessNotFound event will when the given process exits.
        /// </summary>
        void MonitorClientProcess(string processName, int frequency);

        /// <summary>
        /// Starts monitoring a client process with the given process id at the given interval.
        /// Useful for launching applications and helping application programmers.
        /// MobilityEngine_ClientProcessNotFound event will when the given process exits.
        /// </summary>
        void MonitorClientProcess(int processId, int frequency);
    }

    /// <summary>
    /// Subscription and update-file operations for client updates. The member names here are
    /// spelled differently from the matching members of IClientUtility, so one class implementing
    /// both has to provide each spelling.
    /// </summary>
    internal interface IClientUpdateEventProvider
    {
        /// <summary>
        /// Subscribe to all the Client update progress related events
        /// </summary>        
        void SubcribeClientUpdateProgressEvent();

        /// <summary>
        /// UnSubscribe from all the Client update progress related events
        /// </summary>       
        void UnSubcribeClientUpdateProgressEvent();

        /// <summary>
        /// Interface method called by UI projects to check if new version
        /// of the client is available or not.
        /// </summary>
        bool GetConfigUpdate();

        /// <summary>
        /// Takes a file name.
        /// </summary>
        bool ProcessSQMUploaded(String fileName);

        /// <summary>
        /// Copies the client update file from the Data\temp\updateservice directory 
        /// to the sharedDataPath/temp/updateservice directory location.
        /// This method is also used to update the customer configuration file. 
        /// When the client profile is installed the licensee configuration 
        /// file is copied to the sharedDataPath\ folder and this 
        /// method can be used to copy the updated file to that target location.
        /// </summary>       
        bool CopyDownloadedUpdate(String fileName);

        /// <summary>
        /// Processes the downloaded client update file
        /// </summary>
        /// <param name="parameter">
        /// The file name of the client update file that has to be
        /// processed; the string "SQM" for the SQM data that needs
        /// to be uploaded.</param>
        bool ProcessDownloadedUpdate(String parameter);
    }

    /// <summary>
    /// Subscription to ACA progress events.
    /// </summary>
    internal interface IAcaProgressEventProvider
    {
        /// <summary>
        /// Subscribe to all the ACA progress related events
        /// </summary>        
        void SubcribeACAProgressEvent();

        /// <summary>
        /// UnSubscribe from all the ACA progress related events
        /// </summary>       
        void UnSubcribeACAProgressEvent();
    }

    /// <summary>
    /// Subscription to the event raised when the configuration file is updated.
    /// </summary>
    internal interface IConfigFileUpdatedEventProvider
    {
        /// <summary>
        /// Subscribe to the Config File update related event
        /// </summary>
        void SubscribeConfigFileUpdatedEvent();

        /// <summary>
        /// UnSubscribe from the Config File update related event
        /// </summary>
        void UnSubscribeConfigFileUpdatedEvent();
    }


    /// <summary>
    /// ClientUtilityAPI Client Utility Interface
    /// </summary>
    internal interface IClientUtility
    {
        #region Service related

        /// <summary>
        /// Version of the Client Service
        /// </summary>
        /// <returns>Client Service version</returns>
        Version GetServiceVersion();

        /// <summary>
        /// This interface should only be accessed by UpdateClient.exe
        /// To switch the profile from one to another.
        /// </summary>
        /// <param name="secureKey">Serial Number of the Target profile</param>
        /// <param name="directoryPath">Directory where the client profile is installed</param>
        void SwitchProfile(String secureKey, String directoryPath);

        /// <summary>
        /// Client Service sets its state to pause.
        /// All incoming engine events will be discarded until client service is in paused state.
        /// Client Ui has to make this call when they don't want to process the engine events during an update.
        /// </summary>
        void PauseMobilityEngine();

        /// <summary>
        /// Client Service sets its state to continue.
        /// Client Ui has to make this call after completing an update.
        /// </summary>
        void ContinueMobilityEngine();

        /// <summary>
        /// Trim the working set each time the clients does any media detection 
        /// </summary>
        /// <param name="processId"> process id of the client process</param>
        /// <param name="maxWorkingSet"> max memory allocated to the client process</param>
        void TrimWorkingSet(int processId, long maxWorkingSet);

        /// <summary>
        /// Fills cookie by reference for the given client process and returns a bool result.
        /// </summary>
        bool GetCookie(int clientProcessId, ref CookieInfo cookie);

        /// <summary>
        /// Takes a cookie and a list of preferences, and returns a bool result.
        /// </summary>
        bool UpdateClientPreference(CookieInfo cookie, List<ClientPreference> clientPrefList);

        /// <summary>
        /// Takes the cookie of the client and returns a bool result.
        /// </summary>
        bool ClientShutdown(CookieInfo cookie);

        /// <summary>
        /// Gets the public key from the client service.
        /// </summary>
        /// <param name="publicKey">Public Key of the client</param>
        void GetServicePublicKey(ref byte[] publicKey);

        #endregion

        #region Client Update Service related

        /// <summary>
        /// Interface method called by UI projects to check if new version
        /// of the client is available or not.
        /// </summary>
        bool GetConfigUpdate();

        /// <summary>
        /// Subscribe to all the Client update progress related events
        /// </summary>
        void SubscribeClientUpdateProgressEvent();

        /// <summary>
        /// UnSubscribe from all the Client update progress related events
        /// </summary>
        void UnsubscribeClientUpdateProgressEvent();

        /// <summary>
        /// Subscribe to the Config File update related event
        /// </summary>
        void SubscribeConfigFileUpdatedEvent();

        /// <summary>
        /// UnSubscribe from the Config File update related event
        /// </summary>
        void UnSubscribeConfigFileUpdatedEvent();

        #endregion

        /// <summary>
        /// Get the list of supported cultures.
        /// </summary>
        List<CultureInfo> GetSupportedCultures();

        /// <summary>
        /// profileInfo is passed by reference, so the implementation may replace the list as well
        /// as fill it.
        /// </summary>
        void GetProfileDetails(ref List<String> profileInfo, String brandInfo);

        /// <summary>
        /// This method called by the UI to indicate that they are alive.
        /// </summary>
        bool KeepAlive();

        /// <summary>
        /// Takes a file name.
        /// </summary>
        bool ProcessSQMUploaded(String fileName);


        /// <summary>
        /// Copies the client update file from the Data\temp\updateservice directory 
        /// to the sharedDataPath/temp/updateservice directory location.
        /// This method is also used to update the customer configuration file. 
        /// When the client profile is installed the licensee configuration 
        /// file is copied to the sharedDataPath\ folder and this 
        /// method can be used to copy the updated file to that target location.
        /// This method can also be used to copy a downloaded profile update 
        /// from Data\temp\profileservice to sharedDataPath\temp\profileservice
        /// directory.
        /// </summary>
        bool CopyDownloadedUpdate(String fileName);

        /// <summary>
        /// Processes the downloaded client update file.
        ///
        /// When updating or repairing the client profile, 
        /// this method can be used to perform the file 
        /// replacement in the main profile directory.
        /// </summary>
        /// <param name="parameter">The file name of the client update file 
        /// that has to be processed; the string "SQM" for the SQM data that 
        /// needs to be uploaded.</param>
        bool ProcessDownloadedUpdate(String parameter);

        /// <summary>
        /// Processes the activation data
        /// </summary>
        /// <param name="activationXml">activation Xml Data</param>
        bool ProcessActivationData(string activationXml);

        /// <summary>
        /// Gets the current status of the client profile
        /// </summary>
        /// <returns>Profile Status</returns>
        string GetProfileStatus();
               
        /// <summary>
        /// Returns the service status as an EnumServiceStatus value.
        /// </summary>
        EnumServiceStatus GetServiceStatus();

        #region Support methods

        /// <summary>
        /// Get the client service process Id. 
        /// </summary>
        /// <returns>Client service process id</returns>
        int GetServiceProcessId();

        /// <summary>
        /// Returns a dictionary keyed by variable name.
        /// </summary>
        Dictionary<string, string> GetVariablesCache();

        /// <summary>
        /// Returns the trusted CA list as strings.
        /// </summary>
        List<string> GetTrustedCAList();

        /// <summary>
        /// Returns certificate details as CertInfo items.
        /// </summary>
        List<CertInfo> GetLocalUserCertList();

        /// <summary>
        /// Returns the smart card user certificates as CertInfo items.
        /// </summary>
        List<CertInfo> GetSmartCardUserCertList();

        /// <summary>
        /// Returns the machine certificates as CertInfo items.
        /// </summary>
        List<CertInfo> GetMachineCertList();

        /// <summary>
        /// The file's text is returned in contents, passed by reference, and the return value
        /// reports success.
        /// </summary>
        bool ReadConfigurationFile(String filename, ref StringBuilder contents);

        /// <summary>
        /// Takes the log entry as an XML string.
        /// </summary>
        void WriteTroubleShootLog(String xmlLogStr);

        /// <summary>
        /// Flag to check if the "run on startup" feature
        /// is managed by Windows Task Scheduler or user PC's registry 
        /// </summary>
        bool IsClientStartupManagedByUser();

        /// <summary>
        /// Check if user has registered for "run on startup" feature 
        /// </summary>
        bool HasUserEnabledClientRunOnStartup();

        /// <summary>
        /// Turn on "run on startup" feature based on user preference
        /// </summary>
        void SaveUserPrefClientRunOnStartup(bool runOnStartup);

        /// <summary>
        /// Tells if the client machine has a virtual printer Installed or not.
        /// </summary>
        /// <param name="printersList">List contains the virtual and printer info.</param>
        bool GetInstalledPrinters(out List<PrinterInfo> printersList);

        /// <summary>
        /// UI uses this method to provide the mobile email id to the service
        /// </summary>
        void ProcessEmailIdProvided(String email);

        /// <summary>
        /// Process the client activation URL. This will abort all the engine operations and will start client activation.
        /// </summary>
        void HandleActivationUrl(String url);

        /// <summary>
        /// Gets the update login url from the engine config file.
        /// </summary>
        string GetUpdateLoginUrl();

        /// <summary>
        /// Gets the update url from the engine config file
        /// </summary>
        string GetUpdateUrl();

        /// <summary>
        /// Gets the profile finder URL from the engine config file.
        /// </summary>
        string ProfileFinderURL();

        /// <summary>
        /// Gets the machine id.
        /// </summary>
        string GetMachineId();
        #endregion
        #region ACA Methods

        /// <summary>
        /// Get the ACA Update Domains
        /// </summary>
        /// <returns>ACA Update Domain list</returns>
        List<string> GetAcaActivationDomainList();

        /// <summary>
        /// Update the CCI with the ACA progress 
        /// </summary>        
        EnumACAProgress GetAcaProgress();

        /// <summary>
        /// Resets ACA State to default states so as to resume ACA on destroy
        /// </summary>
        void ResetACAState();

        /// <summary>
        /// The ACA and privacy URL getters below take no arguments and each return a single URL
        /// string.
        /// </summary>
        string GetActivationInitUrl();

        string GetActivationCodeValidationUrl();

        String GetTokenValidationUrl();

        string GetBlackListUrl();

        string GetWhiteListUrl();

        string GetPrivacyPolicyURL();

        /// <summary>
        ///     Call 3.0 Api to process the ACA Token.
        /// </summary>
        /// <param name="token">
        ///A token obtained by calling ACA URLs is first processed by ACA itself.
        ///Upon successful processing ACA returns a platform only if message and this is accepted by the client and
        ///token is sent to engine.
        ///In the case of unsuccesful processing ACA returns both platform only message and the error message to the
        ///client so that users can be guided to appropriate actions.
        ///</param>
        void ProcessActivationToken(string token);
        #endregion

        #region VPN Auto Configuration

        /// <summary>
        ///  Determines if this alocation's profile allows VPN auto configuration.
        /// </summary>
        bool IsVPNConfigurationAllowed { get; }

        /// <summary>
        /// All supported VPNs on this machine which can be auto configured for this profile.
        /// </summary>
        Dictionary<EnumVPNType, string> SupportedVPNs { get; }

        /// <summary>
        /// Configured VPN 
        /// </summary>
        EnumVPNType ConfiguredType { get; }

        /// <summary>
        /// Returns the VPN configuration for ConfiguredType.
        /// </summary>
        IVPNConfig GetConfigured();

        /// <summary>
        /// Returns the configuration for the given VPN type, expected to be one of the keys in
        /// SupportedVPNs.
        /// </summary>
        IVPNConfig GetConfiguration(EnumVPNType vpnType);

        /// <summary>
        /// Returns true if the configuration was saved.
        /// </summary>
        bool SaveConfiguration(IVPNConfig vpnConfig);

        #endregion
    }
}
