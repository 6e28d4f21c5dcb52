/*
 * Declares the WCF service contract that the SDK uses to talk to a device service. It covers
 * listing and choosing network adapters by media type, radio state, SIM lock and PIN handling, APN
 * records, SMS, preferences for bearer, band and network mode, DSL settings, and adapter
 * statistics. All operations are request-reply except four one-way calls, so most methods block
 * until the service answers. Data comes back through out or ref parameters or the return value.
 * Results take four forms: a bool, one of two error-code enums, the data itself, or nothing. A
 * broken channel shows up as an exception thrown by the call, not as a false or error-code result.
 */
namespace sydeTix.DeviceSDK {
    using System;

    /// <summary>
    /// Namespace sets the XML namespace of the message bodies. ConfigurationName is the name that a
    /// client endpoint's contract setting in configuration must carry for a channel to bind to this
    /// contract; it is the bare interface name, not a namespace-qualified one. Because the
    /// interface is internal, only code in this assembly can build a channel for it.
    /// </summary>
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://sydeTix.WCFDeviceService", ConfigurationName="IDeviceService")]
    internal interface IDeviceService {
        
        /// <summary>
        /// Each Action is the contract namespace followed by the interface name and the operation
        /// name, and each ReplyAction adds Response to it. WCF routes messages by these strings, so
        /// renaming a method leaves the action unchanged. It still renames the wrapper and
        /// parameter element names, which come from the method and parameter names, so both ends
        /// must change together. The adapter list rides in the reply next to the bool.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetAdapterList", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetAdapterListResponse")]
        bool GetAdapterList(out System.Collections.Generic.List<sydeTix.ClientDefinitions.CDeviceInfo> adapterList);
        
        /// <summary>
        /// The media type is sent in the request and narrows the result to one kind of adapter,
        /// where GetAdapterList takes no filter. Under WCF's default data contract serializer an
        /// enum value crosses the wire by member name, so a value that one side does not know fails
        /// to deserialize.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetAdaptersByMedia", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetAdaptersByMediaResponse")]
        bool GetAdaptersByMedia(sydeTix.Constants.EnumMediaType mediaType, out System.Collections.Generic.List<sydeTix.ClientDefinitions.CDeviceInfo> adapterList);
        
        /// <summary>
        /// Same reply shape as GetAdapterList, but the media kind is fixed by the operation, not
        /// passed in the way GetAdaptersByMedia takes it.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetWifiAdapterList", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetWifiAdapterListResponse")]
        bool GetWifiAdapterList(out System.Collections.Generic.List<sydeTix.ClientDefinitions.CDeviceInfo> wifiList);
        
        /// <summary>
        /// Ethernet counterpart of GetWifiAdapterList, with the list in the out parameter
        /// ethernetList.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetEthernetAdapterList", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetEthernetAdapterListResponse")]
        bool GetEthernetAdapterList(out System.Collections.Generic.List<sydeTix.ClientDefinitions.CDeviceInfo> ethernetList);
        
        /// <summary>
        /// Returns a single CDeviceInfo through out rather than a list. The out value is read from
        /// the reply, so the caller sees it only after the call completes.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetActiveWiFiAdapter", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetActiveWiFiAdapterResponse")]
        bool GetActiveWiFiAdapter(out sydeTix.ClientDefinitions.CDeviceInfo activeAdapter);
        
        /// <summary>
        /// The adapter is serialized into the request by value, so any change the service makes to
        /// it never reaches the caller's object. Only the bool comes back.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/SetActiveWiFiAdapter", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/SetActiveWiFiAdapterResponse")]
        bool SetActiveWiFiAdapter(sydeTix.ClientDefinitions.CDeviceInfo wifiAdapter);
        
        /// <summary>
        /// There is no getter with a matching name; the active mobile-data device is read through
        /// GetActiveMobileDataDeviceInfo further down.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/SetActiveMobileDataAdapter", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/SetActiveMobileDataAdapterResponse")]
        bool SetActiveMobileDataAdapter(sydeTix.ClientDefinitions.CDeviceInfo mbAdapter);
        
