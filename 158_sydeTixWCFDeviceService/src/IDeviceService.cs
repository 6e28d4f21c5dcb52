using System.ServiceModel;
using System.Collections.Generic;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.BasicStructs;

namespace sydeTix.WCFDeviceService
{
    /// <summary>
    /// Defines the Service contract for WindowsService
    /// </summary>
    [ServiceContract(Namespace = "http://sydeTix.WCFDeviceService")]
    public interface IDeviceService
    {
        #region General

        /// <summary>
        /// Gets the list of available adapters on the system.
        /// </summary>
        /// <param name="adapterList">The list that will contain the available adapters on system</param>
        /// <returns>Result</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetAdapterList(out List<CDeviceInfo> adapterList);

        /// <summary>
        /// Gets the list of available adapters based on the media type on the system.
        /// </summary>
        /// <param name="adapterList">The list that will contain the available adapters on system</param>
        /// <returns>Result</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetAdaptersByMedia(EnumMediaType mediaType, out List<CDeviceInfo> adapterList);

        /// <summary>
        /// Gets the list of available WiFi adapters on the system.
        /// </summary>
        /// <param name="wifiList">The list that will contain the available WiFi adapters on the system</param>
        /// <returns>Result</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetWifiAdapterList(out List<CDeviceInfo> wifiList);

        /// <summary>
        /// Gets the list of available Ethernet adapters on the system.
        /// </summary>
        /// <param name="ethernetList">The list that will contain the available adapters on the system</param>
        /// <returns>Result</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetEthernetAdapterList(out List<CDeviceInfo> ethernetList);

        /// <summary>
        /// Gets the active WiFi adapter on the system.
        /// </summary>
        /// <param name="activeAdapter">Active WiFi adapter</param>
        /// <returns>Result</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetActiveWiFiAdapter(out CDeviceInfo activeAdapter);

        /// <summary>
        /// Sets the active WiFi adapter on the system.
        /// </summary>
        /// <param name="wifiAdapter">WiFi adapter to be made active</param>
        /// <returns>Result</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool SetActiveWiFiAdapter(CDeviceInfo wifiAdapter);

        /// <summary>
        /// Sets the active Mobile Data adapter on the system.
        /// </summary>
        /// <param name="mbAdapter">Mobile Data adapter to be made active</param>
        /// <returns>Result</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool SetActiveMobileDataAdapter(CDeviceInfo mbAdapter);

        /// <summary>
        /// Gets the supported device list on the system.
        /// </summary>
        /// <param name="devList">The list that will contain the available adapters on the system</param>
        /// <returns>Result</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetSupportedDeviceList(out List<CDeviceInfo> devList);

        /// <summary>
        /// Gets the supported media list on the system.
        /// </summary>
        /// <param name="supportedMediaList">The list which contains the supported media list</param>
        /// <returns>Result</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetSupportedMediaList(out List<EnumMediaType> supportedMediaList);

        /// <summary>
        /// Gets the supported modem list on the system.
        /// </summary>
        /// <param name="modemList">The list that will contain the available adapters on system</param>
        /// <returns>Result</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetModemList(out List<CDeviceInfo> modemList);

        /// <summary>
        /// Gets the supported modem list on the system for compatibility.This method is very generic to work
        /// with existing physical modems.
        /// </summary>
        /// <param name="modemList">The list that will contain the available modems on system</param>
        /// <returns>Result</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetDSLModemList(out List<CDeviceInfo> modemList);

        /// <summary>
        /// Gets Adapter count.
        /// </summary>
        /// <param name="nAdapterCount">The adapter count that will contain the available adapters count on system</param>
        /// <returns>Result</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetAdapterCount(EnumMediaType mediaType, out int nAdapterCount);

        /// <summary>
        /// Gets the active network adapter on the system.
        /// </summary>
        /// <param name="activeAdapter">Active network adapter on system</param>
        /// <returns>Result</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetActiveEthernetAdapter(out CDeviceInfo activeAdapter);

        /// <summary>
        /// Sets the adapter as a active network adapter on system.
        /// </summary>
        /// <param name="ethernetAdapter">Network adapter to be made as active</param>
        /// <returns>Result</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool SetActiveEthernetAdapter(CDeviceInfo ethernetAdapter);

