#pragma warning disable 0067
#pragma warning disable 0169
using System.CodeDom.Compiler;
using System.Collections.Generic;
using EngineDefinitions = sydeTix.EngineDefinitions;
namespace sydeTix.DeviceAPI
{
	/// <summary>
	/// Delegates for engine events consumed by UI clients: device changes, mobile radio state, SIM
	/// state and network statistics.
	/// </summary>
	public delegate void EngineDeviceDelegate(EngineDefinitions.DeviceEventsArg args );
	public delegate void EngineMBRadioStateDelegate(EngineDefinitions.EngineMBRadioEventArg args);
	public delegate void EngineSIMStateDelegate(EngineDefinitions.EngineSIMEventArg args);
	public delegate void EngineNetworkStatisticsDelegate(EngineDefinitions.NetworkStatisticsArg args);

	/// <summary>
	/// Adapter enumeration, selection and configuration across all media types supported by the
	/// engine.
	/// </summary>
	public interface IDeviceUtility
	{
		/// <summary>
		/// To get all sydeTix supported Adapters like MB/Wifi/DSL/Ethernet
		/// </summary>
		/// <param name="adapterList">adapterlist</param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetAdapterList(out List<EngineDefinitions.DeviceInfo> adapterList);
	
		/// <summary>
		/// To get sydeTix supported Adapters by media type like MB/Wifi/DSL/Ethernet
		/// </summary>
		/// <param name="mediaType">EnumMediaType</param>
		/// <param name="adapterList">adapterlist</param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetAdaptersByMedia(Constants.EnumMediaType mediaType, out List<EngineDefinitions.DeviceInfo> adapterList);
	
		/// <summary>
		/// To get only Wifi Adapters present in machine
		/// </summary>
		/// <param name="wifiList">wifilist</param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetWifiAdapterList(out List<EngineDefinitions.DeviceInfo> wifiList);
	
		/// <summary>
		/// To get only Ethernet Adapters present in machine
		/// </summary>
		/// <param name="ethernetList">ethernetlist</param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetEthernetAdapterList(out List<EngineDefinitions.DeviceInfo> ethernetList);
	
		/// <summary>
		/// To Get Available Wifi Adapter
		/// </summary>
		/// <param name="activeAdapter">
		///  activeAdapter
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetActiveWiFiAdapter(out EngineDefinitions.DeviceInfo activeAdapter);
	
		/// <summary>
		/// To Set Active Wifi Adapter
		/// </summary>
		/// <param name="wifiAdapter">
		///  wifiAdapter
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool SetActiveWiFiAdapter(EngineDefinitions.DeviceInfo wifiAdapter);
	
		/// <summary>
		/// To Set Active MB Adapter
		/// </summary>
		/// <param name="mbAdapter">
		///  mbAdapter
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool SetActiveMobileDataAdapter(EngineDefinitions.DeviceInfo mbAdapter);
	
		/// <summary>
		/// To get List of connection(WIFI/DSL/MB/Ethernet Devices) that currently supported by sydeTix.
		/// </summary>
		/// <param name="adapterList">adapterlist</param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetSupportedDeviceList(out List<EngineDefinitions.DeviceInfo> adapterList);
	
		/// <summary>
		/// To get Supported Media list
		/// </summary>
		/// <param name="supportedMediaList">supportedMediaList</param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetSupportedMediaList(out List<Constants.EnumMediaType> supportedMediaList);
	
		/// <summary>
		/// To get list of modem
		/// </summary>
		/// <param name="modemList">modemList</param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetModemList(out List<EngineDefinitions.DeviceInfo> modemList);
	
		/// <summary>
		/// To get list of DSL modem
		/// </summary>
		/// <param name="dslList">dslList</param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetDSLModemList(out List<EngineDefinitions.DeviceInfo> dslList);
	
		/// <summary>
		/// To Get Adapter Count
		/// </summary>
		/// <param name="mediaType">EnumMediaType</param>
		/// <param name="nAdapterCount">nAdapterCount</param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetAdapterCount(Constants.EnumMediaType mediaType, out int nAdapterCount);
	
		/// <summary>
		/// To Get Available Ethernet Adapter
		/// </summary>
		/// <param name="activeAdapter">
		///  activeAdapter
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetActiveEthernetAdapter(out EngineDefinitions.DeviceInfo activeAdapter);
	
