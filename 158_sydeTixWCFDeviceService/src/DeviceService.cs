/*
 * Exposes device management as a WCF service: each public method forwards a client call to a
 * DeviceUtility engine object and translates data between the client contract types (CDeviceInfo,
 * CApnInfo, CSMSContent and so on) and the EngineDefinitions types. Inbound client objects go
 * through Translate2EngineData.Convert before reaching the engine, and engine results come back
 * through Translate2ClientContract.Convert. Query methods share a pattern: the engine's bool
 * decides whether the out value is converted or set to null. Enum values, return codes and strings
 * pass through unchanged. A static constructor registers an EventTranslator with the
 * EventTranslatorTask singleton before the first instance is used.
 */
using System;
using System.Collections.Generic;
using sydeTix.BasicStructs;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.DeviceAPI;
using sydeTix.DeviceTranslation;
using sydeTix.Logger;
using sydeTix.TranslationBase;

namespace sydeTix.WCFDeviceService
{
    /// <summary>
    /// PerSession gives each client session its own DeviceService instance, and so its own
    /// DeviceUtility. Reentrant lets one thread at a time run in an instance, while still allowing
    /// re-entry during outbound calls. With UseSynchronizationContext false, calls are not
    /// marshalled onto a captured synchronization context, such as a UI thread.
    /// </summary>
    [System.ServiceModel.ServiceBehavior(Name = "DeviceService", Namespace = "http://sydeTix.WCFDeviceService", InstanceContextMode = System.ServiceModel.InstanceContextMode.PerSession, ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Reentrant,UseSynchronizationContext = false)]
    public class DeviceService : IDeviceService
    {
        /// <summary>
        /// A static constructor runs once per AppDomain, before the type is first used. The event
        /// translator is therefore registered exactly once, however many sessions create instances.
        /// </summary>
        static DeviceService()
        {
            EventTranslatorTask.Instance.RegisterTranslator(new EventTranslator());
        }

        #region IDeviceService 成员