        /// <summary>
        /// Retrieves device info of active mobile data adapter.
        /// </summary>
        /// <param name="mbDeviceInfo">Active mobile data adapter on system</param>
        /// <returns>Result</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetActiveMobileDataDeviceInfo(out CDeviceInfo mbDeviceInfo);

        /// <summary>
        /// Gets the DSL/Generic modem as a active dialup adapter on system. for compatibility.
        /// </summary>
        /// <param name="activeAdapter">Active dialup adapter on system</param>
        /// <returns>Result</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetActiveDSLAdapter(out CDeviceInfo activeAdapter);

        /// <summary>
        /// Sets the DSL/Generic modem as a active dialup adapter on system. for compatibility.
        /// </summary>
        /// <param name="activeAdapter">Network adapter to be made as active</param>
        /// <returns>Result</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool SetActiveDSLAdapter(CDeviceInfo activeAdapter);

        /// <summary>
        /// To refresh available adpaters
        /// </summary>
        [OperationContract(IsOneWay = true)]
        [return: MessageParameter(Name = "Status")]
        void RefreshAvailableAdapters();

        /// <summary>
        /// Resets the available adapter's network statistics
        /// </summary>
        /// <param name="deviceInfo">adapter device info</param>
        [OperationContract(IsOneWay = true)]
        void ResetAdapterNetworkStatistics(CDeviceInfo deviceInfo);

        /// <summary>
        /// Disables/Ejects the device.
        /// </summary>
        /// <param name="deviceInfo">Device details</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool EjectDevice(CDeviceInfo deviceInfo);

        /// <summary>
        /// To check media is initialized.
        /// </summary>
        /// <param name="mediaType">Media type</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "mediaInit")]
        bool IsMediaInitialized(EnumMediaType mediaType);

        /// <summary>
        /// To set Next Active Adapter
        /// </summary>
        /// <param name="mediaType">Media type</param>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool SetNextAdapter(EnumMediaType mediaType);

        /// <summary>
        /// Retrieves Adapter Statistics
        /// </summary>
        /// <returns>CAdapterNetworkStatisticsEventArg</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Stats")]
        CAdapterNetworkStatisticsEventArg GetAdapterNetworkStatistics();

        /// <summary>
        /// Retrieves Radio State
        /// </summary>
        /// <param name="deviceInf">Device Details</param>
        /// <param name="radioState">Radio Status</param>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetRadioStatus(CDeviceInfo deviceInf, out EnumRadioState radioState);

        /// <summary>
        /// Sets Radio State
        /// </summary>
        /// <param name="deviceInf">Device Details</param>
        /// <param name="radioState">Radio Status</param>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool SetRadioStatus(CDeviceInfo deviceInf, EnumRadioState radioState);

        /// <summary>
        /// Retrieves the software and hardware radio states
        /// </summary>
        /// <param name="currSWRadioState">Current software radio state</param>
        /// <param name="currHWRadioState">Current hardware radio state</param>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetRadioStateEx(out EnumRadioState currSWRadioState, out EnumRadioState currHWRadioState);

        /// <summary>
        /// Checks If Extended Radio Enablement is capable
        /// </summary>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes IsExRadioEnableCapable();

        /// <summary>
        /// To check MB radio status
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void CheckMBRadioStatus();

        /// <summary>
        /// Check if user is edit APN profiles.
        /// </summary>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool IsUserAPNEditAllowed();

        /// <summary>
        /// Retrieves MB APN Info.
        /// </summary>
        /// <param name="dApnInfo">MB APN Information</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetApnInfo(out CApnInfo dApnInfo);

        /// <summary>
        /// Retrieves MB APN Info based on network number
        /// </summary>
        /// <param name="apnInfo">MB APN Information</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetApnInfoByNetworkNumber(string networkNumber, out CApnInfo apnInfo);

        /// <summary>
        /// Retrieves MB APN Info based on network number
        /// </summary>
        /// <param name="dApnInfo">MB APN Information based on network number</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetDefaultApnInfo(string networkNumber, out CApnInfo dApnInfo);

        /// <summary>
        /// Saves MB APN Info based on network number
        /// </summary>
        /// <param name="apnInfo">Save MB APN Information</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool SaveApnInfo(string networkNumber, CApnInfo apnInfo);