		/// <summary>
		/// To Set Active Ethernet Adapter
		/// </summary>
		/// <param name="ethernetAdapter">
		///  ethernetAdapter
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool SetActiveEthernetAdapter(EngineDefinitions.DeviceInfo ethernetAdapter);
	
		/// <summary>
		/// To Get CurrentMBDevice Info
		/// </summary>
		/// <param name="mbDeviceInfo">mbDeviceInfo</param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetActiveMobileDataDeviceInfo(out EngineDefinitions.MobileBroadbandDeviceInfo mbDeviceInfo);
	
		/// <summary>
		/// To Get Available DSL Adapter
		/// </summary>
		/// <param name="activeAdapter">
		///  activeAdapter
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetActiveDSLAdapter(out EngineDefinitions.DeviceInfo activeAdapter);
	
		/// <summary>
		/// To Set Active DSL Adapter
		/// </summary>
		/// <param name="activeAdapter">
		///  activeAdapter
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool SetActiveDSLAdapter(EngineDefinitions.DeviceInfo activeAdapter);
	
		/// <summary>
		/// To Refresh Available Adapters present in the Machine
		/// </summary>
		void RefreshAvailableAdapters();
	
		/// <summary>
		/// To Reset the Network Statistics of an Adapter
		/// </summary>
		/// <param name="deviceInf">
		///  deviceInf
		/// </param>
        void ResetAdapterNetworkStatistics(EngineDefinitions.DeviceInfo deviceInf);
	
		/// <summary>
		/// To Eject Device
		/// </summary>
		/// <param name="deviceDetail">
		///  deviceDetail
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool EjectDevice( EngineDefinitions.DeviceInfo deviceDetail );
	
		/// <summary>
		/// To Check if a media is initialized or not
		/// </summary>
		/// <param name="mediaType">EnumMediaType</param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool IsMediaInitialized(Constants.EnumMediaType mediaType);
	
		/// <summary>
		/// To select next adapter
		/// </summary>
		/// <param name="mediaType">EnumMediaType</param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool SetNextAdapter(Constants.EnumMediaType mediaType);
	
		/// <summary>
		/// This matnds will get the current Radio state. This has generic implementation, and it will query the GUID if 
		/// the GUID selected is different from the Adapters Interface GUID.
		/// 
		/// This method should be called for selecting the correct Radio status of the MB card.
		/// 
		/// In XP's case there is no interface available. So instead of always checking all the Adapters, 
		/// we have crated one XML with these combinations. XML will be created during installation using 
		/// adapter registry entries,so we can always guarantee in XML we have all possible adapters. 
		/// </summary>
		/// <param name="deviceInfo">
		///  deviceInfo
		/// </param>
		/// <param name="radioState">
		///  radioState
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetRadioStatus(EngineDefinitions.DeviceInfo deviceInfo, out Constants.EnumRadioState radioState);
	
		/// <summary>
		/// To Set Radio Status
		/// </summary>
		/// <param name="deviceInf">
		///  deviceInf
		/// </param>
		/// <param name="radioState">EnumRadioState</param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool SetRadioStatus(EngineDefinitions.DeviceInfo deviceInf, Constants.EnumRadioState radioState);
	
		/// <summary>
		/// To check Mobile radio status
		/// </summary>
		void CheckMBRadioStatus();
	
		/// <summary>
		/// Method for user added custom apns capability
		/// </summary>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool IsUserAPNEditAllowed();
	
		/// <summary>
		/// To Get APN info for selected device
		/// </summary>
		/// <param name="apnInfo">apnInfo</param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetApnInfo(out EngineDefinitions.ApnInfo apnInfo);
	
		/// <summary>
		/// To Get APN info for selected device
		/// </summary>
		/// <param name="networkNumber">
		///  networkNumber
		/// </param>
		/// <param name="apnInfo">apnInfo</param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetApnInfo(string networkNumber, out EngineDefinitions.ApnInfo apnInfo);
	
