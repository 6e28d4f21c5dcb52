/*
 * Declares three interfaces with no implementation: one for mobile data settings and radio state,
 * one for SIM lock and PIN handling, and one for text messaging. Queries hand their results back
 * through out parameters, alongside an EnumMBReturnCodes, EnumErrorCode or bool return value.
 * State changes reach callers through Subscribe and Unsubscribe method pairs that take Action
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using sydeTix.Constants;
using sydeTix.ClientDefinitions;
using sydeTix.BasicStructs;
namespace sydeTix.DeviceSDK
{
	public interface IMobileDataManager
	{
		/// <summary>
		/// Returns the current bearer type together with a list of bearer types in a single call.
		/// </summary>
		EnumMBReturnCodes GetBearerTypeSelection(out EnumBearerType currentBearerType, out List<EnumBearerType> bearerTypes);
		EnumMBReturnCodes SetBearerTypeSelection(EnumBearerType bearerType);
		//ETB2043 support BandType
		EnumMBReturnCodes GetBandTypeSelection(out EnumBandType currentBandType, out Dictionary<EnumBandType, EnumBearerType> bandTypes);
		EnumMBReturnCodes SetBandTypeSelection(EnumBandType bandType);
		/// <summary>
		/// One overload reads the roaming status of the current network, and the other reads it for
		/// a network given by networkNumber.
		/// </summary>
		EnumMBReturnCodes GetCurrentMBNetworkRoamingStatus(out EnumMBNetworkRoamingType roamingStatus);
		EnumMBReturnCodes GetMBNetworkRoamingStatus(string networkNumber, out EnumMBNetworkRoamingType roamingStatus);
		bool IsRoamingAllowed();
		EnumMBReturnCodes GetNetworkModeSelection(out EnumMBNetworkScanMode networkScanMode, out string networkNumber, out List<EnumMBNetworkScanType> networkScanTypes);
		EnumMBReturnCodes SetNetworkModeSelection(EnumMBNetworkScanMode networkScanMode, string networkNumber);
		EnumMBReturnCodes GetScannedMBNetworks(EnumMBNetworkScanType networkType, out List<MBNetworkScanInfo> mbNetworkList);
		bool IsUserApnEditAllowed();
		/// <summary>
		/// The overload without networkNumber reads APN data with no network specified, while
		/// GetDefaultApnInfo takes a networkNumber.
		/// </summary>
		bool GetApnInfo(out CApnInfo apnInfo);
		bool GetApnInfo(string networkNumber, out CApnInfo apnInfo);
		bool GetDefaultApnInfo(string networkNumber, out CApnInfo apnInfo);
		bool SaveApnInfo(string networkNumber, CApnInfo apnInfo);
		EnumErrorCode ImportUserDefinedApnInfo(string importFilePath);
		EnumErrorCode ExportUserDefinedApnInfo(string exportFilePath);
		bool IsProfileConfigEnabled();
		void SubscribeRadioStatusUpdates(Action<CMBRadioEventArg> handler);
		void UnsubscribeRadioStatusUpdates(Action<CMBRadioEventArg> handler);
		/// <summary>
		/// This method returns void and has no out parameters, so any status it produces can only
		/// reach a caller through a handler added with SubscribeRadioStatusUpdates.
		/// </summary>
		void RequestRadioStatus();
		
		EnumMBReturnCodes IsExRadioEnableCapable();
		/// <summary>
		/// Software and hardware radio states are reported separately, but only the software state
		/// has a setter.
		/// </summary>
		EnumMBReturnCodes GetRadioStatusEx(out EnumRadioState softwareRadioState, out EnumRadioState hardwareRadioState);
		EnumMBReturnCodes GetSoftwareRadioStatus(out EnumRadioState softwareRadioState);
		EnumMBReturnCodes SetSoftwareRadioStatus(EnumRadioState softwareRadioState);
		
		void SubscribeToMBSSCallbackUpdates(Action<CMBSSCallbackEventArg> handler);
		void UnsubscribeToMBSSCallbackUpdates(Action<CMBSSCallbackEventArg> handler);
		void SubscribeToMBSSProfileCallbackUpdates(Action<CMBSSProfileCallBackArg> handler);
		void UnsubscribeToMBSSProfileCallbackUpdates(Action<CMBSSProfileCallBackArg> handler);
		
		//ETB2020 Get MB Diagnostics
		bool GetMBDiagnostics(out CMBDiagnosticsInfo mbDiagnosticsInfo);
	}

	public interface ISIMManager
	{
		void SubscribeSIMStateUpdates(Action<CSIMEventArg> handler);
		void UnsubscribeSIMStateUpdates(Action<CSIMEventArg> handler);
		void RequestSIMStatus();
		bool IsMEPSupported();
		/// <summary>
		/// Every method from UnlockSIM through SaveSIMPIN takes a CCookieInfo and a CDeviceInfo,
		/// and each one that changes the lock or PIN reports the resulting EnumSIMState through an
		/// out parameter.
		/// </summary>
		bool UnlockSIM(CCookieInfo cookie, CDeviceInfo adapter, string pin, out EnumSIMState simState);
		bool UnPUKSIM(CCookieInfo cookie, CDeviceInfo adapter, string puk, string newpin, out EnumSIMState simState);
		bool EnableSIMLock(CCookieInfo cookie, CDeviceInfo adapter, string pin, out EnumSIMState simState);
		bool DisableSIMLock(CCookieInfo cookie, CDeviceInfo adapter, string pin, out EnumSIMState simState);
		bool ChangeSIMPin(CCookieInfo cookie, CDeviceInfo adapter, string pin, string newpin, out EnumSIMState simState);
		bool UnlockMEP(CCookieInfo cookie, CDeviceInfo adapter, string pin, out EnumSIMState simState);
		bool UnPUKMEP(CCookieInfo cookie, CDeviceInfo adapter, string pin, out EnumSIMState simState);
		bool GetDeviceUsesSIM(CCookieInfo cookie, CDeviceInfo adapter, out bool deviceUsesSIM);
		bool GetSIMStatus(CCookieInfo cookie, CDeviceInfo adapter, out bool isLockEnabled, out EnumSIMState simState);
		bool GetSaveSIMPINAllowed(CCookieInfo cookie, CDeviceInfo adapter, out bool saveSIMPINAllowed);
		bool GetIsSIMPINSaved(CCookieInfo cookie, CDeviceInfo adapter, out bool isSIMPINSaved);
		/// <summary>
		/// Takes both the saved flag and the PIN in one call.
		/// </summary>
		bool SaveSIMPIN(CCookieInfo cookie, CDeviceInfo adapter, bool isSIMPINSaved, string pin);
	}
	
	public interface ISMSManager
	{
		bool IsDeviceSMSCapable();
		bool EnableSMSFeature();
		void SubscribeSMSNotifications(Action<CSMSEventArg> handler);
		void UnsubscribeSMSNotifications(Action<CSMSEventArg> handler);
		/// <summary>
		/// Reports the receive and send capabilities as two separate out flags and has no return
		/// value.
		/// </summary>
		void GetSMSCapabilities(out bool canReceive, out bool canSend);
		bool SendSMS(string targetMobileNumber, string smsMessage);
		/// <summary>
		/// Takes no arguments and returns nothing, so it gives the caller no result.
		/// </summary>
		void CancelSMSSend();
		bool DeleteSMS(CSMSContent sms);
		/// <summary>
		/// Returns the messages directly, selected by retrieveType, and each CSMSContent item is
		/// the type that DeleteSMS accepts.
		/// </summary>
		List<CSMSContent> ReadSMS(EnumSMSRetrieveType retrieveType);
	}
}