        /// <summary>
        /// Ethernet counterpart of GetActiveWiFiAdapter, returning the adapter through out.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetActiveEthernetAdapter", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetActiveEthernetAdapterResponse")]
        bool GetActiveEthernetAdapter(out sydeTix.ClientDefinitions.CDeviceInfo activeAdapter);
        
        /// <summary>
        /// As with SetActiveWiFiAdapter, the adapter goes one way only and the caller gets back
        /// just the bool.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/SetActiveEthernetAdapter", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/SetActiveEthernetAdapterResponse")]
        bool SetActiveEthernetAdapter(sydeTix.ClientDefinitions.CDeviceInfo ethernetAdapter);
        
        /// <summary>
        /// Returns device descriptions in the same CDeviceInfo shape that the adapter lists use.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetSupportedDeviceList", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetSupportedDeviceListResponse")]
        bool GetSupportedDeviceList(out System.Collections.Generic.List<sydeTix.ClientDefinitions.CDeviceInfo> devList);
        
        /// <summary>
        /// Returns EnumMediaType values rather than devices. These are the same kind of value that
        /// GetAdaptersByMedia, GetAdapterCount, IsMediaInitialized and SetNextAdapter take as
        /// input.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetSupportedMediaList", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetSupportedMediaListResponse")]
        bool GetSupportedMediaList(out System.Collections.Generic.List<sydeTix.Constants.EnumMediaType> supportedMediaList);
        
        /// <summary>
        /// Both modem-list operations name their out parameter modemList. The name becomes the
        /// reply element name, so it must match the service side.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetModemList", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetModemListResponse")]
        bool GetModemList(out System.Collections.Generic.List<sydeTix.ClientDefinitions.CDeviceInfo> modemList);
        
        /// <summary>
        /// Same reply shape as GetModemList, under its own action.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetDSLModemList", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetDSLModemListResponse")]
        bool GetDSLModemList(out System.Collections.Generic.List<sydeTix.ClientDefinitions.CDeviceInfo> modemList);
        
        /// <summary>
        /// The count for one media type comes back through out int, while the bool reports the call
        /// result. Renaming nAdapterCount changes the reply element name.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetAdapterCount", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetAdapterCountResponse")]
        bool GetAdapterCount(sydeTix.Constants.EnumMediaType mediaType, out int nAdapterCount);
        
        /// <summary>
        /// Takes nothing and returns bool, so a normal return proves the channel made a full round
        /// trip. A dead channel throws instead of returning false.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/KeepAlive", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/KeepAliveResponse")]
        bool KeepAlive();
        
        /// <summary>
        /// Here the bool is the answer for the given media type, not a success flag.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/IsMediaInitialized", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/IsMediaInitializedResponse")]
        bool IsMediaInitialized(sydeTix.Constants.EnumMediaType mediaType);
        
        /// <summary>
        /// IsOneWay means the service sends no reply. The call returns once the request is handed
        /// to the transport, any failure inside the service is not reported back, and WCF requires
        /// the method to stay void with no out or ref parameters. SIM state visible to the caller
        /// comes only from request-reply operations such as GetSIMStatus.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://sydeTix.WCFDeviceService/IDeviceService/CheckSIMStatus")]
        void CheckSIMStatus();
        
        /// <summary>
        /// One-way like CheckSIMStatus, so nothing comes back. Radio state has to be read through
        /// GetRadioStatus or GetRadioStateEx.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://sydeTix.WCFDeviceService/IDeviceService/CheckMBRadioStatus")]
        void CheckMBRadioStatus();
        
        /// <summary>
        /// Sets the state of the radio on the named device. The device object goes into the request
        /// by value and only the bool is returned.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/SetRadioStatus", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/SetRadioStatusResponse")]
        bool SetRadioStatus(sydeTix.ClientDefinitions.CDeviceInfo deviceInf, sydeTix.Constants.EnumRadioState radioState);
        