		/// <summary>
		/// To Get Default APN
		/// </summary>
		/// <param name="networkNumber">
		///  networkNumber
		/// </param>
		/// <param name="apnInfo">apnInfo</param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetDefaultApnInfo(string networkNumber, out EngineDefinitions.ApnInfo apnInfo);
	
		/// <summary>
		/// To Import User Defined Apn Info
		/// </summary>
		/// <param name="importFilePath">
		///  importFilePath
		/// </param>
		/// <returns>
		/// EnumErrorCode
		/// </returns>
		Constants.EnumErrorCode ImportUserDefinedApnInfo(string importFilePath);
	
		/// <summary>
		/// To Export User Defined Apn Info
		/// </summary>
		/// <param name="exportFilePath">
		///  exportFilePath
		/// </param>
		/// <returns>
		/// EnumErrorCode
		/// </returns>
		Constants.EnumErrorCode ExportUserDefinedApnInfo(string exportFilePath);
	
		/// <summary>
		/// To check if ICC or user profile is configured
		/// </summary>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool IsProfileConfigEnabled();
	
		/// <summary>
		/// To Get Mb Diagnostics Info
		/// </summary>
		/// <param name="mbDiagnosticsInfo">mbDiagnosticsInfo</param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetMBDiagnosticsInfo(out EngineDefinitions.MBDiagnosticsInfo mbDiagnosticsInfo);
	
		/// <summary>
		/// To Check SIM Status
		/// </summary>
		void CheckSIMStatus();
	
		/// <summary>
		/// To get dsl service name
		/// </summary>
		/// <param name="serviceName">serviceName</param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetDSLServiceName(out string serviceName);
	
		/// <summary>
		/// To set dsl service name
		/// </summary>
		/// <param name="serviceName">
		///  serviceName
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool SetDSLServiceName(string serviceName);
	
		/// <summary>
		/// To send a regular keep alive to the DDK service
		/// This will prevent DDK from releasing its configuration and automatically restarting components
		/// The keep alive signal should updated every 4 minutes
		/// </summary>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool KeepAlive();
	}

	/// <summary>
	/// SIM PIN, PUK and MEP lock operations; each call reports the resulting SIM state through
	/// PINState so the caller can decide the next prompt.
	/// </summary>
	public interface ISIMDeviceUtility
	{
		/// <summary>
		/// To find out if a SIM LOCK UNLOCK is possible or not
		/// </summary>
		/// <returns>
        /// true if unlocking the SIM LOCK is allowed
		/// </returns>
		bool EnableMEPUnlockFeature();
	
		/// <summary>
		/// To unlock the PIN
		/// </summary>
		/// <param name="cookie">
		///  cookie
		/// </param>
		/// <param name="adapter">
		///  adapter
		/// </param>
		/// <param name="pin">
		///  pin
		/// </param>
		/// <param name="PINState">
		///  PINState
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool UnLockSIM(EngineDefinitions.CookieInfo cookie, EngineDefinitions.DeviceInfo adapter, string pin, ref Constants.EnumSIMState PINState);
	
		/// <summary>
		/// To unlock the MEP
		/// </summary>
		/// <param name="cookie">
		///  cookie
		/// </param>
		/// <param name="adapter">
		///  adapter
		/// </param>
		/// <param name="pin">
		///  pin
		/// </param>
		/// <param name="PINState">
		///  PINState
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool UnLockMEP(EngineDefinitions.CookieInfo cookie, EngineDefinitions.DeviceInfo adapter, string pin, ref Constants.EnumSIMState PINState);

        /// <summary>
        /// To unlock the MEP by Puk Code
        /// </summary>
        /// <param name="cookie">
        ///  cookie
        /// </param>
        /// <param name="adapter">
        ///  adapter
        /// </param>
        /// <param name="pin">
        ///  pin
        /// </param>
        /// <param name="PINState">
        ///  PINState
        /// </param>
        /// <returns>
        /// true if the operation was successful, false otherwise
        /// </returns>
        bool UnLockMEPPUK(EngineDefinitions.CookieInfo cookie, EngineDefinitions.DeviceInfo adapter, string pin, ref Constants.EnumSIMState PINState);
        /// <summary>
        /// To Unlock the SIM using its PUK code
        /// </summary>
        /// <param name="cookie">
        ///  cookie
        /// </param>
        /// <param name="adapter">
        ///  adapter
        /// </param>
        /// <param name="puk">
        ///  puk
        /// </param>
        /// <param name="newpin">
        ///  newpin
        /// </param>
        /// <param name="PINState">
        ///  PINState
        /// </param>
        /// <returns>
        /// true if the operation was successful, false otherwise
        /// </returns>
        bool UnPUKSIM(EngineDefinitions.CookieInfo cookie, EngineDefinitions.DeviceInfo adapter, string puk, string newpin, ref Constants.EnumSIMState PINState);