        /// <summary>
        /// Imports File
        /// </summary>
        /// <param name="importFilePath">Import File Path</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumErrorCode ImportUserDefinedApnInfo(string importFilePath);

        /// <summary>
        /// Exports File
        /// </summary>
        /// <param name="exportFilePath">Export File Path</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumErrorCode ExportUserDefinedApnInfo(string exportFilePath);

        /// <summary>
        /// Checks whether profile configuration is enabled.
        /// </summary>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool IsProfileConfigEnabled();

        /// <summary>
        /// Returns MB Diagnostic Info
        /// </summary>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetMBDiagnosticsInfo(out CMBDiagnosticsInfo mbDiagnosticsInfo);

        /// <summary>
        /// To check MB Sim Status.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void CheckSIMStatus();

        /// <summary>
        /// Gets the local DSL provider service name.
        /// </summary>
        /// <param name="serviceName">Service Name</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetDSLServiceName(out string serviceName);

        /// <summary>
        /// Sets the local DSL provider service name.
        /// </summary>
        /// <param name="serviceName">Service Name to be set</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool SetDSLServiceName(string serviceName);

        /// <summary>
        /// To Get MB Radio Selection
        /// </summary>
        /// <param name="mbRadioType">MB Radio Status</param>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes GetUserPrefMBRadioSelection(out EnumRadioState mbRadioType);

        /// <summary>
        /// To Save MB Radio Selection
        /// </summary>
        /// <param name="mbRadioType">MB Radio State</param>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes SaveUserPrefMBRadioSelection(EnumRadioState mbRadioType);

        /// <summary>
        /// To test whether the service is alive or not
        /// </summary>
        [OperationContract]
        bool KeepAlive();

        #endregion

        #region SMS

        /// <summary>
        /// To check MB SMS Capability
        /// </summary>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool IsDeviceSMSCapable();

        /// <summary>
        /// Enable SMS feature for sending and receiving
        /// </summary>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool EnableSMSFeature();

        /// <summary>
        /// Gets SMS capabilities
        /// </summary>
        /// <param name="mtCapable">Indicates - Whether SMS Recive feature available for this device.</param>
        /// <param name="moCapable">Indicates - Whether SMS Send feature available for this device.</param>
        [OperationContract]
        void GetSMSCapabilities(out bool mtCapable, out bool moCapable);

        /// <summary>
        /// Sends SMS
        /// </summary>
        /// <param name="targetMobileNumber">Mobile Number</param>
        /// <param name="smsMessage">SMS Message</param>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool SendSMS(string targetMobileNumber, string smsMessage);

        /// <summary>
        /// Cancels SMS Send Request
        /// </summary>
        [OperationContract]
        void CancelSMSSend();

        /// <summary>
        /// Deletes SMS
        /// </summary>
        /// <param name="sms">SMS Details</param>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool DeleteSMS(CSMSContent sms);

        /// <summary>
        /// Fetches SMS list
        /// </summary>
        /// <param name="type">SMS Fetch Type</param>
        [OperationContract]
        [return: MessageParameter(Name = "SMSList")]
        List<CSMSContent> ReadSMS(EnumSMSRetrieveType type);

        #endregion

        #region SIM/MEP LOCK MANAGEMENT

        /// <summary>
        /// To Unlock SIM PIN
        /// </summary>
        /// <param name="cookie">Cookie</param>
        /// <param name="adapter">Device Details</param>
        /// <param name="pin">PIN</param>
        /// <param name="PINState">SIM State</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool UnLockSIM(CCookieInfo cookie, CDeviceInfo adapter, string pin, ref EnumSIMState PINState);

        /// <summary>
        /// To Unlock Wireless Provider SIM PIN
        /// </summary>
        /// <param name="cookie">Cookie</param>
        /// <param name="adapter">Device Details</param>
        /// <param name="pin">PIN</param>
        /// <param name="PINState">SIM State</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool UnLockMEP(CCookieInfo cookie, CDeviceInfo adapter, string pin, ref EnumSIMState PINState);

        /// <summary>
        /// To Unlock Wireless Provider SIM PIN Unlock key (PUK)
        /// </summary>
        /// <param name="cookie">Cookie</param>
        /// <param name="adapter">Device Details</param>
        /// <param name="pin">PIN</param>
        /// <param name="PINState">SIM State</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool UnLockMEPPUK(CCookieInfo cookie, CDeviceInfo adapter, string pin, ref EnumSIMState PINState);