        /// <summary>
        /// Per-device mirror of SetRadioStatus that returns the state through out. GetRadioStateEx
        /// takes no device and splits the state into software and hardware values.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetRadioStatus", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetRadioStatusResponse")]
        bool GetRadioStatus(sydeTix.ClientDefinitions.CDeviceInfo deviceInf, out sydeTix.Constants.EnumRadioState radioState);
        
        /// <summary>
        /// The bool is the permission answer itself, since the operation takes no arguments.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/IsUserAPNEditAllowed", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/IsUserAPNEditAllowedResponse")]
        bool IsUserAPNEditAllowed();
        
        /// <summary>
        /// Takes no network number, unlike GetApnInfoByNetworkNumber and GetDefaultApnInfo below.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetApnInfo", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetApnInfoResponse")]
        bool GetApnInfo(out sydeTix.ClientDefinitions.CApnInfo dApnInfo);
        
        /// <summary>
        /// Returns EnumErrorCode instead of a bool, so the cause of a failure reaches the caller.
        /// The path is only text in the message, and the process that handles it resolves it.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/ImportUserDefinedApnInfo", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/ImportUserDefinedApnInfoResponse")]
        sydeTix.Constants.EnumErrorCode ImportUserDefinedApnInfo(string importFilePath);
        
        /// <summary>
        /// Mirror of ImportUserDefinedApnInfo, with the same error-code result and the same note
        /// about how the path is resolved.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/ExportUserDefinedApnInfo", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/ExportUserDefinedApnInfoResponse")]
        sydeTix.Constants.EnumErrorCode ExportUserDefinedApnInfo(string exportFilePath);
        
        /// <summary>
        /// Looks up the APN record for one network number. The number is sent as a string exactly
        /// as the caller gives it.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetApnInfoByNetworkNumber", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetApnInfoByNetworkNumberResponse")]
        bool GetApnInfoByNetworkNumber(string networkNumber, out sydeTix.ClientDefinitions.CApnInfo apnInfo);
        
        /// <summary>
        /// Same signature as GetApnInfoByNetworkNumber except for the out parameter's name, which
        /// makes its reply element name differ.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetDefaultApnInfo", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetDefaultApnInfoResponse")]
        bool GetDefaultApnInfo(string networkNumber, out sydeTix.ClientDefinitions.CApnInfo dApnInfo);
        
        /// <summary>
        /// Stores the record under the given network number. The caller's CApnInfo is serialized by
        /// value and only the bool returns.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/SaveApnInfo", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/SaveApnInfoResponse")]
        bool SaveApnInfo(string networkNumber, sydeTix.ClientDefinitions.CApnInfo apnInfo);
        
        /// <summary>
        /// Reads back the device that SetActiveMobileDataAdapter sets, through out.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetActiveMobileDataDeviceInfo", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetActiveMobileDataDeviceInfoResponse")]
        bool GetActiveMobileDataDeviceInfo(out sydeTix.ClientDefinitions.CDeviceInfo mbDeviceInfo);
        
        /// <summary>
        /// Diagnostics come back as one CMBDiagnosticsInfo through out, with the bool beside it.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetMBDiagnosticsInfo", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetMBDiagnosticsInfoResponse")]
        bool GetMBDiagnosticsInfo(out sydeTix.ClientDefinitions.CMBDiagnosticsInfo mbDiagnosticsInfo);
        
        /// <summary>
        /// One-way, so the caller cannot tell whether the reset took effect.
        /// GetAdapterNetworkStatistics takes no device, so there is no per-device read to check
        /// against.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://sydeTix.WCFDeviceService/IDeviceService/ResetAdapterNetworkStatistics")]
        void ResetAdapterNetworkStatistics(sydeTix.ClientDefinitions.CDeviceInfo deviceInfo);
        
        /// <summary>
        /// Each SIM operation from here through SaveSIMPIN takes a CCookieInfo and the target
        /// adapter. The ref PINState is sent in the request and overwritten by the value in the
        /// reply, so the caller's variable holds the state the service reports after the call.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/UnLockSIM", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/UnLockSIMResponse")]
        bool UnLockSIM(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, string pin, ref sydeTix.Constants.EnumSIMState PINState);
        