		/// <summary>
		/// To enable SIM Lock
		/// </summary>
		/// <param name="cookie">
		///  cookie
		/// </param>
		/// <param name="adapter">
		///  adapter
		/// </param>
		/// <param name="pin">
		///  pin
		/// </param>
		/// <param name="PINState">
		///  PINState
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool EnableSIMLock(EngineDefinitions.CookieInfo cookie, EngineDefinitions.DeviceInfo adapter, string pin, ref Constants.EnumSIMState PINState);

		/// <summary>
		/// To Disable SIM Lock
		/// </summary>
		/// <param name="cookie">
		///  cookie
		/// </param>
		/// <param name="adapter">
		///  adapter
		/// </param>
		/// <param name="pin">
		///  pin
		/// </param>
		/// <param name="PINState">
		///  PINState
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool DisableSIMLock(EngineDefinitions.CookieInfo cookie, EngineDefinitions.DeviceInfo adapter, string pin, ref Constants.EnumSIMState PINState);

		/// <summary>
		/// To Change SIM Pin
		/// </summary>
		/// <param name="cookie">
		///  cookie
		/// </param>
		/// <param name="adapter">
		///  adapter
		/// </param>
		/// <param name="pin">
		///  pin
		/// </param>
		/// <param name="newpin">
		///  newpin
		/// </param>
		/// <param name="PINState">
		///  PINState
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool ChangeSIMPin(EngineDefinitions.CookieInfo cookie, EngineDefinitions.DeviceInfo adapter, string pin, string newpin, ref Constants.EnumSIMState PINState);

		/// <summary>
		///  To check if device uses SIM 
		/// </summary>
		/// <param name="cookie">
		///  cookie
		/// </param>
		/// <param name="adapter">
		///  adapter
		/// </param>
		/// <param name="deviceUsesSIM">
		///  deviceUsesSIM
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetDeviceUsesSIM(EngineDefinitions.CookieInfo cookie, EngineDefinitions.DeviceInfo adapter, ref bool deviceUsesSIM);

		/// <summary>
		/// To get the SIM status
		/// </summary>
		/// <param name="cookie">
		///  cookie
		/// </param>
		/// <param name="adapter">
		///  adapter
		/// </param>
		/// <param name="LockEnabled">
		///  LockEnabled
		/// </param>
		/// <param name="PINState">
		///  PINState
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetSIMStatus(EngineDefinitions.CookieInfo cookie, EngineDefinitions.DeviceInfo adapter, ref bool LockEnabled, ref Constants.EnumSIMState PINState);

		/// <summary>
		/// To get if the user is allowed to save SIM Pin
		/// </summary>
		/// <param name="cookie">
		///  cookie
		/// </param>
		/// <param name="adapter">
		///  adapter
		/// </param>
		/// <param name="saveSIMPINAllowed">
		///  saveSIMPINAllowed
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetSaveSIMPINAllowed(EngineDefinitions.CookieInfo cookie, EngineDefinitions.DeviceInfo adapter, ref bool saveSIMPINAllowed);

		/// <summary>
		/// To get if the SIM Pin is saved
		/// </summary>
		/// <param name="cookie">
		///  cookie
		/// </param>
		/// <param name="adapter">
		///  adapter
		/// </param>
		/// <param name="isSIMPINSaved">
		///  isSIMPINSaved
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetIsSIMPINSaved(EngineDefinitions.CookieInfo cookie, EngineDefinitions.DeviceInfo adapter,ref bool isSIMPINSaved);

