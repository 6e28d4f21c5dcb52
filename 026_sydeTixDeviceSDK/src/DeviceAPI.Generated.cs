/*
 * Wraps a remote device service in a typed client. Each public method passes its arguments
 * unchanged to the channel that ClientBase opens for the IDeviceService contract and returns
 * whatever that channel returns, with no checks, caching or conversion of its own. Callers choose
 * an endpoint through one of the constructors and then call methods in any order the service
 * accepts. The only state shared between calls is the channel and channel factory held by the base
 * class. Results come back as a bool or enum status, as out parameters filled from the reply, or
 * as ref parameters that carry a value to the service and back.
 */
namespace sydeTix.DeviceSDK
{
    /// <summary>
    /// DebuggerStepThrough makes the debugger step over these one-line forwarders rather than into
    /// them, so a failure shows at the call site or inside the channel. The class both derives from
    /// ClientBase and implements the contract itself, so every member below has to match an
    /// operation of IDeviceService with the same signature.
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough()]
    internal class DeviceServiceClient : System.ServiceModel.ClientBase<sydeTix.DeviceSDK.IDeviceService>, sydeTix.DeviceSDK.IDeviceService
    {
        
        /// <summary>
        /// Takes the endpoint for IDeviceService from application configuration. ClientBase fails
        /// here when configuration does not hold exactly one endpoint for the contract.
        /// </summary>
        public DeviceServiceClient()
        {
        }
        
        /// <summary>
        /// Picks one named endpoint element from configuration, so several endpoints for the same
        /// contract can coexist.
        /// </summary>
        public DeviceServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName)
        {
        }
        
        /// <summary>
        /// Takes the binding and behaviours from the named configuration entry but replaces its
        /// address with remoteAddress, a URI string that is parsed into an EndpointAddress.
        /// </summary>
        public DeviceServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        /// <summary>
        /// Same as the string overload, but the caller supplies a ready EndpointAddress, which can
        /// also carry identity or headers.
        /// </summary>
        public DeviceServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress)
        {
        }
        
        /// <summary>
        /// Needs no configuration at all, because both the binding and the address are supplied in
        /// code.
        /// </summary>
        public DeviceServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        /// <summary>
        /// The service fills adapterList, and the bool is the service's own success flag. Transport
        /// and service faults arrive as exceptions from the channel, not as false. The first use of
        /// base.Channel creates and opens the channel; after that, the endpoint and credentials of
        /// this client can no longer be changed. A faulted channel leaves this instance unusable,
        /// so a new client has to be built.
        /// </summary>
        public bool GetAdapterList(out System.Collections.Generic.List<sydeTix.ClientDefinitions.CDeviceInfo> adapterList)
        {
            return base.Channel.GetAdapterList(out adapterList);
        }
        
        /// <summary>
        /// mediaType is sent unchanged; any narrowing of the list happens on the service side, not
        /// in this class.
        /// </summary>
        public bool GetAdaptersByMedia(sydeTix.Constants.EnumMediaType mediaType, out System.Collections.Generic.List<sydeTix.ClientDefinitions.CDeviceInfo> adapterList)
        {
            return base.Channel.GetAdaptersByMedia(mediaType, out adapterList);
        }
        
        public bool GetWifiAdapterList(out System.Collections.Generic.List<sydeTix.ClientDefinitions.CDeviceInfo> wifiList)
        {
            return base.Channel.GetWifiAdapterList(out wifiList);
        }
        
        public bool GetEthernetAdapterList(out System.Collections.Generic.List<sydeTix.ClientDefinitions.CDeviceInfo> ethernetList)
        {
            return base.Channel.GetEthernetAdapterList(out ethernetList);
        }
        
        /// <summary>
        /// This class inspects neither the flag nor activeAdapter, so callers should check the
        /// returned bool before relying on the out value.
        /// </summary>
        public bool GetActiveEthernetAdapter(out sydeTix.ClientDefinitions.CDeviceInfo activeAdapter)
        {
            return base.Channel.GetActiveEthernetAdapter(out activeAdapter);
        }
        
        public bool GetActiveWiFiAdapter(out sydeTix.ClientDefinitions.CDeviceInfo activeAdapter)
        {
            return base.Channel.GetActiveWiFiAdapter(out activeAdapter);
        }
        
        /// <summary>
        /// The CDeviceInfo argument is serialized into the request, so changes the service makes to
        /// its copy never reach the caller's object.
        /// </summary>
        public bool SetActiveWiFiAdapter(sydeTix.ClientDefinitions.CDeviceInfo wifiAdapter)
        {
            return base.Channel.SetActiveWiFiAdapter(wifiAdapter);
        }
        
        public bool SetActiveMobileDataAdapter(sydeTix.ClientDefinitions.CDeviceInfo mbAdapter)
        {
            return base.Channel.SetActiveMobileDataAdapter(mbAdapter);
        }
        
        public bool SetActiveEthernetAdapter(sydeTix.ClientDefinitions.CDeviceInfo ethernetAdapter)
        {
            return base.Channel.SetActiveEthernetAdapter(ethernetAdapter);
        }
        
        public bool GetSupportedDeviceList(out System.Collections.Generic.List<sydeTix.ClientDefinitions.CDeviceInfo> devList)
        {
            return base.Channel.GetSupportedDeviceList(out devList);
        }

        /// <summary>
        /// Unlike the other list getters, this one returns media type enum values rather than
        /// device descriptions.
        /// </summary>
        public bool GetSupportedMediaList(out System.Collections.Generic.List<sydeTix.Constants.EnumMediaType> supportedMediaList)
        {
            return base.Channel.GetSupportedMediaList(out supportedMediaList);
        }

        public bool GetModemList(out System.Collections.Generic.List<sydeTix.ClientDefinitions.CDeviceInfo> modemList)
        {
            return base.Channel.GetModemList(out modemList);
        }

        public bool GetDSLModemList(out System.Collections.Generic.List<sydeTix.ClientDefinitions.CDeviceInfo> modemList)
        {
            return base.Channel.GetDSLModemList(out modemList);
        }

        /// <summary>
        /// nAdapterCount comes only from the reply; this wrapper never counts a list itself.
        /// </summary>
        public bool GetAdapterCount(sydeTix.Constants.EnumMediaType mediaType, out int nAdapterCount)
        {
            return base.Channel.GetAdapterCount(mediaType, out nAdapterCount);
        }
        
        public bool SetRadioStatus(sydeTix.ClientDefinitions.CDeviceInfo deviceInf, sydeTix.Constants.EnumRadioState radioState)
        {
            return base.Channel.SetRadioStatus(deviceInf, radioState);
        }
        
        /// <summary>
        /// radioState is an out value taken from the reply. The matching setter above sends the
        /// same enum the other way.
        /// </summary>
        public bool GetRadioStatus(sydeTix.ClientDefinitions.CDeviceInfo deviceInf, out sydeTix.Constants.EnumRadioState radioState)
        {
            return base.Channel.GetRadioStatus(deviceInf, out radioState);
        }
        
        public bool GetApnInfo(out sydeTix.ClientDefinitions.CApnInfo dApnInfo)
        {
            return base.Channel.GetApnInfo(out dApnInfo);
        }
        
        /// <summary>
        /// networkNumber is passed as a plain string with no format check on this side.
        /// </summary>
        public bool GetApnInfoByNetworkNumber(string networkNumber, out sydeTix.ClientDefinitions.CApnInfo apnInfo)
        {
            return base.Channel.GetApnInfoByNetworkNumber(networkNumber, out apnInfo);
        }
        
        public bool IsUserAPNEditAllowed()
        {
            return base.Channel.IsUserAPNEditAllowed();
        }
        
        public bool GetDefaultApnInfo(string networkNumber, out sydeTix.ClientDefinitions.CApnInfo dApnInfo)
        {
            return base.Channel.GetDefaultApnInfo(networkNumber, out dApnInfo);
        }
        
        /// <summary>
        /// Sends both the key string and the CApnInfo in one request; whether the save succeeded is
        /// known only from the returned bool.
        /// </summary>
        public bool SaveApnInfo(string networkNumber, sydeTix.ClientDefinitions.CApnInfo apnInfo)
        {
            return base.Channel.SaveApnInfo(networkNumber, apnInfo);
        }
        
        public bool GetActiveMobileDataDeviceInfo(out sydeTix.ClientDefinitions.CDeviceInfo mbDeviceInfo)
        {
            return base.Channel.GetActiveMobileDataDeviceInfo(out mbDeviceInfo);
        }
        
        public bool GetMBDiagnosticsInfo(out sydeTix.ClientDefinitions.CMBDiagnosticsInfo mbDiagnosticsInfo)
        {
            return base.Channel.GetMBDiagnosticsInfo(out mbDiagnosticsInfo);
        }
        
        /// <summary>
        /// Returns void, so the caller gets no status back; any failure the channel reports shows
        /// only as an exception.
        /// </summary>
        public void ResetAdapterNetworkStatistics(sydeTix.ClientDefinitions.CDeviceInfo deviceInfo)
        {
            base.Channel.ResetAdapterNetworkStatistics(deviceInfo);
        }
        
        public bool IsMediaInitialized(sydeTix.Constants.EnumMediaType mediaType)
        {
            return base.Channel.IsMediaInitialized(mediaType);
        }

        public bool IsProfileConfigEnabled()
        {
            return base.Channel.IsProfileConfigEnabled();
        }
        
        /// <summary>
        /// Returns an EnumErrorCode rather than a bool. The file path is sent as a string, and this
        /// class neither validates nor opens it.
        /// </summary>
        public sydeTix.Constants.EnumErrorCode ImportUserDefinedApnInfo(string importFilePath)
        {
            return base.Channel.ImportUserDefinedApnInfo(importFilePath);
        }
        
        public sydeTix.Constants.EnumErrorCode ExportUserDefinedApnInfo(string exportFilePath)
        {
            return base.Channel.ExportUserDefinedApnInfo(exportFilePath);
        }
        
        /// <summary>
        /// Passes straight through like every other member. Because it uses the same channel, an
        /// exception from it signals the same faults as any other call.
        /// </summary>
        public bool KeepAlive()
        {
            return base.Channel.KeepAlive();
        }
        
        /// <summary>
        /// These three void calls return nothing to the caller, so their effect can only be seen
        /// through later queries.
        /// </summary>
        public void CheckSIMStatus()
        {
            base.Channel.CheckSIMStatus();
        }
        
        public void CheckMBRadioStatus()
        {
            base.Channel.CheckMBRadioStatus();
        }
        
        public void RefreshAvailableAdapters()
        {
            base.Channel.RefreshAvailableAdapters();
        }
        
        /// <summary>
        /// Sends a copy of deviceInfo and reports the service's bool; nothing is removed from any
        /// local state here.
        /// </summary>
        public bool EjectDevice(sydeTix.ClientDefinitions.CDeviceInfo deviceInfo)
        {
            return base.Channel.EjectDevice(deviceInfo);
        }
        
        public bool SetNextAdapter(sydeTix.Constants.EnumMediaType mediaType)
        {
            return base.Channel.SetNextAdapter(mediaType);
        }
        
        /// <summary>
        /// Takes no arguments and returns the statistics object directly instead of through an out
        /// parameter with a status flag.
        /// </summary>
        public sydeTix.ClientDefinitions.CAdapterNetworkStatisticsEventArg GetAdapterNetworkStatistics()
        {
            return base.Channel.GetAdapterNetworkStatistics();
        }
        
        public bool IsDeviceSMSCapable()
        {
            return base.Channel.IsDeviceSMSCapable();
        }
        
        public bool EnableSMSFeature()
        {
            return base.Channel.EnableSMSFeature();
        }
        
        public bool EnableMEPUnlockFeature()
        {
            return base.Channel.EnableMEPUnlockFeature();
        }
        
        /// <summary>
        /// Both flags come back as out values; the call returns no success flag, so they are the
        /// only result.
        /// </summary>
        public void GetSMSCapabilities(out bool mtCapable, out bool moCapable)
        {
            base.Channel.GetSMSCapabilities(out mtCapable, out moCapable);
        }
        
        /// <summary>
        /// The target number and message text are both sent as given, with no length or format
        /// check in this class.
        /// </summary>
        public bool SendSMS(string targetMobileNumber, string smsMessage)
        {
            return base.Channel.SendSMS(targetMobileNumber, smsMessage);
        }
        
        public void CancelSMSSend()
        {
            base.Channel.CancelSMSSend();
        }
        
        public bool DeleteSMS(sydeTix.ClientDefinitions.CSMSContent sms)
        {
            return base.Channel.DeleteSMS(sms);
        }
        
        /// <summary>
        /// Returns the list directly, so an empty or missing result is the only signal the caller
        /// gets.
        /// </summary>
        public System.Collections.Generic.List<sydeTix.ClientDefinitions.CSMSContent> ReadSMS(sydeTix.Constants.EnumSMSRetrieveType retrieveType)
        {
            return base.Channel.ReadSMS(retrieveType);
        }
        
        /// <summary>
        /// PINState is a ref parameter. C# requires it to be assigned before the call. Its current
        /// value travels with the request and is replaced by the value in the reply. The pin string
        /// is sent as given.
        /// </summary>
        public bool UnLockSIM(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, string pin, ref sydeTix.Constants.EnumSIMState PINState)
        {
            return base.Channel.UnLockSIM(cookie, adapter, pin, ref PINState);
        }
        
        public bool UnLockMEP(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, string pin, ref sydeTix.Constants.EnumSIMState PINState)
        {
            return base.Channel.UnLockMEP(cookie, adapter, pin, ref PINState);
        }
        
        public bool UnLockMEPPUK(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, string pin, ref sydeTix.Constants.EnumSIMState PINState)
        {
            return base.Channel.UnLockMEPPUK(cookie, adapter, pin, ref PINState);
        }
        
        /// <summary>
        /// Takes both a puk and a newpin string. Like the other SIM calls, it also sends the cookie
        /// and adapter and updates PINState from the reply.
        /// </summary>
        public bool UnPUKSIM(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, string puk, string newpin, ref sydeTix.Constants.EnumSIMState PINState)
        {
            return base.Channel.UnPUKSIM(cookie, adapter, puk, newpin, ref PINState);
        }
        
        public bool EnableSIMLock(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, string pin, ref sydeTix.Constants.EnumSIMState PINState)
        {
            return base.Channel.EnableSIMLock(cookie, adapter, pin, ref PINState);
        }
        
        public bool DisableSIMLock(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, string pin, ref sydeTix.Constants.EnumSIMState PINState)
        {
            return base.Channel.DisableSIMLock(cookie, adapter, pin, ref PINState);
        }
        
        /// <summary>
        /// Both the old and new pin strings go out in the same request; nothing here compares them.
        /// </summary>
        public bool ChangeSIMPin(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, string pin, string newpin, ref sydeTix.Constants.EnumSIMState PINState)
        {
            return base.Channel.ChangeSIMPin(cookie, adapter, pin, newpin, ref PINState);
        }
        
        /// <summary>
        /// deviceUsesSIM is ref rather than out, so it must hold a value before the call even
        /// though the reply overwrites it.
        /// </summary>
        public bool GetDeviceUsesSIM(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, ref bool deviceUsesSIM)
        {
            return base.Channel.GetDeviceUsesSIM(cookie, adapter, ref deviceUsesSIM);
        }
        
        /// <summary>
        /// Two ref parameters, LockEnabled and PINState, are both sent and then replaced from the
        /// reply in one round trip.
        /// </summary>
        public bool GetSIMStatus(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, ref bool LockEnabled, ref sydeTix.Constants.EnumSIMState PINState)
        {
            return base.Channel.GetSIMStatus(cookie, adapter, ref LockEnabled, ref PINState);
        }
        
        public bool GetSaveSIMPINAllowed(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, ref bool saveSIMPINAllowed)
        {
            return base.Channel.GetSaveSIMPINAllowed(cookie,adapter,ref saveSIMPINAllowed);
        }
        
        public bool GetIsSIMPINSaved(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, ref bool isSIMPINSaved)
        {
            return base.Channel.GetIsSIMPINSaved(cookie, adapter, ref isSIMPINSaved);
        }

        /// <summary>
        /// isSIMPINSaved is passed by value here, unlike the ref flag in GetIsSIMPINSaved, so the
        /// service's view of it never comes back to the caller.
        /// </summary>
        public bool SaveSIMPIN(sydeTix.ClientDefinitions.CCookieInfo cookie, sydeTix.ClientDefinitions.CDeviceInfo adapter, bool isSIMPINSaved, string pin)
        {
            return base.Channel.SaveSIMPIN(cookie, adapter, isSIMPINSaved, pin);
        }

        /// <summary>
        /// From this member on, most calls report through EnumMBReturnCodes instead of a bool, and
        /// callers must compare against that enum rather than test for true.
        /// </summary>
        public sydeTix.Constants.EnumMBReturnCodes GetBearerList(out System.Collections.Generic.List<sydeTix.Constants.EnumBearerType> bearerList)
        {
            return base.Channel.GetBearerList(out bearerList);
        }

        public sydeTix.Constants.EnumMBReturnCodes SetBearerType(sydeTix.Constants.EnumBearerType bearerType)
        {
            return base.Channel.SetBearerType(bearerType);
        }

        public sydeTix.Constants.EnumMBReturnCodes EnableBearerSelection()
        {
            return base.Channel.EnableBearerSelection();
        }

        public sydeTix.Constants.EnumMBReturnCodes GetUserPrefBearerSelection(out sydeTix.Constants.EnumBearerType bearerType)
        {
            return base.Channel.GetUserPrefBearerSelection(out bearerType);
        }

        public sydeTix.Constants.EnumMBReturnCodes SaveUserPrefBearerSelection(sydeTix.Constants.EnumBearerType bearerType)
        {
            return base.Channel.SaveUserPrefBearerSelection(bearerType);
        }

        public sydeTix.Constants.EnumMBReturnCodes GetUserPrefMBRadioSelection(out sydeTix.Constants.EnumRadioState mbRadioType)
        {
            return base.Channel.GetUserPrefMBRadioSelection(out mbRadioType);
        }

        public sydeTix.Constants.EnumMBReturnCodes SaveUserPrefMBRadioSelection(sydeTix.Constants.EnumRadioState mbRadioType)
        {
            return base.Channel.SaveUserPrefMBRadioSelection(mbRadioType);
        }

        /// <summary>
        /// The dictionary is built on the service side and deserialized into a new instance for the
        /// caller, keyed by EnumBandType.
        /// </summary>
        public sydeTix.Constants.EnumMBReturnCodes GetBandList(out System.Collections.Generic.Dictionary<sydeTix.Constants.EnumBandType,sydeTix.Constants.EnumBearerType> bandList)
        {
            return base.Channel.GetBandList(out bandList);
        }

        public sydeTix.Constants.EnumMBReturnCodes SetBandType(sydeTix.Constants.EnumBandType bandType)
        {
            return base.Channel.SetBandType(bandType);
        }

        public sydeTix.Constants.EnumMBReturnCodes EnableBandSelection()
        {
            return base.Channel.EnableBandSelection();
        }

        public sydeTix.Constants.EnumMBReturnCodes GetUserPrefBandSelection(out sydeTix.Constants.EnumBandType bandType)
        {
            return base.Channel.GetUserPrefBandSelection(out bandType);
        }

        /// <summary>
        /// The current band is read from the reply. The stored preference has its own getter just
        /// above, so the two values can differ.
        /// </summary>
        public sydeTix.Constants.EnumMBReturnCodes GetCurrentBand(out sydeTix.Constants.EnumBandType bandType)
        {
            return base.Channel.GetCurrentBand(out bandType);
        }

        public sydeTix.Constants.EnumMBReturnCodes SaveUserPrefBandSelection(sydeTix.Constants.EnumBandType bandType)
        {
            return base.Channel.SaveUserPrefBandSelection(bandType);
        }

        public sydeTix.Constants.EnumMBReturnCodes EnableMBNetworkModeSelection(out System.Collections.Generic.List<sydeTix.Constants.EnumMBNetworkScanType> allowedNetworks)
        {
            return base.Channel.EnableMBNetworkModeSelection(out allowedNetworks);
        }

        /// <summary>
        /// Both the scan mode and the preferred network number come back as out values in one
        /// reply.
        /// </summary>
        public sydeTix.Constants.EnumMBReturnCodes GetUserPrefMBNetworkScanMode(out sydeTix.Constants.EnumMBNetworkScanMode scanModePref, out string prefNetworkNumber)
        {
            return base.Channel.GetUserPrefMBNetworkScanMode(out scanModePref,out prefNetworkNumber);
        }

        public sydeTix.Constants.EnumMBReturnCodes SaveUserPrefMBNetworkScanMode(sydeTix.Constants.EnumMBNetworkScanMode scanModePref, string prefNetworkNumber)
        {
            return base.Channel.SaveUserPrefMBNetworkScanMode(scanModePref, prefNetworkNumber);
        }

        public sydeTix.Constants.EnumMBReturnCodes GetCurrentMBNetworkRoamingStatus(out sydeTix.Constants.EnumMBNetworkRoamingType roamingStatus)
        {
            return base.Channel.GetCurrentMBNetworkRoamingStatus(out roamingStatus);
        }

        /// <summary>
        /// Same as GetCurrentMBNetworkRoamingStatus, but for the network named by networkNumber.
        /// </summary>
        public sydeTix.Constants.EnumMBReturnCodes GetMBNetworkRoamingStatus(string networkNumber, out sydeTix.Constants.EnumMBNetworkRoamingType roamingStatus)
        {
            return base.Channel.GetMBNetworkRoamingStatus(networkNumber, out roamingStatus);
        }

        /// <summary>
        /// Returns a plain bool, unlike the enum-coded network calls around it.
        /// </summary>
        public bool IsRoamingAllowed()
        {
            return base.Channel.IsRoamingAllowed();
        }

        public sydeTix.Constants.EnumMBReturnCodes SetAutomaticNetworkMode()
        {
            return base.Channel.SetAutomaticNetworkMode();
        }
        
        /// <summary>
        /// networkNumber is sent unchecked; its effect is known only from the returned code.
        /// </summary>
        public sydeTix.Constants.EnumMBReturnCodes SetManualNetworkMode(string networkNumber)
        {
            return base.Channel.SetManualNetworkMode(networkNumber);
        }
        
        /// <summary>
        /// networkType is sent to the service, and mbNetworkList is filled from the reply.
        /// </summary>
        public sydeTix.Constants.EnumMBReturnCodes GetScannedMBNetworks(sydeTix.Constants.EnumMBNetworkScanType networkType, out System.Collections.Generic.List<sydeTix.BasicStructs.MBNetworkScanInfo> mbNetworkList)
        {
            return base.Channel.GetScannedMBNetworks(networkType, out mbNetworkList);
        }

        /// <summary>
        /// Two separate radio states come back as out values in one reply, alongside the bool.
        /// </summary>
        public bool GetRadioStateEx(out sydeTix.Constants.EnumRadioState currSWRadioState, out sydeTix.Constants.EnumRadioState currHWRadioState)
        {
            return base.Channel.GetRadioStateEx(out currSWRadioState, out currHWRadioState);
        }

        /// <summary>
        /// Despite the Is prefix, this returns an EnumMBReturnCodes value rather than a bool.
        /// </summary>
        public sydeTix.Constants.EnumMBReturnCodes IsExRadioEnableCapable()
        {
            return base.Channel.IsExRadioEnableCapable();
        }

        /// <summary>
        /// serviceName is taken from the reply. SetDSLServiceName below sends a value the other
        /// way.
        /// </summary>
        public bool GetDSLServiceName(out string serviceName)
        {
            return base.Channel.GetDSLServiceName(out serviceName);
        }

        public bool SetDSLServiceName(string serviceName)
        {
            return base.Channel.SetDSLServiceName(serviceName);
        }

        public bool GetActiveDSLAdapter(out sydeTix.ClientDefinitions.CDeviceInfo activeAdapter)
        {
            return base.Channel.GetActiveDSLAdapter(out activeAdapter);
        }

        /// <summary>
        /// Like the other adapter setters, this sends a serialized copy of the CDeviceInfo and
        /// returns the service's bool unchanged.
        /// </summary>
        public bool SetActiveDSLAdapter(sydeTix.ClientDefinitions.CDeviceInfo activeAdapter)
        {
            return base.Channel.SetActiveDSLAdapter(activeAdapter);
        }
    }
}