        /// <summary>
        /// Same shape as UnLockSIM, with its own action, and the same ref PINState behavior.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/UnLockMEP", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/UnLockMEPResponse")]
        bool UnLockMEP(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, string pin, ref sydeTix.Constants.EnumSIMState PINState);
        
        /// <summary>
        /// Takes its code in a parameter named pin, while UnPUKSIM takes separate puk and newpin
        /// strings.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/UnLockMEPPUK", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/UnLockMEPPUKResponse")]
        bool UnLockMEPPUK(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, string pin, ref sydeTix.Constants.EnumSIMState PINState);
        
        /// <summary>
        /// Sends two strings, the puk and the new pin, in that order. As elsewhere, PINState is
        /// replaced by the reply value.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/UnPUKSIM", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/UnPUKSIMResponse")]
        bool UnPUKSIM(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, string puk, string newpin, ref sydeTix.Constants.EnumSIMState PINState);
        
        /// <summary>
        /// Takes the current pin, and its ref PINState follows the same round trip as the unlock
        /// calls.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/EnableSIMLock", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/EnableSIMLockResponse")]
        bool EnableSIMLock(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, string pin, ref sydeTix.Constants.EnumSIMState PINState);
        
        /// <summary>
        /// Counterpart of EnableSIMLock, with an identical parameter list.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/DisableSIMLock", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/DisableSIMLockResponse")]
        bool DisableSIMLock(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, string pin, ref sydeTix.Constants.EnumSIMState PINState);
        
        /// <summary>
        /// Takes the current pin and the new one. Swapping the two arguments compiles fine because
        /// both are strings.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/ChangeSIMPin", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/ChangeSIMPinResponse")]
        bool ChangeSIMPin(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, string pin, string newpin, ref sydeTix.Constants.EnumSIMState PINState);
        
        /// <summary>
        /// Uses ref rather than out, so C# requires the caller to initialize deviceUsesSIM. That
        /// starting value is sent to the service and then replaced by the one in the reply.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetDeviceUsesSIM", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetDeviceUsesSIMResponse")]
        bool GetDeviceUsesSIM(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, ref bool deviceUsesSIM);
        
        /// <summary>
        /// Two ref values come back: whether the lock is enabled, and the current PINState. Both
        /// must be initialized before the call.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetSIMStatus", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetSIMStatusResponse")]
        bool GetSIMStatus(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, ref bool LockEnabled, ref sydeTix.Constants.EnumSIMState PINState);
        
        /// <summary>
        /// The answer travels in the ref bool, while the return value reports the call itself.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetSaveSIMPINAllowed", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetSaveSIMPINAllowedResponse")]
        bool GetSaveSIMPINAllowed(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, ref bool saveSIMPINAllowed);
        
        /// <summary>
        /// Read side of SaveSIMPIN's isSIMPINSaved flag, returned through ref.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetIsSIMPINSaved", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetIsSIMPINSavedResponse")]
        bool GetIsSIMPINSaved(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, ref bool isSIMPINSaved);
        
        /// <summary>
        /// Here isSIMPINSaved is an input, sent with the pin, and nothing but the bool comes back.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/SaveSIMPIN", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/SaveSIMPINResponse")]
        bool SaveSIMPIN(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, bool isSIMPINSaved, string pin);
        
        /// <summary>
        /// Names the device to eject by a CDeviceInfo sent by value, and returns bool.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/EjectDevice", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/EjectDeviceResponse")]
        bool EjectDevice(sydeTix.ClientDefinitions.CDeviceInfo deviceInfo);
        
        /// <summary>
        /// One-way and without a reply, so this call gives no completion signal. Lists read right
        /// afterward through GetAdapterList or similar calls may or may not reflect the refresh.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(IsOneWay=true, Action="http://sydeTix.WCFDeviceService/IDeviceService/RefreshAvailableAdapters")]
        void RefreshAvailableAdapters();
        
        /// <summary>
        /// Takes no device, so the answer is not tied to any adapter that the caller names.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/IsDeviceSMSCapable", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/IsDeviceSMSCapableResponse")]
        bool IsDeviceSMSCapable();
        