		/// <summary>
		/// To Save SIM PIN
		/// </summary>
		/// <param name="cookie">
		///  cookie
		/// </param>
		/// <param name="adapter">
		///  adapter
		/// </param>
		/// <param name="isSIMPINSaved">
		///  isSIMPINSaved
		/// </param>
		/// <param name="pin">
		///  pin
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool SaveSIMPIN(EngineDefinitions.CookieInfo cookie, EngineDefinitions.DeviceInfo adapter, bool isSIMPINSaved, string pin);
	}

	/// <summary>
	/// SMS operations implemented by SubSMSEvents against the preferred mobile broadband adapter.
	/// </summary>
	public interface ISMSUtility
	{
		
        #region ISMSUtility
        bool IsDeviceSMSCapable();
        bool EnableSMSFeature();
        void GetSMSCapabilities(out bool mtCapable, out bool moCapable);
        bool SendSMS(string targetMobileNumber, string smsMessage);
        void CancelSMSSend();
        bool DeleteSMS(sydeTix.EngineDefinitions.SMSContent sms);
        List<sydeTix.EngineDefinitions.SMSContent> ReadSMS(Constants.EnumSMSRetrieveType type);
        
 #endregion
	}
	/// <summary>
	/// Handler for mobile broadband notification events from the event dispatcher.
	/// </summary>
	public interface IProcessMBSSNotificationEvents
	{
		/// <summary>
		/// To Process Mb Ss Notification Events
		/// </summary>
		/// <param name="evt">
		///  evt
		/// </param>
		void OnMBSSNotificationEvent(EventDispatchAndSink.AbstractNotificationEvents evt);
	}

	/// <summary>
	/// Lets a partner request a fresh mobile radio state event.
	/// </summary>
	public interface ISubMBRadioEvents
	{
		/// <summary>
		/// To updateMBRdfdio state for sydeTix lib partner
		/// </summary>
		void FireUpdateMBRadioStateEvent();
	}

	/// <summary>
	/// Mobile broadband control for bearer, band, radio, roaming and network selection; most calls
	/// return an EnumMBReturnCodes value rather than a bool.
	/// </summary>
	public interface IMBDeviceUtility
	{
		/// <summary>
		/// To Get Bear List for device
		/// </summary>
		/// <param name="bearerList">EnumBearerType</param>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes GetBearerList(out List<Constants.EnumBearerType> bearerList);
	
		/// <summary>
		/// To set the preferred bearer. As we already have the event , which woule be notified here also, we would be told on completion.	
		/// </summary>
		/// <param name="bearerType">EnumBearerType</param>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes SetBearerType(Constants.EnumBearerType bearerType);
	
		/// <summary>
		/// To find out if a device supports bearer selection 
		/// </summary>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes EnableBearerSelection();
	
		/// <summary>
		/// To Get user preferred bearer selection
		/// </summary>
		/// <param name="bearerType">EnumBearerType</param>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes GetUserPrefBearerSelection(out Constants.EnumBearerType bearerType);
	
		/// <summary>
		/// To Save user preferred bearer selection
		/// </summary>
		/// <param name="bearerType">EnumBearerType</param>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes SaveUserPrefBearerSelection(Constants.EnumBearerType bearerType);
	
		/// <summary>
		/// To get User pref MB Radio selection
		/// </summary>
		/// <param name="mbRadioType">EnumRadioState</param>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes GetUserPrefMBRadioSelection(out Constants.EnumRadioState mbRadioType);
	
		/// <summary>
		/// To Save User pref MBRadio Selection
		/// </summary>
		/// <param name="mbRadioType">EnumRadioState</param>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes SaveUserPrefMBRadioSelection(Constants.EnumRadioState mbRadioType);
	
		/// <summary>
		/// To Get bande list  
		/// </summary>
		/// <param name="bandList">EnumBandType, EnumBearerType</param>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes GetBandList(out Dictionary<Constants.EnumBandType, Constants.EnumBearerType> bandList);
	
		/// <summary>
		/// To find out whether Band selection is allowed or not
		/// </summary>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes EnableBandSelection();
	
		/// <summary>
		/// To Set Band selection
		/// </summary>
		/// <param name="bandType">EnumBandType</param>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes SetBandType(Constants.EnumBandType bandType);
	
		/// <summary>
		/// To Get User pref band selection
		/// </summary>
		/// <param name="bandType">EnumBandType</param>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes GetUserPrefBandSelection(out Constants.EnumBandType bandType);
	