        /// <summary>
        /// The engine fills a list of EngineDefinitions.DeviceInfo. Only on success is that list
        /// converted to client CDeviceInfo objects; on failure the caller gets false and a null
        /// list. For example, if the engine reports true with two adapters, the client receives
        /// true and two converted entries.
        /// </summary>
        public bool GetAdapterList(out List<CDeviceInfo> adapterList)
        {
            List<EngineDefinitions.DeviceInfo> adapterListTemp;
            var isSucceed = _deviceAPI.GetAdapterList(out adapterListTemp);
            // The conditional skips conversion when the engine fails, so whatever the engine left
            // in the temporary list never reaches the client.
            adapterList = isSucceed ? Translate2ClientContract.Convert(adapterListTemp) : null;
            return isSucceed;
        }
        /// <summary>
        /// Same success-gated conversion as GetAdapterList, but the engine filters by mediaType
        /// first.
        /// </summary>
        public bool GetAdaptersByMedia(EnumMediaType mediaType, out List<CDeviceInfo> adapterList)
        {
            List<EngineDefinitions.DeviceInfo> adapterListTemp;
            var isSucceed = _deviceAPI.GetAdaptersByMedia(mediaType, out adapterListTemp);
            adapterList = isSucceed ? Translate2ClientContract.Convert(adapterListTemp) : null;
            return isSucceed;
        }
        /// <summary>
        /// The client receives no return value from this call, so it cannot see the outcome through
        /// this method.
        /// </summary>
        public void CheckSIMStatus()
        {
            _deviceAPI.CheckSIMStatus();
        }
        public void CheckMBRadioStatus()
        {
            _deviceAPI.CheckMBRadioStatus();
        }
        /// <summary>
        /// Follows the GetAdapterList pattern for Wi-Fi adapters: the list is converted on success
        /// and set to null on failure.
        /// </summary>
        public bool GetWifiAdapterList(out List<CDeviceInfo> wifiList)
        {
            List<EngineDefinitions.DeviceInfo> wifiListTemp;
            bool isSucceed = _deviceAPI.GetWifiAdapterList(out wifiListTemp);
            wifiList = isSucceed ? Translate2ClientContract.Convert(wifiListTemp) : null;
            return isSucceed;
        }
        /// <summary>
        /// Follows the same gated conversion for Ethernet adapters.
        /// </summary>
        public bool GetEthernetAdapterList(out List<CDeviceInfo> ethernetList)
        {
            List<EngineDefinitions.DeviceInfo> ethernetListTemp;
            bool isSucceed = _deviceAPI.GetEthernetAdapterList(out ethernetListTemp);
            ethernetList = isSucceed ? Translate2ClientContract.Convert(ethernetListTemp) : null;
            return isSucceed;
        }
        /// <summary>
        /// Single-object variant of the pattern: one engine DeviceInfo is converted to a
        /// CDeviceInfo only when the engine returns true.
        /// </summary>
        public bool GetActiveWiFiAdapter(out CDeviceInfo activeAdapter)
        {
            EngineDefinitions.DeviceInfo activeAdapterTemp;
            bool isSucceed = _deviceAPI.GetActiveWiFiAdapter(out activeAdapterTemp);
            activeAdapter = isSucceed ? Translate2ClientContract.Convert(activeAdapterTemp) : null;
            return isSucceed;
        }
        public void RefreshAvailableAdapters()
        {
            _deviceAPI.RefreshAvailableAdapters();
        }
        /// <summary>
        /// The client description is translated to the engine type before the engine is called. The
        /// result is the engine's bool, unchanged.
        /// </summary>
        public bool EjectDevice(CDeviceInfo deviceInfo)
        {
            EngineDefinitions.DeviceInfo tempData = Translate2EngineData.Convert(deviceInfo);

            return _deviceAPI.EjectDevice(tempData);
        }
        /// <summary>
        /// Translation and the engine call are inlined. Which adapter becomes active depends
        /// entirely on the translated CDeviceInfo.
        /// </summary>
        public bool SetActiveWiFiAdapter(CDeviceInfo wifiAdapter)
        {
            return _deviceAPI.SetActiveWiFiAdapter(Translate2EngineData.Convert(wifiAdapter));
        }
        public bool SetActiveMobileDataAdapter(CDeviceInfo mbAdapter)
        {
            return _deviceAPI.SetActiveMobileDataAdapter(Translate2EngineData.Convert(mbAdapter));
        }
        /// <summary>
        /// The supported device list is converted only on success, as in the other list queries.
        /// </summary>
        public bool GetSupportedDeviceList(out List<CDeviceInfo> devList)
        {
            List<EngineDefinitions.DeviceInfo> devListTemp;
            bool isSucceed = _deviceAPI.GetSupportedDeviceList(out devListTemp);
            devList = isSucceed ? Translate2ClientContract.Convert(devListTemp) : null;
            return isSucceed;
        }
        /// <summary>
        /// No translation is needed here: the out parameter is handed straight to the engine, so
        /// both sides use the same List&lt;EnumMediaType&gt; type.
        /// </summary>
        public bool GetSupportedMediaList(out List<EnumMediaType> supportedMediaList)
        {
            return _deviceAPI.GetSupportedMediaList(out supportedMediaList);
        }
        /// <summary>
        /// Modem list query using the same success-gated conversion.
        /// </summary>
        public bool GetModemList(out List<CDeviceInfo> modemList)
        {
            List<EngineDefinitions.DeviceInfo> modemListTemp;
            bool isSucceed = _deviceAPI.GetModemList(out modemListTemp);
            modemList = isSucceed ? Translate2ClientContract.Convert(modemListTemp) : null;
            return isSucceed;
        }
        /// <summary>
        /// DSL modem list query, written identically to GetModemList apart from the engine method
        /// it calls.
        /// </summary>
        public bool GetDSLModemList(out List<CDeviceInfo> modemList)
        {
            List<EngineDefinitions.DeviceInfo> modemListTemp;
            bool isSucceed = _deviceAPI.GetDSLModemList(out modemListTemp);
            modemList = isSucceed ? Translate2ClientContract.Convert(modemListTemp) : null;
            return isSucceed;
        }
        /// <summary>
        /// The count is an Int32 filled directly by the engine. Its value on failure is whatever
        /// the engine assigns.
        /// </summary>
        public bool GetAdapterCount(EnumMediaType mediaType, out Int32 nAdapterCount)
        {
            return _deviceAPI.GetAdapterCount(mediaType, out nAdapterCount);
        }
        /// <summary>
        /// Active Ethernet adapter query. It mirrors GetActiveWiFiAdapter: null on failure.
        /// </summary>
        public bool GetActiveEthernetAdapter(out CDeviceInfo activeAdapter)
        {
            EngineDefinitions.DeviceInfo activeAdapterTemp;
            bool isSucceed = _deviceAPI.GetActiveEthernetAdapter(out activeAdapterTemp);
            activeAdapter = isSucceed ? Translate2ClientContract.Convert(activeAdapterTemp) : null;
            return isSucceed;
        }
        public bool SetActiveEthernetAdapter(CDeviceInfo ethernetAdapter)
        {
            return _deviceAPI.SetActiveEthernetAdapter(Translate2EngineData.Convert(ethernetAdapter));
        }
        /// <summary>
        /// Only the device is translated; radioState is an enum and passes through as is.
        /// </summary>
        public bool SetRadioStatus(CDeviceInfo deviceInf, EnumRadioState radioState)
        {
            return _deviceAPI.SetRadioStatus(Translate2EngineData.Convert(deviceInf), radioState);
        }
        /// <summary>
        /// The engine writes radioState directly into the client's out parameter. Only the device
        /// argument is converted.
        /// </summary>
        public bool GetRadioStatus(CDeviceInfo deviceInf, out EnumRadioState radioState)
        {
            return _deviceAPI.GetRadioStatus(Translate2EngineData.Convert(deviceInf), out radioState);
        }
        /// <summary>
        /// Both software and hardware radio states come straight from the engine, with no
        /// translation.
        /// </summary>
        public bool GetRadioStateEx(out EnumRadioState currSWRadioState, out EnumRadioState currHWRadioState)
        {
            return _deviceAPI.GetRadioStateEx(out currSWRadioState,out currHWRadioState);
        }
        public EnumMBReturnCodes IsExRadioEnableCapable()
        {
            return _deviceAPI.IsExRadioEnableCapable();
        }
        public bool IsUserAPNEditAllowed()
        {
            return _deviceAPI.IsUserAPNEditAllowed();
        }
        /// <summary>
        /// Returns APN information for the current context. The out value stays null unless the
        /// engine succeeds and the result is converted.
        /// </summary>
        public bool GetApnInfo(out CApnInfo dApnInfo)
        {
            // C# requires an out parameter to be assigned on every path, and this null is what the
            // client sees on the false branch.
            dApnInfo = null;
            EngineDefinitions.ApnInfo tempInfo;
            if (_deviceAPI.GetApnInfo(out tempInfo))
            {
                dApnInfo = Translate2ClientContract.Convert(tempInfo);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Pass-through bool query with no translation.
        /// </summary>
        public bool IsProfileConfigEnabled()
        {
            return _deviceAPI.IsProfileConfigEnabled();
        }
        /// <summary>
        /// The file path goes to the engine unchanged, and the engine's EnumErrorCode is returned
        /// to the client as is.
        /// </summary>
        public EnumErrorCode ImportUserDefinedApnInfo(string importFilePath)
        {
            return _deviceAPI.ImportUserDefinedApnInfo(importFilePath);
        }
        public EnumErrorCode ExportUserDefinedApnInfo(string exportFilePath)
        {
            return _deviceAPI.ExportUserDefinedApnInfo(exportFilePath);
        }
        public bool IsMediaInitialized(EnumMediaType mediaType)
        {
            return _deviceAPI.IsMediaInitialized(mediaType);
        }
        public bool SetNextAdapter(EnumMediaType mediaType)
        {
            return _deviceAPI.SetNextAdapter(mediaType);
        }
        /// <summary>
        /// Unlike most queries here, there is no success flag. Whatever the engine returns is
        /// passed to the converter and then to the client.
        /// </summary>
        public CAdapterNetworkStatisticsEventArg GetAdapterNetworkStatistics()
        {
            var statisticsData = _deviceAPI.GetAdapterNetworkStatistics();

            return Translate2ClientContract.Convert(statisticsData);
        }
        /// <summary>
        /// Calls the GetApnInfo overload that takes a network number; otherwise it is identical to
        /// GetApnInfo, with null on failure.
        /// </summary>
        public bool GetApnInfoByNetworkNumber(string networkNumber, out CApnInfo dApnInfo)
        {
            dApnInfo = null;
            EngineDefinitions.ApnInfo tempInfo;
            if (_deviceAPI.GetApnInfo(networkNumber, out tempInfo))
            {
                dApnInfo = Translate2ClientContract.Convert(tempInfo);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// Same null-on-failure shape, using the engine's default APN lookup for the given network
        /// number.
        /// </summary>
        public bool GetDefaultApnInfo(string networkNumber, out CApnInfo dApnInfo)
        {
            dApnInfo = null;
            EngineDefinitions.ApnInfo tempInfo;

            if (_deviceAPI.GetDefaultApnInfo(networkNumber, out tempInfo))
            {
                dApnInfo = Translate2ClientContract.Convert(tempInfo);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// The client APN is converted to the engine type inline. The networkNumber string is
        /// passed unchanged.
        /// </summary>
        public bool SaveApnInfo(string networkNumber, CApnInfo apnInfo)
        {
            return _deviceAPI.SaveApnInfo(networkNumber, Translate2EngineData.Convert(apnInfo));
        }
        /// <summary>
        /// The engine returns a MobileBroadbandDeviceInfo rather than a DeviceInfo. The converter
        /// maps it to the same CDeviceInfo client type used by the adapter queries.
        /// </summary>
        public bool GetActiveMobileDataDeviceInfo(out CDeviceInfo mbDeviceInfo)
        {
            mbDeviceInfo = null;
            EngineDefinitions.MobileBroadbandDeviceInfo tempInfo;

            if (_deviceAPI.GetActiveMobileDataDeviceInfo(out tempInfo))
            {
                mbDeviceInfo = Translate2ClientContract.Convert(tempInfo);
                return true;
            }
            else
                return false;
        }
        /// <summary>
        /// The out value is assigned in both branches rather than up front, with the same result:
        /// converted data on success, null on failure.
        /// </summary>
        public bool GetMBDiagnosticsInfo(out CMBDiagnosticsInfo mbDiagnosticsInfo)
        {
            EngineDefinitions.MBDiagnosticsInfo diagInfo;
            if (_deviceAPI.GetMBDiagnosticsInfo(out diagInfo))
            {
                mbDiagnosticsInfo = Translate2ClientContract.Convert(diagInfo);
                return true;
            }
            else
            {
                mbDiagnosticsInfo = null;
                return false;
            }
        }
        /// <summary>
        /// The target device is translated; nothing is returned to the client.
        /// </summary>
        public void ResetAdapterNetworkStatistics(CDeviceInfo deviceInfo)
        {
            _deviceAPI.ResetAdapterNetworkStatistics(Translate2EngineData.Convert(deviceInfo));
        }
        /// <summary>
        /// Forwards the engine's answer directly. Because instances are per session, this reaches
        /// the DeviceUtility owned by the caller's session.
        /// </summary>
        public bool KeepAlive()
        {
            return _deviceAPI.KeepAlive();
        }
        #endregion

        #region SMS Functionality

        /// <summary>
        /// Every member of the class calls through this field. It is created once per instance,
        /// which under PerSession means one engine object per client session.
        /// </summary>
        private readonly DeviceUtility _deviceAPI = new DeviceUtility();
        private readonly IAppLog _log = new AppLog(string.Empty, true);

        public bool IsDeviceSMSCapable()
        {
            return _deviceAPI.IsDeviceSMSCapable();
        }
        public bool EnableSMSFeature()
        {
            return _deviceAPI.EnableSMSFeature();
        }
        public bool EnableMEPUnlockFeature()
        {
            return _deviceAPI.EnableMEPUnlockFeature();
        }
        /// <summary>
        /// Both capability flags are out parameters filled by the engine, with no return value or
        /// translation.
        /// </summary>
        public void GetSMSCapabilities(out bool mtCapable, out bool moCapable)
        {
            _deviceAPI.GetSMSCapabilities(out mtCapable, out moCapable);
        }
        /// <summary>
        /// The target number and message text go to the engine unchanged, and the bool result is
        /// returned as is.
        /// </summary>
        public bool SendSMS(string targetMobileNumber, string smsMessage)
        {
            return _deviceAPI.SendSMS(targetMobileNumber, smsMessage);
        }
        public void CancelSMSSend()
        {
            _deviceAPI.CancelSMSSend();
        }
        /// <summary>
        /// If translating the client SMS yields null, the short-circuiting &amp;&amp; returns false
        /// without calling the engine. Otherwise the engine's delete result is returned.
        /// </summary>
        public bool DeleteSMS(CSMSContent sms)
        {
            EngineDefinitions.SMSContent smsContent = Translate2EngineData.Convert(sms);
            return smsContent != null && _deviceAPI.DeleteSMS(smsContent);
        }
        /// <summary>
        /// The result is null when the engine returns null, and an empty list when the engine
        /// returns an empty list. Otherwise each converted message is included.
        /// </summary>
        public List<CSMSContent> ReadSMS(EnumSMSRetrieveType retrieveType)
        {
            List<CSMSContent> smsList = null;

            // retrieveType is forwarded unchanged to select which messages the engine returns.
            List<EngineDefinitions.SMSContent> smsListPrivate = _deviceAPI.ReadSMS(retrieveType);
            if (smsListPrivate != null)
            {
                // A new list is built rather than reusing the engine's list, because the element
                // types differ between engine and client.
                smsList = new List<CSMSContent>();

                foreach (EngineDefinitions.SMSContent tempSMS in smsListPrivate)
                {
                    CSMSContent clientSMS = Translate2ClientContract.Convert(tempSMS);
                    // Messages that convert to null are dropped. If the engine returns three
                    // messages and one fails to convert, the client receives two.
                    if (clientSMS != null)
                    {
                        smsList.Add(clientSMS);
                    }
                }
            }

            return smsList;
        }
        #endregion

        #region SIM Functionality

        /// <summary>
        /// Unlock the SIM locked device using the supplied SIM PIN.
        /// </summary>
        /// <param name="cookie">The prefered cookie information for this SIM operation</param>
        /// <param name="adapter">The device in which SIM will be used</param>
        /// <param name="pin">The personal identification number for the SIM on the device</param>
        /// <param name="PINState">indicates PIN state</param>
        /// <returns>TRUE if the PIN has been accepted</returns>
        public bool UnLockSIM(CCookieInfo cookie, CDeviceInfo adapter, string pin, ref EnumSIMState PINState)
        {
            // PINState goes to the engine by ref, which sets it.
            return _deviceAPI.UnLockSIM(Translate2EngineData.Convert(cookie), Translate2EngineData.Convert(adapter), pin, ref PINState);
        }
        /// <summary>
        /// Same pattern as UnLockSIM: cookie and adapter are translated, and the engine sets
        /// PINState.
        /// </summary>
        public bool UnLockMEP(CCookieInfo cookie, CDeviceInfo adapter, string pin, ref EnumSIMState PINState)
        {
            // The cookie and adapter are translated, and pin is passed unchanged. Being ref,
            // PINState carries the caller's value in and the engine's value back out.
            return _deviceAPI.UnLockMEP(Translate2EngineData.Convert(cookie), Translate2EngineData.Convert(adapter), pin, ref PINState);
        }
        /// <summary>
        /// PINState works as in the other unlock calls; the engine sets it.
        /// </summary>
        public bool UnLockMEPPUK(CCookieInfo cookie, CDeviceInfo adapter, string pin, ref EnumSIMState PINState)
        {
            // Same argument order and translation as UnLockMEP, with a different engine operation.
            return _deviceAPI.UnLockMEPPUK(Translate2EngineData.Convert(cookie), Translate2EngineData.Convert(adapter), pin, ref PINState);
        }
        /// <summary>
        /// Unlock the SIM locked device using the supplied PUK.
        /// </summary>
        /// <param name="cookie">The prefered cookie information for this SIM operation</param>
        /// <param name="adapter">The device in which SIM will be used</param>
        /// <param name="puk">The PIN unlock key, supplied by the operator</param>
        /// <param name="newpin">The new PIN to use for the SIM</param>
        /// <param name="PINState">The handle of PIN state</param>
        public bool UnPUKSIM(CCookieInfo cookie, CDeviceInfo adapter, string puk, string newpin, ref EnumSIMState PINState)
        {
            // puk comes before newpin, and both strings go to the engine unchanged in that order.
            return _deviceAPI.UnPUKSIM(Translate2EngineData.Convert(cookie), Translate2EngineData.Convert(adapter), puk, newpin, ref PINState);
        }
        /// <summary>
        /// Enable the SIM lock on the device.
        /// </summary>
        /// <param name="cookie">The prefered cookie information for this SIM operation</param>
        /// <param name="adapter">The device to enable the SIM lock upon</param>
        /// <param name="pin">The PIN associated with the SIM</param>
        /// <param name="PINState">The handle of PIN state</param>
        public bool EnableSIMLock(CCookieInfo cookie, CDeviceInfo adapter, string pin, ref EnumSIMState PINState)
        {
            // Like the other SIM operations, only the cookie and adapter are translated.
            return _deviceAPI.EnableSIMLock(Translate2EngineData.Convert(cookie), Translate2EngineData.Convert(adapter), pin, ref PINState);
        }
        /// <summary>
        /// Disable the SIM lock on the device.
        /// </summary>
        /// <param name="cookie">The prefered cookie information for this SIM operation</param>
        /// <param name="adapter">The device to disable the SIM lock upon</param>
        /// <param name="pin">The PIN associated with the SIM</param>
        /// <param name="PINState">The handle of PIN state</param>
        public bool DisableSIMLock(CCookieInfo cookie, CDeviceInfo adapter, string pin, ref EnumSIMState PINState)
        {
            // Same shape as EnableSIMLock, calling the engine's disable operation.
            return _deviceAPI.DisableSIMLock(Translate2EngineData.Convert(cookie), Translate2EngineData.Convert(adapter), pin, ref PINState);
        }
        /// <summary>
        /// Change the PIN associated with the SIM.
        /// </summary>
        /// <param name="cookie">The prefered cookie information for this SIM operation</param>
        /// <param name="adapter">The device to change the SIM PIN on</param>
        /// <param name="pin">The PIN associated with the SIM</param>
        /// <param name="newpin">The new PIN to use for the SIM</param>
        /// <param name="PINState">The handle of PIN state</param>
        public bool ChangeSIMPin(CCookieInfo cookie, CDeviceInfo adapter, string pin, string newpin, ref EnumSIMState PINState)
        {
            // The current pin comes before newpin. Swapping them would send the new value as the
            // current PIN.
            return _deviceAPI.ChangeSIMPin(Translate2EngineData.Convert(cookie), Translate2EngineData.Convert(adapter), pin, newpin, ref PINState);
        }
        /// <summary>
        /// The ref flag goes to the engine, which sets it.
        /// </summary>
        public bool GetDeviceUsesSIM(CCookieInfo cookie, CDeviceInfo adapter, ref bool deviceUsesSIM)
        {
            // Only the cookie and adapter are translated. The engine result is returned as is.
            return _deviceAPI.GetDeviceUsesSIM(Translate2EngineData.Convert(cookie), Translate2EngineData.Convert(adapter), ref deviceUsesSIM);
        }
        /// <summary>
        /// The engine sets LockEnabled and PINState before returning.
        /// </summary>
        public bool GetSIMStatus(CCookieInfo cookie, CDeviceInfo adapter, ref bool LockEnabled, ref EnumSIMState PINState)
        {
            // Two ref values, LockEnabled and PINState, are passed through to the engine in that
            // order.
            return _deviceAPI.GetSIMStatus(Translate2EngineData.Convert(cookie), Translate2EngineData.Convert(adapter), ref LockEnabled, ref PINState);
        }
        /// <summary>
        /// The engine assigns saveSIMPINAllowed.
        /// </summary>
        public bool GetSaveSIMPINAllowed(CCookieInfo cookie, CDeviceInfo adapter, ref bool saveSIMPINAllowed)
        {
            // The engine's bool return is separate from the saveSIMPINAllowed value it writes.
            return _deviceAPI.GetSaveSIMPINAllowed(Translate2EngineData.Convert(cookie), Translate2EngineData.Convert(adapter), ref saveSIMPINAllowed);
        }
        /// <summary>
        /// The engine assigns isSIMPINSaved.
        /// </summary>
        public bool GetIsSIMPINSaved(CCookieInfo cookie, CDeviceInfo adapter, ref bool isSIMPINSaved)
        {
            // The engine's bool return is separate from the isSIMPINSaved value it writes.
            return _deviceAPI.GetIsSIMPINSaved(Translate2EngineData.Convert(cookie), Translate2EngineData.Convert(adapter), ref isSIMPINSaved);
        }
        /// <summary>
        /// Here isSIMPINSaved is an input flag sent to the engine, unlike GetIsSIMPINSaved, where
        /// the same name is a ref value the engine fills.
        /// </summary>
        public bool SaveSIMPIN(CCookieInfo cookie, CDeviceInfo adapter, bool isSIMPINSaved, string pin)
        {
            return _deviceAPI.SaveSIMPIN(Translate2EngineData.Convert(cookie), Translate2EngineData.Convert(adapter), isSIMPINSaved, pin);
        }

        #endregion

        #region AMT-WCC 

        /// <summary>
        /// The methods in this group return the engine's EnumMBReturnCodes unchanged and translate
        /// nothing. The bearer list is filled directly by the engine.
        /// </summary>
        public EnumMBReturnCodes GetBearerList(out List<EnumBearerType> bearerList)
        {
            return _deviceAPI.GetBearerList(out bearerList);
        }
        /// <summary>
        /// The bearer type enum is forwarded as is.
        /// </summary>
        public EnumMBReturnCodes SetBearerType(EnumBearerType bearerType)
        {
            return _deviceAPI.SetBearerType( bearerType);
        }
        public EnumMBReturnCodes EnableBearerSelection()
        {
            return _deviceAPI.EnableBearerSelection();
        }
        /// <summary>
        /// The engine writes the stored bearer preference into the out parameter.
        /// </summary>
        public EnumMBReturnCodes GetUserPrefBearerSelection(out EnumBearerType bearerType)
        {
            return _deviceAPI.GetUserPrefBearerSelection(out bearerType);
        }
        /// <summary>
        /// Saves the preference through the engine and returns its code.
        /// </summary>
        public EnumMBReturnCodes SaveUserPrefBearerSelection(EnumBearerType bearerType)
        {
            return _deviceAPI.SaveUserPrefBearerSelection(bearerType);
        }
        /// <summary>
        /// The radio preference uses EnumRadioState, the same enum used by SetRadioStatus.
        /// </summary>
        public EnumMBReturnCodes GetUserPrefMBRadioSelection(out EnumRadioState mbRadioType)
        {
            return _deviceAPI.GetUserPrefMBRadioSelection(out mbRadioType);
        }
        public EnumMBReturnCodes SaveUserPrefMBRadioSelection(EnumRadioState mbRadioType)
        {
            return _deviceAPI.SaveUserPrefMBRadioSelection(mbRadioType);
        }
        public bool IsRoamingAllowed()
        {
            return _deviceAPI.IsRoamingAllowed();
        }
        /// <summary>
        /// Gives the roaming status of the current network. The next method looks it up for a given
        /// network number.
        /// </summary>
        public EnumMBReturnCodes GetCurrentMBNetworkRoamingStatus(out EnumMBNetworkRoamingType roamingStatus)
        {
            return _deviceAPI.GetCurrentMBNetworkRoamingStatus(out roamingStatus);
        }
        public EnumMBReturnCodes GetMBNetworkRoamingStatus(string networkNumber, out EnumMBNetworkRoamingType roamingStatus)
        {
            return _deviceAPI.GetMBNetworkRoamingStatus(networkNumber, out roamingStatus);
        }
        /// <summary>
        /// The scan mode and preferred network number are saved together.
        /// GetUserPrefMBNetworkScanMode returns the same pair.
        /// </summary>
        public EnumMBReturnCodes SaveUserPrefMBNetworkScanMode(EnumMBNetworkScanMode scanModePref, string prefNetworkNumber)
        {
            return _deviceAPI.SaveUserPrefMBNetworkScanMode(scanModePref, prefNetworkNumber);
        }
        /// <summary>
        /// Both out values are filled by the engine; the return code reports whether they are
        /// meaningful.
        /// </summary>
        public EnumMBReturnCodes GetUserPrefMBNetworkScanMode(out EnumMBNetworkScanMode scanModePref, out string prefNetworkNumber)
        {
            return _deviceAPI.GetUserPrefMBNetworkScanMode(out scanModePref, out prefNetworkNumber);
        }

        /// <summary>
        /// The engine supplies the list of allowed network scan types along with its return code.
        /// </summary>
        public EnumMBReturnCodes EnableMBNetworkModeSelection(out List<EnumMBNetworkScanType> allowedNetworks)
        {
            return _deviceAPI.EnableMBNetworkModeSelection(out allowedNetworks);
        }
        public EnumMBReturnCodes SetAutomaticNetworkMode()
        {
            return _deviceAPI.SetAutomaticNetworkMode();
        }
        /// <summary>
        /// The network number string selects the network and is passed unchanged.
        /// </summary>
        public EnumMBReturnCodes SetManualNetworkMode(string networkNumber)
        {
            return _deviceAPI.SetManualNetworkMode(networkNumber);
        }
        /// <summary>
        /// networkType chooses which scan results the engine returns. The list type is shared, so
        /// no conversion takes place.
        /// </summary>
        public EnumMBReturnCodes GetScannedMBNetworks(EnumMBNetworkScanType networkType, out List<MBNetworkScanInfo> mbNetworkList)
        {
            return _deviceAPI.GetScannedMBNetworks(networkType, out mbNetworkList);
        }
        /// <summary>
        /// The dictionary maps each band to a bearer type and is handed straight from the engine to
        /// the client.
        /// </summary>
        public EnumMBReturnCodes GetBandList(out Dictionary<EnumBandType, EnumBearerType> bandList)
        {
            return _deviceAPI.GetBandList(out bandList);
        }
        public EnumMBReturnCodes SetBandType(EnumBandType bandType)
        {
            return _deviceAPI.SetBandType(bandType);
        }
        public EnumMBReturnCodes EnableBandSelection()
        {
            return _deviceAPI.EnableBandSelection();
        }
        public EnumMBReturnCodes GetUserPrefBandSelection(out EnumBandType bandType)
        {
            return _deviceAPI.GetUserPrefBandSelection(out bandType);
        }
        /// <summary>
        /// Reports the band currently in use. By contrast, GetUserPrefBandSelection returns the
        /// saved preference.
        /// </summary>
        public EnumMBReturnCodes GetCurrentBand(out EnumBandType bandType)
        {
            return _deviceAPI.GetCurrentBand(out bandType);
        }
        /// <summary>
        /// Saves the band preference and returns the engine's code.
        /// </summary>
        public EnumMBReturnCodes SaveUserPrefBandSelection(EnumBandType bandType)
        {
            return _deviceAPI.SaveUserPrefBandSelection(bandType);
        }
        
        #region DSL Methods

        /// <summary>
        /// The service name string is filled directly by the engine.
        /// </summary>
        public bool GetDSLServiceName(out string serviceName)
        {
            return _deviceAPI.GetDSLServiceName(out serviceName);
        }
        public bool SetDSLServiceName(string serviceName)
        {
            return _deviceAPI.SetDSLServiceName(serviceName);
        }
        /// <summary>
        /// The client receives null on failure and a converted CDeviceInfo on success, matching the
        /// other active-adapter queries.
        /// </summary>
        public bool GetActiveDSLAdapter(out CDeviceInfo activeAdapter)
        {
            activeAdapter = null;

            EngineDefinitions.DeviceInfo activeAdapterTemp = new EngineDefinitions.DeviceInfo();
            if (_deviceAPI.GetActiveDSLAdapter(out activeAdapterTemp))
            {
                activeAdapter = Translate2ClientContract.Convert(activeAdapterTemp);
                return true;
            }
            return false;
        }
        /// <summary>
        /// The adapter is translated inline, and the engine's bool is returned unchanged.
        /// </summary>
        public bool SetActiveDSLAdapter(CDeviceInfo adapterInfo)
        {
            return _deviceAPI.SetActiveDSLAdapter(Translate2EngineData.Convert(adapterInfo));
        }
        #endregion


        #endregion

    }
}