        /// <summary>
        /// Enable/Supports Wireless Provider Unlock.
        /// </summary>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool EnableMEPUnlockFeature();

        /// <summary>
        /// To Unlock SIM PUK
        /// </summary>
        /// <param name="cookie">Cookie</param>
        /// <param name="adapter">Device Details</param>
        /// <param name="puk">PUK</param>
        /// <param name="newpin">New PIN</param>
        /// <param name="PINState">SIM State</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool UnPUKSIM(CCookieInfo cookie, CDeviceInfo adapter, string puk, string newpin, ref EnumSIMState PINState);

        /// <summary>
        /// To set SIM lock request to the SIM card.
        /// </summary>
        /// <param name="cookie">Cookie</param>
        /// <param name="adapter">Device Details</param>
        /// <param name="pin">PIN</param>
        /// <param name="PINState">SIM State</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool EnableSIMLock(CCookieInfo cookie, CDeviceInfo adapter, string pin, ref EnumSIMState PINState);

        /// <summary>
        /// To unset SIM lock request from the SIM card.
        /// </summary>
        /// <param name="cookie">Cookie</param>
        /// <param name="adapter">Device Details</param>
        /// <param name="pin">PIN</param>
        /// <param name="PINState">SIM State</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool DisableSIMLock(CCookieInfo cookie, CDeviceInfo adapter, string pin, ref EnumSIMState PINState);

        /// <summary>
        /// To change SIM PIN to a new PIN.
        /// </summary>
        /// <param name="cookie">Cookie</param>
        /// <param name="adapter">Device Details</param>
        /// <param name="pin">OLD PIN</param>
        /// <param name="newpin">New PIN</param>
        /// <param name="PINState">SIM State</param>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool ChangeSIMPin(CCookieInfo cookie, CDeviceInfo adapter, string pin, string newpin, ref EnumSIMState PINState);

        /// <summary>
        /// Retrieves whether device uses SIM
        /// </summary>
        /// <param name="cookie">Cookie</param>
        /// <param name="adapter">Device Details</param>
        /// <param name="deviceUsesSIM">Whether device uses SIM or not</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetDeviceUsesSIM(CCookieInfo cookie, CDeviceInfo adapter, ref bool deviceUsesSIM);

        /// <summary>
        /// Retrieve SIM Status
        /// </summary>
        /// <param name="cookie">Cookie</param>
        /// <param name="adapter">Device Details</param>
        /// <param name="LockEnabled">indicates whether SIM lock is enabled or not</param>
        /// <param name="PINState">SIM State</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetSIMStatus(CCookieInfo cookie, CDeviceInfo adapter, ref bool LockEnabled, ref EnumSIMState PINState);

        /// <summary>
        /// Retrieve true if Permenant Saving of PIN is allowed.
        /// </summary>
        /// <param name="cookie">Cookie</param>
        /// <param name="adapter">Device Details</param>
        /// <param name="saveSIMPINAllowed">Indicates whether permanent saving of SIM PIN is allowed or not</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetSaveSIMPINAllowed(CCookieInfo cookie, CDeviceInfo adapter, ref bool saveSIMPINAllowed);

        /// <summary>
        /// Retrieve true if PIN is saved permanently
        /// </summary>
        /// <param name="cookie">Cookie</param>
        /// <param name="adapter">Device Details</param>
        /// <param name="isSIMPINSaved">Retrieve true if PIN is saved permanently</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool GetIsSIMPINSaved(CCookieInfo cookie, CDeviceInfo adapter, ref bool isSIMPINSaved);

        /// <summary>
        /// Save SIM PIN permanently
        /// </summary>
        /// <param name="cookie">Cookie</param>
        /// <param name="adapter">Device Details</param>
        /// <param name="isSIMPINSaved">Save SIM PIN permanently</param>
        /// <param name="pin">SIM PIN</param>
        /// <returns>Success/Failiour</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool SaveSIMPIN(CCookieInfo cookie, CDeviceInfo adapter, bool isSIMPINSaved, string pin);

        #endregion

        #region GSM/UMTS

        /// <summary>
        /// Gets Bearer(Connection Mode: 3G/2G/GPRS) Types
        /// </summary>
        /// <param name="bearerList">Bearer Type</param>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes GetBearerList(out List<EnumBearerType> bearerList);