		/// <summary>
		/// To Save user pref band selection
		/// </summary>
		/// <param name="bandType">EnumBandType</param>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes SaveUserPrefBandSelection(Constants.EnumBandType bandType);
	
		/// <summary>
		/// To Get Current Band
		/// </summary>
		/// <param name="bandType">EnumBandType</param>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes GetCurrentBand(out Constants.EnumBandType bandType);
	
		/// <summary>
		/// To Find out whether Roaming or not.
		/// </summary>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
        bool IsRoamingAllowed();
	
		/// <summary>
		/// To get Roaming status.
		/// </summary>
		/// <param name="roamingStatus">EnumMBNetworkRoamingType</param>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes GetCurrentMBNetworkRoamingStatus(out Constants.EnumMBNetworkRoamingType roamingStatus);
	
		/// <summary>
		/// To Get network number roaming status
		/// </summary>
		/// <param name="networkNumber">
		///  networkNumber
		/// </param>
		/// <param name="roamingStatus">EnumMBNetworkRoamingType</param>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes GetMBNetworkRoamingStatus(string networkNumber, out Constants.EnumMBNetworkRoamingType roamingStatus);
	

		/// <summary>
		/// Saves the scan mode preference together with the preferred network number used for
		/// manual selection.
		/// </summary>
		Constants.EnumMBReturnCodes SaveUserPrefMBNetworkScanMode(Constants.EnumMBNetworkScanMode scanModePref, string prefNetworkNumber);
		/// <summary>
		/// To get User pref for network scan mode.
		/// </summary>
		/// <param name="scanModePref">EnumMBNetworkScanMode</param>
		/// <param name="prefNetworkNumber">prefNetworkNumber</param>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes GetUserPrefMBNetworkScanMode(out Constants.EnumMBNetworkScanMode scanModePref, out string prefNetworkNumber);
	
		/// <summary>
		/// To find out whether a device support manual network selection
		/// SHOW, REGISTERED, PREFERRED, AVAILABLE, FORBIDDEN, BLOCKED
		/// </summary>
		/// <param name="allowedNetworks">EnumMBNetworkScanType</param>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes EnableMBNetworkModeSelection(out List<Constants.EnumMBNetworkScanType> allowedNetworks);
	
		/// <summary>
		/// To Set Automatic Network mode
		/// </summary>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes SetAutomaticNetworkMode();
	
		/// <summary>
		/// To set Manual Network mode
		/// </summary>
		/// <param name="networkNumber">
		///  networkNumber
		/// </param>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes SetManualNetworkMode(string networkNumber);
	
		/// <summary>
		/// To scan and get the available networks form the device
		/// </summary>
		/// <param name="networkScanType">
		///  networkScanType
		/// </param>
		/// <param name="mbNetworkList">mbNetworkList</param>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes GetScannedMBNetworks(Constants.EnumMBNetworkScanType networkScanType, out List<BasicStructs.MBNetworkScanInfo> mbNetworkList);
	
		/// <summary>
		/// This matnds will get the current Radio state. This has generic implementation, and it will query the GUID if 
		/// the GUID selected is different from the Adapters Interface GUID.
		/// 
		/// This will be used for passing to device util method call for the ui applications. It will give the SW  and Hw (if implemented by the device).
		/// 
		/// In XP's case there is no interface available. So instead of always checking all the Adapters, 
		/// we have crated one XML with these combinations. XML will be created during installation using 
		/// adapter registry entries,so we can always guarantee in XML we have all possible adapters. 
		/// </summary>
		/// <param name="currSWRadioState">
		///  currSWRadioState
		/// </param>
		/// <param name="currHWRadioState">
		///  currHWRadioState
		/// </param>
		/// <returns>
		/// true if the operation was successful, false otherwise
		/// </returns>
		bool GetRadioStateEx(out Constants.EnumRadioState currSWRadioState, out Constants.EnumRadioState currHWRadioState);
	
		/// <summary>
		/// Call for UIs to be called directly based on the device info.
		/// </summary>
		/// <returns>
		/// EnumMBReturnCodes
		/// </returns>
		Constants.EnumMBReturnCodes IsExRadioEnableCapable();
	}
}