        /// <summary>
        /// Returns only a bool, with no detail about why enabling failed.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/EnableSMSFeature", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/EnableSMSFeatureResponse")]
        bool EnableSMSFeature();
        
        /// <summary>
        /// Same shape as EnableSMSFeature, for the MEP unlock feature.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/EnableMEPUnlockFeature", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/EnableMEPUnlockFeatureResponse")]
        bool EnableMEPUnlockFeature();
        
        /// <summary>
        /// Void but not one-way. The caller still waits for a reply, and that reply carries the two
        /// out flags.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetSMSCapabilities", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetSMSCapabilitiesResponse")]
        void GetSMSCapabilities(out bool mtCapable, out bool moCapable);
        
        /// <summary>
        /// The number and the text are sent as plain strings. Because this call is synchronous, it
        /// holds the calling thread until the service replies.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/SendSMS", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/SendSMSResponse")]
        bool SendSMS(string targetMobileNumber, string smsMessage);
        
        /// <summary>
        /// Request-reply with no result. Since SendSMS blocks its caller, a cancel that overlaps a
        /// pending send has to come from another thread.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/CancelSMSSend", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/CancelSMSSendResponse")]
        void CancelSMSSend();
        
        /// <summary>
        /// Takes a whole CSMSContent by value, the same type that ReadSMS returns.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/DeleteSMS", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/DeleteSMSResponse")]
        bool DeleteSMS(sydeTix.ClientDefinitions.CSMSContent sms);
        
        /// <summary>
        /// Returns the list directly with no success flag. The EnumSMSRetrieveType argument selects
        /// which messages are read.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/ReadSMS", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/ReadSMSResponse")]
        System.Collections.Generic.List<sydeTix.ClientDefinitions.CSMSContent> ReadSMS(sydeTix.Constants.EnumSMSRetrieveType type);
        
        /// <summary>
        /// The mobile-broadband operations from here on mostly return EnumMBReturnCodes, and any
        /// data comes through out parameters.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetBearerList", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetBearerListResponse")]
        sydeTix.Constants.EnumMBReturnCodes GetBearerList(out System.Collections.Generic.List<sydeTix.Constants.EnumBearerType> bearerList);
        
        /// <summary>
        /// Takes one EnumBearerType, the kind of value that GetBearerList returns.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/SetBearerType", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/SetBearerTypeResponse")]
        sydeTix.Constants.EnumMBReturnCodes SetBearerType(sydeTix.Constants.EnumBearerType bearerType);
        
        /// <summary>
        /// Has no parameters. The outcome is in the returned EnumMBReturnCodes value.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/EnableBearerSelection", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/EnableBearerSelectionResponse")]
        sydeTix.Constants.EnumMBReturnCodes EnableBearerSelection();
        
        /// <summary>
        /// Reads the stored preference, which SaveUserPrefBearerSelection writes, through out.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetUserPrefBearerSelection", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetUserPrefBearerSelectionResponse")]
        sydeTix.Constants.EnumMBReturnCodes GetUserPrefBearerSelection(out sydeTix.Constants.EnumBearerType bearerType);
        
        /// <summary>
        /// Write side of GetUserPrefBearerSelection.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/SaveUserPrefBearerSelection", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/SaveUserPrefBearerSelectionResponse")]
        sydeTix.Constants.EnumMBReturnCodes SaveUserPrefBearerSelection(sydeTix.Constants.EnumBearerType bearerType);
        
        /// <summary>
        /// Reads the radio preference as an EnumRadioState, the same enum that SetRadioStatus uses.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetUserPrefMBRadioSelection", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetUserPrefMBRadioSelectionResponse")]
        sydeTix.Constants.EnumMBReturnCodes GetUserPrefMBRadioSelection(out sydeTix.Constants.EnumRadioState mbRadioType);
        
        /// <summary>
        /// Write side of GetUserPrefMBRadioSelection.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/SaveUserPrefMBRadioSelection", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/SaveUserPrefMBRadioSelectionResponse")]
        sydeTix.Constants.EnumMBReturnCodes SaveUserPrefMBRadioSelection(sydeTix.Constants.EnumRadioState mbRadioType);
        