        /// <summary>
        /// To Set Bearer Type
        /// </summary>
        /// <param name="bearerType">Bearer Type</param>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes SetBearerType(EnumBearerType bearerType);

        /// <summary>
        /// To Check if Device supports changing Bearer Type.
        /// </summary>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes EnableBearerSelection();

        /// <summary>
        /// To Get Bearer Type preference
        /// </summary>
        /// <param name="bearerType">Bearer Type</param>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes GetUserPrefBearerSelection(out EnumBearerType bearerType);

        /// <summary>
        /// To Save Bearer Type preference
        /// </summary>
        /// <param name="bearerType">Bearer Type</param>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes SaveUserPrefBearerSelection(EnumBearerType bearerType);

        /// <summary>
        /// To Check if roaming is allowed.
        /// </summary>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        bool IsRoamingAllowed();

        /// <summary>
        /// Gets the current MB network roaming status of the device.
        /// </summary>
        /// <param name="roamingStatus">Device MB Roaming status.</param>
        /// <returns> Enum MBReturnCodes.</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes GetCurrentMBNetworkRoamingStatus(out EnumMBNetworkRoamingType roamingStatus);

        /// <summary>
        /// Gets the MB network roaming status of the given network from 
        /// network system locator file.
        /// </summary>
        /// <param name="networkNumber">Network number like 24000, 24002 etc.</param>
        /// <param name="roamingStatus">MB Roaming status of the network from 
        /// network system locator file.
        /// </param>
        ///  <returns> Enum MBReturnCodes.</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes GetMBNetworkRoamingStatus(string networkNumber, out EnumMBNetworkRoamingType roamingStatus);

        /// <summary>
        /// Sets Automatic Network Mode.
        /// </summary>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes SetAutomaticNetworkMode();

        /// <summary>
        /// Sets selected Network as Manual Network Mode.
        /// </summary>
        /// <param name="networkNumber">Network Number</param>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes SetManualNetworkMode(string networkNumber);

        /// <summary>
        /// Gets Network List.
        /// </summary>
        /// <param name="mbNetworkList">Current Mobile Network information</param>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes GetScannedMBNetworks(EnumMBNetworkScanType networkType, out List<MBNetworkScanInfo> mbNetworkList);

        /// <summary>
        /// To Check if Device supports changing Network Modes.
        /// </summary>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes EnableMBNetworkModeSelection(out List<EnumMBNetworkScanType> allowedNetworks);

        /// <summary>
        /// To Get Network Mode preference.
        /// </summary>
        /// <param name="scanModePref">Scan Mode Preference.</param>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes GetUserPrefMBNetworkScanMode(out EnumMBNetworkScanMode scanModePref, out string prefNetworkNumber);

        /// <summary>
        /// To Save Network Mode preference.
        /// </summary>
        /// <param name="scanModePref">Scan Mode Preference.</param>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes SaveUserPrefMBNetworkScanMode(EnumMBNetworkScanMode scanModePref, string prefNetworkNumber);

        /// <summary>
        /// Gets Band List.
        /// </summary>
        /// <param name="bandList">Band Information</param>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes GetBandList(out Dictionary<EnumBandType, EnumBearerType> bandList);

        /// <summary>
        /// To Set Band Type.
        /// </summary>
        /// <param name="bandType">Band Type</param>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes SetBandType(EnumBandType bandType);

        /// <summary>
        /// To check if Device supports changing Band Type.
        /// </summary>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes EnableBandSelection();

        /// <summary>
        /// To Get Band Type preference
        /// </summary>
        /// <param name="bandType">Band Type</param>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes GetUserPrefBandSelection(out EnumBandType bandType);

        /// <summary>
        /// Returns Current Band Type
        /// </summary>
        /// <param name="bandType">Band Type</param>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes GetCurrentBand(out EnumBandType bandType);

        /// <summary>
        /// To Save Band Type preference
        /// </summary>
        /// <param name="bandType">Band Type</param>
        /// <returns>Enum MBReturnCodes()</returns>
        [OperationContract]
        [return: MessageParameter(Name = "Status")]
        EnumMBReturnCodes SaveUserPrefBandSelection(EnumBandType bandType);


        #endregion

    }
}
