using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace sydeTix.PluginConstants
{
    /// <summary>
    /// Shared names that plugins exchange over the message bus. Sender and receiver match these
    /// strings exactly, so changing any value breaks plugins built against the old value.
    /// </summary>
    public abstract class PluginDefs
    {
        /// <summary>
        /// File name of the shared data store, not a full path.
        /// </summary>
        public const string DBDataStoreName = "MobilityDB.db";
        #region Bus Message Constants
        /// <summary>
        /// Names of the messages broadcast on the bus. The part before the first dot names the
        /// plugin that posts the message.
        /// </summary>
        public static class PluginMessages
        {
            #region Bus Messages - ConnManager 
            /// <summary>
            /// The constant is named for the internet, but its value carries no "Internet" in it.
            /// Subscribers match on the value, so renaming the constant is harmless, while changing
            /// the value is not.
            /// </summary>
            public const string MsgInternetConnected = "ConnManager.MsgConnected";
            public const string MsgInternetPreConnect = "ConnManager.MsgPreConnect";
            public const string MsgInternetCheckingAmIOn = "ConnManager.MsgCheckingAmIOn";
            public const string MsgInternetPreDisconnect = "ConnManager.MsgPreDisconnect";
            public const string MsgInternetDisconnected = "ConnManager.MsgDisconnected";
            public const string MsgInternetFailedToConnect = "ConnManager.MsgFailedToConnect";
            /// <summary>
            /// Unlike its neighbours, this value repeats the word "Internet" after the "Msg"
            /// prefix. Keep it exactly as it is.
            /// </summary>
            public const string MsgInternetOnError = "ConnManager.MsgInternetOnError";
            public const string MsgVenueDetected = "ConnManager.MsgVenueDetected";
            public const string MsgVenueDetectionCompleted = "ConnManager.MsgVenueDetectionCompleted";
            #endregion

            #region Bus Messages - VPNAssistant
            /// <summary>
            /// The VPN messages reuse the same suffixes as the ConnManager messages. Only the
            /// prefix before the dot tells them apart.
            /// </summary>
            public const string MsgVPNPreConnect = "VPNAssistant.MsgPreConnect";
            public const string MsgVPNConnected = "VPNAssistant.MsgConnected";
            public const string MsgVPNPreDisconnect = "VPNAssistant.MsgPreDisconnect";
            public const string MsgVPNDisconnected = "VPNAssistant.MsgDisconnected";
            #endregion

            #region Bus Messages - UI Plugin
            public const string MsgUIEventsEnabled = "UI.MsgEventsEnabled";
            public const string MsgUIOnShutdown = "UI.MsgUIOnShutdown";
            public const string MsgUIOnStartup = "UI.MsgUIOnStartup";
            /// <summary>
            /// These two OMlite messages stand apart from MsgUIOnShutdown and MsgUIOnStartup, so a
            /// subscriber to one pair does not receive the other.
            /// </summary>
            public const string MsgOMliteUIOnShutdown = "UI.MsgOMliteUIOnShutdown";
            public const string MsgOMliteUIOnStartup = "UI.MsgOMliteUIOnStartup";
            public const string MsgUIOnCancel = "UI.MsgUIOnCancel";
            #endregion

            #region ConnMgr policy breach events
            /// <summary>
            /// This value uses the ConnManager prefix even though it sits in its own region.
            /// </summary>
            public const string MsgConnMgrVpnPolicyBreach = "ConnManager.MsgVpnPolicyBreach";
            #endregion

            #region Updater Plugin Messages
            /// <summary>
            /// The Updater values use a three-part name. The middle part ("CompleteReload",
            /// "SpecificReload", "SoftwareReload", "Activation") groups related reload messages
            /// under one prefix.
            /// </summary>
            public const string MsgCompleteReload = "Updater.CompleteReload.Profile";
            public const string MsgPartialReload = "Updater.SpecificReload.Directory";
            public const string MsgSoftwareReload = "Updater.SoftwareReload.Profile";
            public const string MsgDialPhonebookReload = "Updater.SpecificReload.DialPhonebook";
            public const string MsgBrownListUpdated = "Updater.SpecificReload.BrownList";
            /// <summary>
            /// The constant says FHDB, but the value carries "FHISV2". VarFHDBVersion uses the same
            /// tag, "fhisv2".
            /// </summary>
            public const string MsgFHDBUpdated = "Updater.SpecificReload.FHISV2";
            public const string MsgActivationFailed = "Updater.Activation.Failed";
            public const string MsgActivationEvent = "Updater.Activation.Event";
            #endregion

            #region Update and Reload for Platform
            public const string MsgBUSVarValueChanged = "System.MsgVarChanged";
            /// <summary>
            /// This is the only message prefixed with the product name rather than a plugin or
            /// subsystem name.
            /// </summary>
            public const string MsgInvalidConfig = "sydeTix.InvalidConfig";
            #endregion

            #region Power State related messages
            /// <summary>
            /// The OS messages are named "OS.MsgPowerChange.&lt;kind&gt;", one per power event
            /// kind.
            /// </summary>
            public const string MsgOsPowerChangeBatteryLow = "OS.MsgPowerChange.BatteryLow";
            public const string MsgOsPowerChangePowerStatusChange = "OS.MsgPowerChange.PowerStatusChange";
            public const string MsgOsPowerChangeResumeAutomatic = "OS.MsgPowerChange.ResumeAutomatic";
            public const string MsgOsPowerChangeResumeCritical = "OS.MsgPowerChange.ResumeCritical";
            public const string MsgOsPowerChangeResumeSuspend = "OS.MsgPowerChange.ResumeSuspend";
            public const string MsgOsPowerChangeSuspend = "OS.MsgPowerChange.Suspend";
            #endregion

            #region Session and Lock related messages
            /// <summary>
            /// The session messages follow the same "OS.MsgSessionChange.&lt;kind&gt;" pattern.
            /// </summary>
            public const string MsgOsSessionChangeSessionLogon = "OS.MsgSessionChange.SessionLogon";
            public const string MsgOsSessionChangeSessionLogoff = "OS.MsgSessionChange.SessionLogoff";
            public const string MsgOsSessionChangeSessionLock = "OS.MsgSessionChange.SessionLock";
            public const string MsgOsSessionChangeSessionUnlock = "OS.MsgSessionChange.SessionUnlock";
            #endregion
        }
        #endregion

        #region Bus Message command ids
        /// <summary>
        /// Command ids posted to a plugin. Every value begins with the product prefix and then the
        /// target plugin name.
        /// </summary>
        public static class PluginCommands
        {
            #region Internet command ids
            /// <summary>
            /// Command to get information about current internet connection status.
            /// Response: key and values pair separated by ',' in a string
            ///           ConnectionStatus result: "InternetConnStatus" 
            ///                                    ConnectionStatus.Connected |
            ///                                    ConnectionStatus.Connecting |
            ///                                    ConnectionStatus.Disconnected |
            ///                                    ConnectionStatus.Disconnecting 
            /// </summary>
            public const string CmdInternetGetInfo = "sydeTix.ConnManager.GetInfo";
            /// <summary>
            /// Command to connect to the network provisioned with the connection manager
            /// Response: key and values pair separated by ',' in a string
            ///           VpnConnectionStatusValues result: "ConnectionStatus" = "OK" | "Error"
            /// </summary>
            public const string CmdInternetConnect = "sydeTix.ConnManager.Connect";
            /// <summary>
            /// Command to disconnet from internet (VPN or other enhanced international network)
            /// Response: key and values pair separated by ',' in a string
            ///           VpnConnectionStatusValues result: "ConnectionStatus" = "OK" | "Error"
            /// </summary>
            public const string CmdInternetDisconnect = "sydeTix.ConnManager.Disconnect";
            /// <summary>
            /// To create application record. Requires ConnMgr version 1.5 onwards.
            /// Optional Request var: "ApplicationsToLaunchList"= list of application id seperated by ",". eg "JavaVM,CNSDex,AccountLogon,InternetExplorer"
            /// Optional Request var: "AutoLaunch" = "yes" | "no" | "" (paremeter re-serves for future use)
            /// </summary>
            public const string CmdCreateApplicationRecord = "sydeTix.ConnManager.CreateApplicationRecord";
            /// <summary>
            /// To create custom event for sending to SQM DB. Requires ConnMgr version 1.5 onwards.
            /// Required Request var: "EventRecord"= string representation of base64 encoded Event Audit record. Caller (or server) need to encode it before callng, and it will be stored in SQM DB as such.
            /// </summary>
            public const string CmdCreateEventAuditRecord = "sydeTix.ConnManager.CreateEventAuditRecord";
            /// <summary>
            /// To create record indicating user accepting software update proposed by the server. Requires ConnMgr version 1.5 onwards.
            /// </summary>
            public const string CmdCreateSwUpdateUserAcceptanceRecord = "sydeTix.ConnManager.CreateSoftwareUpdateAcceptanceRecord";
            /// <summary>
            /// To get the current user name including domain name via message bus. Requires ConnMgr version 1.5.0.108 onwards.
            /// </summary>
            public const string CmdGetCurrentLoggedinUser = "sydeTix.ConnManager.GetCurrentLoggedInUserName";
            /// <summary>
            /// To import carrier specific apn configuration.
            /// Eg: to import VzW Android APN configuration 
            /// input params "WhereClause" = "apn like '*vzw*' OR apn like '*verizon*'"
            /// output Results "status" = "OK"
            /// </summary>
            public const string CmdImportApnConfiguration = "sydeTix.ConnManager.ImportApnConfiguration";
            /// <summary>
            /// To export carrier specific apn configuration.
            /// Input params-
            /// "WhereClause" = "apn like '*vzw*' OR apn like '*verizon*'"
            /// "FileName" = "full_path_of_the_exported_filename"
            /// Output Results:
            /// "status" = "OK"
            /// </summary>
            public const string CmdExportApnConfiguration = "sydeTix.ConnManager.ExportApnConfiguration";
            /// <summary>
            /// To get if internet access or VPN access 
            /// Input params - sessionInfo: Session information. For cellular the format of the string is $access-points $PLMNID.
            /// Output Results: _all_ of the output below are variables tracked on the bus and available after every COMMAND_INTERNET_IS_AVAILABLE.
            /// variable: "com.sydetix.ipc.plugins.internetAvailable", value: "true" or "false" 
            /// </summary>
            public const string CmdIsInternetAvailable = "sydeTix.ConnManager.IsInternetAvailable";
            #endregion

            #region VPN command ids
                /// <summary>
                /// Command to connect to the VPN visible to sydeTix mobility client and configured
                /// by the iPC profile. Any current open connection (of any kind, VPN or
                /// otherwise) is broken before an attempt to connect to a VPN.
                /// Response: key and values pair separated by ',' in a string
                ///           VpnConnectionStatus result: VpnConnectResult.Success | VpnConnectResult.UserCanceled | VpnConnectResult.Failed 
                /// </summary>
                public const string CmdVPNConnect = "sydeTix.VPNAssistant.Connect";
                /// <summary>
                /// Command to disconnect from the currently connected VPN.
                /// Response: key and values pair separated by ',' in a string
                ///           VpnConnectionStatus result: VpnConnectResult.Success
                ///                                    | VpnConnectResult.Failed
                ///                                    | VpnConnectResult.NotConnected
                /// </summary>
                public const string CmdVPNDisconnect = "sydeTix.VPNAssistant.Disconnect";
                /// <summary>
                /// Command to change the current default gateway.
                /// Request: key and values pair separated by ',' in a string
                ///          The string must contain the key sydeTix.VPNAssistant.VpnGateway.
                /// Response: key and values pair separated by ',' in a string
                ///           SetGatewayStatus result: SetGatewayStatus.Success
                ///                                  | SetGatewayStatus.Failed 
                ///                                  | SetGatewayStatus.NotAllowed }
                /// </summary>
                public const string CmdVPNSetVPNGateway = "sydeTix.VPNAssistant.SetVPNGateway";
                /// <summary>
                /// Command to prompt the user to enter a gateway address and store it.
                /// Response: key and values pair separated by ',' in a string
                /// </summary>
                public const string CmdVPNPromptForVPNGateway = "sydeTix.VPNAssistant.PromptForVPNGateway";
                /// <summary>
                /// A post of this command updates the plugin IPC profile settings. 
                /// Any current VPN connection is broken and then the
                /// plugin is reloaded.
                /// Response: key and values pair separated by ',' in a string
                ///           UpdateReloadResult resutl: UpdateReloadResult.Success
                ///                                    | UpdateReloadResult.Failed
                ///                                    | UpdateReloadResult.OKtoBreakConnection
                /// </summary>
                public const string CmdVPNConfigUpdate = "sydeTix.VPNAssistant.OnUpdateReload";
                /// <summary>
                /// A post of this command reloads the plugin. Any current 
                /// VPN connection is broken and then the plugin is reloaded. 
                /// Response: key and values pair separated by ',' in a string
                ///           ReloadResult result: ReloadResult.Success
                ///                              | ReloadResult.Failed
                /// </summary>
                public const string CmdVPNPluginReload = "sydeTix.VPNAssistant.Reload";
                /// <summary>
                /// A post of this command gets gateways list and the default gateway 
                /// </summary>
                public const string CmdVPNGetGateways = "sydeTix.VPNAssistant.GetVPNGateways";
            #endregion

            #region Updater command ids
            /// <summary>
            /// Post this command with parameter ProfileUpdater.CompleteUpdate
            /// for downloading configuration updates
            /// </summary>
            public const string CmdUpdaterDemandUpdate = "sydeTix.Updater.GetUpdates";
            /// <summary>
            /// To SQM and sw manager's upload URL
            /// </summary>
            public const string CmdUpdaterSetUploadUrl = "sydeTix.Updater.SetUploadUrl";
            /// <summary>
            /// Post Var "fileName=&lt;full path to the file to be uploaded&gt;"
            /// </summary>
            public const string CmdUpdaterUploadFile = "sydeTix.Updater.UploadFile";
            /// <summary>
            /// Post Var "serviceName"="service_Name1, service_Name2," etc.
            /// serviceName="all" will sync all files relating to Provisioning plugin.
            /// </summary>
            public const string CmdUpdaterDownloadFile = "sydeTix.Updater.DownloadFile";
            /// <summary>
            /// Post Var "jobsName = comma separated jobs names" to download files for the named jobs
            /// </summary>
            public const string CmdUpdaterDownloadJob = "sydeTix.Updater.DownloadJob";
            /// <summary>
            /// Post Var "ActivationDataFileName"="fullpath to the ActivationData.xml file"
            /// Optional to Post Var, "ProfileArchiveFileName" = "comma separated file names - full path". if the user is trying to
            /// upgrade from an older version of client.
            /// </summary>
            public const string CmdProcessActivationData = "sydeTix.Updater.ProcessActivationData";
            /// <summary>
            /// To process provisioning data.
            /// </summary>
            public const string CmdProcessProvisionData = "sydeTix.Updater.ProcessProvisionData";
            /// <summary>
            /// To create registry entry for storing profile location.
            /// </summary>
            public const string CmdCreateProfileRegistry = "sydeTix.Updater.CreateProfileRegistry";
            /// <summary>
            /// To set any registry value. Parameters: string path, string subKey &amp; string value
            /// </summary>
            public const string CmdSetRegValue = "sydeTix.Updater.SetRegValue";
            #endregion

            #region Dial Phonebook Updater command ids
            /// <summary>
            /// Post this command with parameter to Updater
            /// for downloading dial phonebook
            /// </summary>
            public const string CmdPhonebookUpdaterDemandUpdate = "sydeTix.PBUpdater.GetPhonebookUpdates";
            #endregion
            #region UI command ids
            /// <summary>
            /// post a toast notification
            /// </summary>
            public const string CmdShowToastMessage = "sydeTix.UI.MessageToast";
            /// <summary>
            /// show toast notification of type mentioned in the prameter
            /// Param 1 : type
            /// values: MessageToastParam.UI_TOAST_ERROR // Show error toast message
            ///         MessageToastParam.UI_TOAST_WARNING
            ///         MessageToastParam.UI_TOAST_INFORMATION
            ///         MessageToastParam.UI_TOAST_SUCCESS
            ///         MessageToastParam.UI_TOAST_INTERNET_IN_USE
            ///         MessageToastParam.UI_TOAST_VPN_IN_USE
            ///         MessageToastParam.UI_TOAST_AUTOCONNECT_IN_USE
            ///      eg: sydeTix.UI.MessageToast.UI_TOAST_ERROR
            /// Var 2 : message
            /// Displays a string variable in toast
            /// </summary>
            public const string CmdShowToastEx = "sydeTix.UI.MessageToastEx";
            /// <summary>
            /// post a standard message box
            /// </summary>
            public const string CmdShowMessageBox = "sydeTix.UI.MessageBoxEX";
            /// <summary>
            /// post a message box with combo box in it
            /// Param 1 : comboTextRequired
            ///      MessageComboBoxParams.UI_MSGBX_COMBO_NOT_REQUIRED 
            ///      MessageComboBoxParams.UI_MSGBX_COMBO_REQUIRED 
            /// maximum length of combo box entries: MessageComboBoxParams.MAX_VALUE_LENGTH
            /// common message box input params for caption, message type result etc.
            /// differ results returned in "MessageComboBoxResult"
            /// </summary>
            public const string CmdShowMessageComboBox = "sydeTix.UI.MessageComboBox";
            /// <summary>
            /// Displays a credentials dialog based on post variables
            /// </summary>
            public const string CmdCredentialsBox = "sydeTix.UI.CredentialsDialog";
            /// <summary>
            /// Displays SYSTEM credentials dialog based on post variables.
            /// Only visible on SYS UI instance.  
            /// </summary>
            public const string CmdSysCredentialsBox = "sydeTix.UI.SysCredentialsDialog";

            /// <summary>
            /// gets user locale
            /// Result Params: O/p Var 1 : UserLocale
            /// eg: Language code vs Language:
            /// nb-NO : Norwegian
            /// nl-NL : Dutch
            /// en-US : English
            /// fr-FR : French
            /// de-DE : German
            /// it-IT : Italian
            /// ja-JP : Japanese
            /// ru-RU : Russian
            /// es-ES : Spanish
            /// </summary>
            public const string CmdGetUserLocale = "sydeTix.UI.GetUserLocale";
            /// <summary>
            /// sets user locale for the UI plugin
            /// input Param 1 : Locale string, eg: "en-US"
            /// </summary>
            public const string CmdSetUserLocale = "sydeTix.UI.SetUserLocale";

            /// <summary>
            /// cleanup of any activity related to account credentials dialog timeout
            /// </summary>
            public const string CmdDialSessionTimeout = "sydeTix.UI.OnDialSessionTimeout";
            
            #endregion
        

            #region Software Manager command ids 
            /// <summary>
            /// To get last successful software update time
            /// </summary>
            public const string CmdGetLastSuccessfulUpdateTime = "sydeTix.SoftwareManager.GetLastSuccessfulUpdateTime";
            /// <summary>
            /// To force software &amp; JRE update 
            /// </summary>
            public const string CmdSmGetUpdates = "sydeTix.SoftwareManager.GetUpdates";
            #endregion
            
            #region Troubleshoot Log management

            /// <summary>
            /// The troubleshoot log command is the only command here whose value lacks the product
            /// prefix.
            /// </summary>
            public const string CmdWriteTroubleShootLog = "sydeTix.TroubleShootLog.WriteLog";

            #endregion Troubleshoot Log management
        }
        #endregion
        ///<summary>
        /// Service related constants
        ///</summary>
        public static class PlatformServiceConstants
        {
            /// <summary>
            /// Constants for driving the platform service and its bus through command strings.
            /// </summary>
            public const string serviceName = "iPlatformService";
            /// <summary>
            /// The executable name, the type name and the method name are used together to invoke
            /// the command tool.
            /// </summary>
            public const string EPCmdFileName = "epcmd.exe";
            public const string EPCmdClassName = "EPCmd.EPCmd";
            public const string EPCmdMethodName = "ExecuteSingleCommand";

            //BUS Message commands for "message" BUS service
            public const string RegisterMessage = "message /register ";
            /// <summary>
            /// These command prefixes end with a space because the argument is appended straight
            /// after them. Dropping the space would merge the argument into the switch.
            /// </summary>
            public const string RegisterMessageWithName = "message /register /m ";
            public const string UnregisterMessage = "message /unregister ";
            public const string SendMessage = "message /send ";

            //BUS Message commands for "var" BUS service
            public const string GetVarValue = "var /get ";
            /// <summary>
            /// The "var" service prefixes also keep their trailing space for the same reason.
            /// </summary>
            public const string SetVarValue = "var /set ";
            public const string DeleteVarValue = "var /delete ";
            public const string GetListVarValue = "var /list ";

            /// <summary>
            /// Bare file name of the plugin log, with no directory.
            /// </summary>
            public const string PluginLogFileName = "BusPlugins.log";

            //flags for service use
            public const string DoNotLogFlag = "/donotlog";
        }
        #region Bus Message command parameter names

        /// <summary>
        /// Parameter names for bus commands. The values are matched exactly by the receiving
        /// plugin.
        /// </summary>
        public static class ConnParameterNames
        {
            #region Account credentias related Paramter names

            public const string UserName = "UserName";
            public const string UserPassword = "UserPassword";
            /// <summary>
            /// The constant is named Domain, but the key it sends is "UserDomain".
            /// </summary>
            public const string Domain = "UserDomain";
            public const string Pin = "Pin";
            public const string CurrentPasscode = "CurrentPasscode";
            public const string NextPasscode = "NextPasscode";
            public const string DefaultDestination = "DefaultDestination";
            public const string SelectedDestination = "SelectedDestination";
            /// <summary>
            /// The constant is named VisibleFlag, but the key it sends is "RunHiddenEnabled".
            /// Senders and readers must both use this constant so they agree on the same key.
            /// </summary>
            public const string VisibleFlag = "RunHiddenEnabled";
            #endregion Account credentias related Paramter names,

            #region VPN credentials dialog parameter names
            /// <summary>
            /// Keys for the VPN credentials dialog.
            /// </summary>
            public const string GroupId = "GroupId";
            public const string GroupPassword = "GroupPassword";
            public const string VPNAuthType = "VPNAuthType";
            public const string VPNAuthGroup = "VPNAuthGroup";
            public const string ConnectionProfileName = "ConnectionProfileName";
            #endregion VPN credentials dialog parameter names

            #region ConnManger related parameter names 
            /// <summary>
            /// Keys for ConnManager parameters.
            /// </summary>
            public const string ConnWaitTimeout = "ConnWaitTimeout";
            public const string AuthByCertificate = "AuthByCertificate";
            #endregion ConnManger related parameter names

            #region VPN Plugin related parameter names
            /// <summary>
            /// Keys used by the VPN plugin.
            /// </summary>
            public const string Gateways = "Gateways";
            public const string VPNClient = "VPNClient";
            public const string Realm = "Realm";
            /// <summary>
            /// Unlike its neighbours, this key begins with a lowercase letter. The case must be
            /// kept exactly.
            /// </summary>
            public const string GatewaySelnPromptOnEveryConnAttempt = "promptOnEveryConnAttempt";
            #endregion VPN Plugin related parameter names
        }
        #endregion
        #region Bus Variable names
        /// <summary>
        /// Names of variables tracked on the bus. Most begin with a lowercase letter, and a reader
        /// must use the exact case.
        /// </summary>
        public static class VariableNames
        {
            #region Variables of VPN plugin
            /// <summary>
            /// Variables published by the VPN plugin.
            /// </summary>
            public const string VarSelectedGatewayName = "selectedGatewayName";
            public const string VarGatewaysList = "gatewaysList";
            public const string VarGatewaySelectEnabled = "gatewaySelectEnabled";
            public const string VarDisplayMessageCode = "displayMessageCode";
            public const string VarConnectionFailureReason = "connectionFailureReason";
            /// <summary>
            /// The test-mode variable is simply named "test".
            /// </summary>
            public const string VarTestMode = "test";
            public const string VarEnableVpnControls = "enableVpnControls";
            public const string VarSSLErrorDescription = "sslErrorDescription";
            #endregion

            //Platform uses these variables for account centric configuration delivery
            public const string VarAccountID = "accountID";
            /// <summary>
            /// This value is all lowercase ("graceperiod"), unlike the camelCase names around it.
            /// </summary>
            public const string VarGracePeriod = "graceperiod";

            #region VPN Monitoring relative variable
            /// <summary>
            /// Both VPN monitoring values are all lowercase.
            /// </summary>
            public const string VarVpnMonitoringEnabled = "monitoringenabled";
            public const string VarVpnTearDownEnabled = "autoteardownenabled";
            #endregion

            public const string VarDefaultGatewayName = "defaultGatewayName";
            public const string VarVpnAutoconnectAdminEnabled = "autoconnectAdminEnabled";
            public const string VarVpnAutoconnectUserEnabled = "autoconnectUserEnabled";
            /// <summary>
            /// The updater's configuration polling interval.
            /// </summary>
            public const string VarPollInterval = "pollinterval"; //Updater config interval
            public const string VarProfileID = "profileID";
            public const string VarDirectoryID = "directoryID";
            public const string VarPolicyID = "policyID";
            public const string VarVpnOnDemandEnabled = "vpnOnDemandEnabled";

            public const string VarVpnCorpWarningMsg = "vpnCorpWarningMsg";
            public const string VarVpnIntegrationEnabled = "vpnIntegrationEnabled";

            //VPN Client specific configuration entities
            public const string VarVpnAccountConfigName = "vpnAccountConfig";


            #region Variables owned by connection manager
            /// <summary>
            /// Variables owned by the connection manager.
            /// </summary>
            public const string VarAllowForInheritedConnection = "allowForInheritedConnection";
            public const string VarVpnConnectionTimeout = "vpnConnectionTimeout";
            public const string VarUserDefinedVPNConfigAllowed = "userdefinedVPNConfigAllowed";

            public const string VarWhitelistID = "whitelistID";
            public const string VarBlacklistID = "blacklistID";

            public const string VarConnectionStatus = "connectionStatus";
            public const string VarConnectReason = "connectReason";
            /// <summary>
            /// Holds one of the ConnectionStatus values.
            /// </summary>
            public const string VarInternetConnStatus = "internetConnStatus";
            public const string VarTunnelStatus = "tunnelStatus";

            public const string VarNetworksSwitch = "networksSwitch";
            public const string VarNetworkName = "networkName";
            /// <summary>
            /// The constant spells out the name, but the value is the short "apMACAddress".
            /// </summary>
            public const string VarAccessPointMACAddress = "apMACAddress";
            public const string VarNetworkType = "networkType";

            /// <summary>
            /// The constant ends in "Mode", but the value is just "wifiSecurity".
            /// </summary>
            public const string VarWifiSecurityMode = "wifiSecurity";

            public const string VarAuthMethod = "authMethod";
            public const string VarAuthPrefix = "authPrefix";
            public const string VarAuthSuffix = "authSuffix";
            public const string VarMediaType = "mediaType";

            public const string VarVenueDescription = "venueDescription";
            public const string VarVenueAdapterID = "venueAdapterID";
            public const string VarVenueType = "venueType";
            public const string VarVenueID = "venueID";

            public const string VarInheritedConnection = "inheritedConnection";
            /// <summary>
            /// The value contains a dot ("is802.1x"). Any code that splits bus names on dots must
            /// allow for it.
            /// </summary>
            public const string VarIs8021x = "is802.1x";
            public const string VarIsProvisioned = "isProvisioned";

            /// <summary>
            /// The "_Sys" variant holds the result of the system-context credential prompt. It is
            /// kept apart from the user prompt result.
            /// </summary>
            public const string VarVpnCredPromptResult = "credVpnPromptResult";
            public const string VarVpnCredPromptResult_Sys = "credVpnPromptResult_Sys";
            public const string VarMBRoaming = "mbRoaming";
            public const string VarWaitCndDetection = "waitCndDetection";
            #endregion

            /// <summary>
            /// These values begin with uppercase "CBL", unlike the lowercase variables above.
            /// </summary>
            public const string VarCBLAccountData = "CBLAccountData";
            public const string VarCBLNetworkSelectEnabled = "CBLNetworkSelectEnabled";
            public const string VarCBLAllowToEdit = "CBLAllowToEdit";

            public const string VarCBLPluginInitialized = "CBLPluginInitialized";
            public const string VarCBLMessageResult = "CBLMessageResult";
            public const string VarDetectedDirectoryNetwork = "detectedDirectoryNetwork";
            public const string VarLinkedOnlyToiPassNetwork = "linkedOnlyToiPassNetwork";
            public const string VarAutoConnectCredPromptResult = "credACPromptResult";
            public const string VarALCredPromptResult = "credALPromptResult";
            public const string VarConflictState = "ConflictState";
            public const string VarLanguage = "language";
            public const string VarOS = "os";
            /// <summary>
            /// This value and VarDomain begin with a dot. They look meant to be appended to another
            /// name as a suffix, so keep the dot.
            /// </summary>
            public const string VarUsername = ".username";
            public const string VarDomain = ".domain";
            public const string VarVersion = "version";
            /// <summary>
            /// The same "fhisv2" tag used by MsgFHDBUpdated.
            /// </summary>
            public const string VarFHDBVersion = "fhisv2";

            public const string VarVPNClientName = "VPNClientName";

            public const string VarSoftwareUpdateAccepted = "SoftwareUpdateAccepted";

            public const string VarEventActionsInitialized = "EventActionsInitialized";
            public const string VarAutoconnectDisabled = "AutoconnectDisabled";

            public const string VarOMLiteAutoconnect = "OMLiteAutoconnect";

            #region variables for importing network data from dialsearch.exe
            /// <summary>
            /// Variables set while network data is imported from dialsearch.exe.
            /// </summary>
            public const string VarDirImportStatus = "DirImportStatus";
            public const string VarDirImportIncomplete = "DirImportIncomplete";
            #endregion variables for importing network data from dialsearch.exe
        }
        #endregion Bus Variable names

        #region Updater service names
        /// <summary>
        /// Service and job names passed to the updater.
        /// </summary>
        public static class UpdaterServices
        {
            public const string SQM = "SQM";
            public const string SQMClient = "SQMClient";
            public const string SQMConnection = "SQMConnection";
            public const string SQMUserAcceptance = "SQMUserAcceptance";
            public const string SQMUsage = "SQMUsage";
            public const string SQMDevice = "SQMDevice";
            public const string SQMApplication = "SQMApplication";
            public const string SQMEventAudit = "SQMEventAudit";
            public const string SQMConnectionQuality = "SQMConnectionQuality";

            public const string WebActivation_ProfileDownloaded = "WebActivation_ProfileDownloaded";
            public const string ActivationFailure_General = "ActivationFailure_General";
            public const string ActivationFailure_ActivationDataCorrupt = "ActivationFailure_ActivationDataCorrupt";
            public const string SWUpdate_DuringActivation = "SWUpdate_DuringActivation";
            public const string Provision_InProgress = "Provision_InProgress";

            /// <summary>
            /// The diagnostic names carry no "SQM" prefix in their values.
            /// </summary>
            public const string SQMDiag = "Diag";
            public const string SQMWifiDiag = "WifiDiag";

            /// <summary>
            /// Bare file name of the activation data principal file.
            /// </summary>
            public const string ActivationDataPrincipalFileName = "ActivationDataPrincipal.xml";
        }
        #endregion Updater service names

        #region Return codes used with DLL interface 

        /// <summary>
        /// Shared names for the dial phonebook and paths.
        /// </summary>
        public static class SharedConstants
        {
            public const string ACTIVE_DIAL_PATH_KEY = "ActiveDialPath";
            public const string DIAL_PHONEBOOK_JOB_SERVICE = "DialPhonebook";
            public const string DialBackupFolder = "Dial-Backup";
            public const string DialNewFolder = "Dial-New";
            /// <summary>
            /// A path relative to the install directory. The leading backslash means it is appended
            /// to a directory that has no trailing separator.
            /// </summary>
            public const string WebHostApp = "\\Plug-ins\\Common\\sydeTixWebHost.exe";
        }

        /// <summary>
        /// Keys for the initial parameters handed to the VPN client DLL.
        /// </summary>
        public static class DLLInitialParams
        {
            public const string ConnectBinaryPath = "ConnectCLI";
            public const string DisconnectBinaryPath = "DisconnectCLI";
            public const string Description = "Description";

            //for Juniper and Juniper-ng VPN Client
            public const string VpnClientConfiguration = "VpnClientConfiguration";
            /// <summary>
            /// The same key text as AppToLaunch.IniFileContent.
            /// </summary>
            public const string IniFileContent = "IniFileContent";
        }

        /// <summary>
        /// Values reported as the reason for a connection (see VarConnectReason).
        /// </summary>
        public static class ConnectReasonCodes
        {
            public const string APP_ACTION = "app_action";
            public const string AUTO = "auto";
            public const string USER = "user";
            public const string UNKNOWN = "unknown";
        }

        /// <summary>
        /// This represents the values returned for connection status
        /// </summary>
        public static class ConnectionStatus
        {
            /// <summary>
            /// The string values reported for connection status, matched exactly and
            /// case-sensitively.
            /// </summary>
            public const string Unknown = "Unknown";
            public const string Connected = "Connected";
            public const string Disconnected = "Disconnected";
            public const string Connecting = "Connecting";
            public const string Disconnecting = "Disconnecting";
        };

        /// <summary>
        /// Connection operation dialog result codes
        /// </summary>
        public static class ConnectionDialogResult
        {
            /// <summary>
            /// "Error" means the dialog specification itself was invalid. It does not reflect a
            /// user choice.
            /// </summary>
            public const string Error = "Error";	 //dialog error - invalid dialog specification
            public const string OK = "OK";
            public const string Cancel = "Cancel";
            public const string Yes = "Yes";
            public const string No = "No";
            public const string Timeout = "Timeout";
        }

        /// <summary>
        /// VPN Assistance specific return codes.
        /// </summary>
        public enum ReturnCodes
        {
            /// <summary>
            /// The values are explicit because they are passed between processes. Never renumber
            /// them; add new codes at the end.
            /// </summary>
            Vpn_Unknown = 0,                  // Tunnel down. No errors. Default unknown state.
            Vpn_Success = 1,                  // Connect-disconnect operation all OK.
            Vpn_Connect_Success = 2,          // Connect operation OK.
            Vpn_Disconnect_Success = 3,       // Disconnect operation OK.

            Vpn_Start_Connecting = 4,         // Connection process is starting.
            Vpn_Start_Disconnecting = 5,      // Disconnection process is starting.

            Vpn_Tunnel_Status_Changed = 6,    // Tunnel state change event. No errors.

            Vpn_InternalError = 7,            // Anything unexpected, try again or contact technical support.

            Vpn_ConnectFailed = 8,            // Connect operation was not OK.
            Vpn_ConnectFailedNoInternet = 9,  // Connect failed because there was no internet connection
            Vpn_ConnectUserCanceled = 10,     // Tunnel connection attempt was canceled by user request.

            Vpn_GatewayNoResponse = 11,       // Connect failed because the chosen gateway did not respond.
            Vpn_ClientNoResponse = 12,        // Connect or disconnect failed because the vpn client did not respond.
            Vpn_ConnectionRejected = 13,      // Connection was rejected by the gateway or timed out during the process.

            Vpn_AuthenticationFailed = 14,       // Connect request was rejected. Check user credentials and try again.
            Vpn_NoCredentialsConnectFailed = 15, // User credentials for connect operation are missing.

            /// <summary>TunnelConnectTimeout</summary>
            Vpn_ConnectionTimeout = 16,
            /// <summary>TunnelDisconnectTimeout</summary>
            Vpn_DisconnectTimeout = 17,
            /// <summary>
            /// Codes 18 to 27 have no description in the code.
            /// </summary>
            Vpn_DisconnectFailed = 18,
            Vpn_BadProfile = 19,
            Vpn_NotSupported = 20,
            Vpn_ReadConfigFileError = 21,
            Vpn_NoConfigFileError = 22,
            Vpn_LoadShimError = 23,
            Vpn_MediaNotConfiguredForConnection = 24,
            Vpn_ConnectActionRejected = 25,
            Vpn_DisconnectActionRejected = 26,
            Vpn_AuthFailureWithToken = 27,
        }

        /// <summary>
        /// Names of plugin events.
        /// </summary>
        public static class PluginEventsNames
        {
            public const string StatusChangedEventName = "StatusChangedEvent";
            public const string VpnAccountInfoEventName = "GetVpnAccountInfoEvent";
            public const string VpnAccountInfoResponseEventName = "AccountInfoSetEvent";
            public const string VpnAccountInfoEraseEventName = "AccountInfoEraseEvent";
            public const string VpnConfirmConnectEventName = "ConfirmConnectEvent";
            public const string VpnConnectConfirmedEventName = "ConnectConfirmedEvent";
            public const string DisplayMessageEventName = "DisplayMessageEvent";
            public const string VpnCancelInfoResponseEventName = "CancelInfoEvent";
        }
        #endregion
        #region System-context tasks commands
        /// <summary>
        /// Task ids run in the system context. All of them carry the VPNAssistant prefix.
        /// </summary>
        public static class SystemContextTasks
        {
            public const string CopyFiles = @"VPNAssistant.CopyFiles";
            public const string DeleteFiles = @"VPNAssistant.DeleteFiles";
            public const string ReplaceFiles = @"VPNAssistant.ReplaceFiles";
            public const string GetFileContent = @"VPNAssistant.GetFileContent";
            public const string SetSystemEnvVarPath = @"VPNAssistant.SetSystemEnvVarPath";
            public const string RestartService = @"VPNAssistant.RestartService";
        }
        #endregion
    }//end of class

}//end of namespace