        /// <summary>
        /// The bool is the answer itself, as with the other Is... operations that return bool.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/IsRoamingAllowed", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/IsRoamingAllowedResponse")]
        bool IsRoamingAllowed();
        
        /// <summary>
        /// Reports the roaming status of the current network, while GetMBNetworkRoamingStatus asks
        /// about a given network number.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetCurrentMBNetworkRoamingStatus", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetCurrentMBNetworkRoamingStatusResponse")]
        sydeTix.Constants.EnumMBReturnCodes GetCurrentMBNetworkRoamingStatus(out sydeTix.Constants.EnumMBNetworkRoamingType roamingStatus);
        
        /// <summary>
        /// Same out type as GetCurrentMBNetworkRoamingStatus, but the network is named by number in
        /// the request.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetMBNetworkRoamingStatus", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetMBNetworkRoamingStatusResponse")]
        sydeTix.Constants.EnumMBReturnCodes GetMBNetworkRoamingStatus(string networkNumber, out sydeTix.Constants.EnumMBNetworkRoamingType roamingStatus);
        
        /// <summary>
        /// Takes no network, whereas SetManualNetworkMode must be given a network number.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/SetAutomaticNetworkMode", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/SetAutomaticNetworkModeResponse")]
        sydeTix.Constants.EnumMBReturnCodes SetAutomaticNetworkMode();
        
        /// <summary>
        /// The network number string selects which network to use in manual mode.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/SetManualNetworkMode", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/SetManualNetworkModeResponse")]
        sydeTix.Constants.EnumMBReturnCodes SetManualNetworkMode(string networkNumber);
        
        /// <summary>
        /// Scan results come back as a list of MBNetworkScanInfo structs, filtered by the
        /// EnumMBNetworkScanType sent in.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetScannedMBNetworks", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetScannedMBNetworksResponse")]
        sydeTix.Constants.EnumMBReturnCodes GetScannedMBNetworks(sydeTix.Constants.EnumMBNetworkScanType networkType, out System.Collections.Generic.List<sydeTix.BasicStructs.MBNetworkScanInfo> mbNetworkList);
        
        /// <summary>
        /// Returns software and hardware radio states as two separate out values, with a bool for
        /// the call result.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetRadioStateEx", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetRadioStateExResponse")]
        bool GetRadioStateEx(out sydeTix.Constants.EnumRadioState currSWRadioState, out sydeTix.Constants.EnumRadioState currHWRadioState);
        
        /// <summary>
        /// Despite its Is... name, this returns EnumMBReturnCodes rather than bool, so the
        /// capability answer is carried in the code.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/IsExRadioEnableCapable", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/IsExRadioEnableCapableResponse")]
        sydeTix.Constants.EnumMBReturnCodes IsExRadioEnableCapable();
        
        /// <summary>
        /// The bool is the answer, as it is for IsRoamingAllowed.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/IsProfileConfigEnabled", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/IsProfileConfigEnabledResponse")]
        bool IsProfileConfigEnabled();
        
        /// <summary>
        /// The out list holds EnumMBNetworkScanType values, the type that GetScannedMBNetworks
        /// takes as its filter.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/EnableMBNetworkModeSelection", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/EnableMBNetworkModeSelectionResponse")]
        sydeTix.Constants.EnumMBReturnCodes EnableMBNetworkModeSelection(out System.Collections.Generic.List<sydeTix.Constants.EnumMBNetworkScanType> allowedNetworks);
        
        /// <summary>
        /// Returns two outs together: the scan mode preference and a preferred network number
        /// string.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetUserPrefMBNetworkScanMode", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetUserPrefMBNetworkScanModeResponse")]
        sydeTix.Constants.EnumMBReturnCodes GetUserPrefMBNetworkScanMode(out sydeTix.Constants.EnumMBNetworkScanMode scanModePref, out string prefNetworkNumber);
        
        /// <summary>
        /// Write side of GetUserPrefMBNetworkScanMode, taking the same two values as inputs.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/SaveUserPrefMBNetworkScanMode", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/SaveUserPrefMBNetworkScanModeResponse")]
        sydeTix.Constants.EnumMBReturnCodes SaveUserPrefMBNetworkScanMode(sydeTix.Constants.EnumMBNetworkScanMode scanModePref, string prefNetworkNumber);
        
        /// <summary>
        /// The out dictionary maps each band to one bearer type, and its keys are unique, so a band
        /// cannot list two bearers. The data contract serializer sends it as a sequence of
        /// key/value pairs.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetBandList", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetBandListResponse")]
        sydeTix.Constants.EnumMBReturnCodes GetBandList(out System.Collections.Generic.Dictionary<sydeTix.Constants.EnumBandType, sydeTix.Constants.EnumBearerType> bandList);
        
        /// <summary>
        /// Takes one EnumBandType, which matches the keys of GetBandList.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/SetBandType", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/SetBandTypeResponse")]
        sydeTix.Constants.EnumMBReturnCodes SetBandType(sydeTix.Constants.EnumBandType bandType);
        
        /// <summary>
        /// Has no parameters, and the outcome is in the returned code.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/EnableBandSelection", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/EnableBandSelectionResponse")]
        sydeTix.Constants.EnumMBReturnCodes EnableBandSelection();
        
        /// <summary>
        /// Returns the stored band preference, which can differ from the band that GetCurrentBand
        /// reports.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetUserPrefBandSelection", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetUserPrefBandSelectionResponse")]
        sydeTix.Constants.EnumMBReturnCodes GetUserPrefBandSelection(out sydeTix.Constants.EnumBandType bandType);
        
        /// <summary>
        /// Reads the band currently in use through out, as opposed to the saved preference.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetCurrentBand", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetCurrentBandResponse")]
        sydeTix.Constants.EnumMBReturnCodes GetCurrentBand(out sydeTix.Constants.EnumBandType bandType);
        
        /// <summary>
        /// Write side of GetUserPrefBandSelection.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/SaveUserPrefBandSelection", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/SaveUserPrefBandSelectionResponse")]
        sydeTix.Constants.EnumMBReturnCodes SaveUserPrefBandSelection(sydeTix.Constants.EnumBandType bandType);
        
        /// <summary>
        /// Returns the name as an out string, with the bool beside it.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetDSLServiceName", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetDSLServiceNameResponse")]
        bool GetDSLServiceName(out string serviceName);
        
        /// <summary>
        /// Sends the name as a plain string and gets back only a bool.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/SetDSLServiceName", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/SetDSLServiceNameResponse")]
        bool SetDSLServiceName(string serviceName);
        
        /// <summary>
        /// DSL counterpart of GetActiveWiFiAdapter.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetActiveDSLAdapter", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetActiveDSLAdapterResponse")]
        bool GetActiveDSLAdapter(out sydeTix.ClientDefinitions.CDeviceInfo activeAdapter);
        
        /// <summary>
        /// DSL counterpart of SetActiveWiFiAdapter. The adapter goes into the request by value.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/SetActiveDSLAdapter", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/SetActiveDSLAdapterResponse")]
        bool SetActiveDSLAdapter(sydeTix.ClientDefinitions.CDeviceInfo activeAdapter);
        
        /// <summary>
        /// Takes only a media type and names no adapter, so the service decides which adapter is
        /// next.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/SetNextAdapter", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/SetNextAdapterResponse")]
        bool SetNextAdapter(sydeTix.Constants.EnumMediaType mediaType);
        
        /// <summary>
        /// Returns the statistics object directly, with no success flag and no device parameter, so
        /// the caller cannot choose which adapter the figures describe.
        /// </summary>
        [System.ServiceModel.OperationContractAttribute(Action="http://sydeTix.WCFDeviceService/IDeviceService/GetAdapterNetworkStatistics", ReplyAction="http://sydeTix.WCFDeviceService/IDeviceService/GetAdapterNetworkStatisticsResponse")]
        sydeTix.ClientDefinitions.CAdapterNetworkStatisticsEventArg GetAdapterNetworkStatistics();
    }
}
