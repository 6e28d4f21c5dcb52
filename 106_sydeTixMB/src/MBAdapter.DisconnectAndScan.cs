/*
 * Handles mobile broadband teardown, connection-state queries, network mode selection and network
 * scanning by calling the ManagedTWWAWrapper device API. The cached _connectionStatus is read by
 * IsConnected and written by IsMBConnected, Disconnect, CancelConnect and FireDisconnectEvent. The
 * disconnect paths also report the new state through SendConnectionEvent and dispatched adapter
 * events. Device calls and the shared _availableNetworkList are guarded by locking
 * _currentTwwaDeviceInUse. RefreshAvailableNetworkList records only the network the device is
 * attached to and dispatches MBNetworksAvailableEvent. GetScannedMBNetworks runs a blocking manual
 * scan on a helper thread, then walks the device's network list, filtering and translating the
 * names. _canScan is cleared while a mode change or manual scan runs and is set back afterwards.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Serialization;
using System.Xml.XPath;

using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.ManagedTWWA;
using sydeTix.MB.Events;
using sydeTix.NetworkStructs;
using sydeTix.TroubleshootLogger;
using sydeTix.AdapterCommon;


namespace sydeTix.MB
{
    public partial class MBAdapter : GenericAdapter, IMBAdapter, IScan, IRadioControl
    {
        /// <summary>
        /// Copies the APN database entry for networkNumber into conf, along with the user name and
        /// password to use. The user name comes from the subscriber number, from the caller, or
        /// from the entry itself. If the entry wants user-entered credentials and the caller passed
        /// null for them, MBConnectionNeedExtraInfoException reports every missing item at once, so
        /// the caller can ask for them and call again. By then the APN, dial, DNS and
        /// authentication fields of conf have already been written, but UserName and Password have
        /// not.
        /// </summary>
        private void FillupGsmMBAccessEntryWithAPN(string networkNumber, string username_by_user, string password_by_user, ref MBAccessEntry conf)
        {
            ApnNetworkEntryStruct apnEntry;
            try
            {
                // An unknown network surfaces as ApnNetworkNotFoundException. Only that type is
                // caught, so any other lookup failure reaches the caller.
                apnEntry = MBHelper.Instance.QueryApnNetwork(networkNumber);
            }
            catch (ApnNetworkNotFoundException)
            {
                _log.Info(string.Format("renneVio: Network {0} was not found in APN, use default", networkNumber));
                // Returning here leaves every field of conf, credentials included, at whatever the
                // caller set before the call.
                return;
            }

            // Both flags are gathered before anything is thrown, so one exception can name the
            // user name and the password together.
            bool needUserName = false;
            bool needPassword = false;
            string userName = "";

            if (apnEntry.APN != null || string.IsNullOrEmpty(apnEntry.APN))
            {
                conf.AccessPointName = apnEntry.APN;
                conf.DialNumber = apnEntry.DialString;
                conf.QOSLevel = apnEntry.QOS;
                conf.DNSAddress = null;
                // The DNS array is built when at least one server is non-null and not
                // IPAddress.Any; otherwise DNSAddress stays null. Example: DNS1 null and DNS2 set
                // gives a two-element array whose first slot is null, because both slots are
                // copied as they are.
                if ((apnEntry.DNS1 != null && !apnEntry.DNS1.Equals(IPAddress.Any)) ||
                    (apnEntry.DNS2 != null && !apnEntry.DNS2.Equals(IPAddress.Any)))
                {
                    conf.DNSAddress = new IPAddress[2];
                    conf.DNSAddress[0] = apnEntry.DNS1;
                    conf.DNSAddress[1] = apnEntry.DNS2;
                }
                conf.Domain = apnEntry.Domain;
                conf.IpAddress = apnEntry.IPAddress;
                conf.AuthenticationType = apnEntry.AuthenticationType;
                conf.PDPTypeSetting = apnEntry.PDPTypeSetting;
                conf.UseSydeTixCredentials = apnEntry.UseSydeTixCredentials;

                // Subscriber-number user names come from the device, user-entered names from the
                // caller, and every other type uses the name stored in the APN entry.
                switch (apnEntry.UserNameType)
                {
                    case ApnUserNameType.USE_SUBSCRIBER_NUM:
                        userName = QuerySubscriberNumber();
                        break;
                    case ApnUserNameType.USER_TO_ENTER_USERNAME:
                        // Only null counts as not supplied. An empty string from the caller is
                        // accepted as the user name.
                        if (username_by_user == null)
                        {
                            needUserName = true;
                        }
                        else
                        {
                            userName = username_by_user;
                        }
                        break;
                    default:
                        userName = apnEntry.UserName;
                        break;
                }
            }

            string password = "";
            // The password choice runs after the APN block and uses the same rule: null from the
            // caller marks the password as missing when the entry asks the user for it.
            switch (apnEntry.PasswordType)
            {
                case ApnPasswordType.USER_TO_ENTER_PASSWORD:
                    if (password_by_user == null)
                    {
                        needPassword = true;
                    }
                    else
                    {
                        password = password_by_user;
                    }
                    break;
                default:
                    password = apnEntry.Password;
                    break;
            }

            // Throwing here, before the assignments below, keeps conf.UserName and conf.Password
            // unchanged when any credential is still missing.
            if (needPassword || needUserName)
            {
                throw new MBConnectionNeedExtraInfoException(needUserName, needPassword);
            }

            conf.UserName = userName;
            conf.Password = password;
        }

        /// <summary>
        /// Reads only the cached status and never calls the device. DISCONNECTING, CONNECTING or
        /// any state other than CONNECTED gives false. Use IsMBConnected to refresh the cache from
        /// the device.
        /// </summary>
        public bool IsConnected()
        {
            if (_connectionStatus == ConnectionStatusEnum.CONNECTED)
            {
                _log.Verbose("renneVio: IsConnected: TRUE from Cache data");
                return true;
            }
            _log.Info("renneVio: IsConnected: FALSE from Cache data");
            return false;
        }

        /// <summary>
        /// Asks the device whether it is connected, retrying while it reports busy, and turns the
        /// answer plus the cached status into a boolean. Only a definite CONNECTED or NOT_CONNECTED
        /// reply rewrites _connectionStatus. Busy, timeout and generic failure replies keep a
        /// cached CONNECTED state and return true, except for a timeout when the device is no
        /// longer present.
        /// </summary>
        public bool IsMBConnected()
        {
            bool connected = false;
            lock (_currentTwwaDeviceInUse)
            {
                try
                {
                    TwwaReasonCodeEnum reason = TwwaReasonCodeEnum.TWWAERR_FAIL;
                    // At most three calls are made. Each busy reply is followed by a 20 ms sleep,
                    // so three busy replies cost about 60 ms and leave reason at
                    // TWWAERR_DEVICE_BUSY for the checks below.
                    for (int retry = 0; retry < 3; retry++)
                    {
                        reason = ManagedTWWAWrapper.Connected();
                        if (reason != TwwaReasonCodeEnum.TWWAERR_DEVICE_BUSY)
                        {
                            break;
                        }
                        _log.Info("renneVio: TWWA_Connected() returned TWWAERR_DEVICE_BUSY, waiting for 20 milisecond to retry");
                        Thread.Sleep(20);
                    }

                    // This is the only branch that sets the cache to CONNECTED. It lets a
                    // device-confirmed connection be recorded even if the cached state was
                    // something else.
                    if (reason == TwwaReasonCodeEnum.TWWAERR_CONNECTED)
                    {
                        _connectionStatus = ConnectionStatusEnum.CONNECTED;
                        connected = true;
                    }
                    else if (_connectionStatus == ConnectionStatusEnum.CONNECTED && reason == TwwaReasonCodeEnum.TWWAERR_DEVICE_BUSY)
                    {
                        _log.Info("renneVio: TWWA_Connected() returned TWWAERR_DEVICE_BUSY previous state is CONNECTED hence IsMBConnected returning true");
                        connected = true;
                    }
                    else if (_connectionStatus == ConnectionStatusEnum.CONNECTED && reason == TwwaReasonCodeEnum.TWWAERR_FAIL_TIMEOUT)
                    {
                        // After a timeout, device presence decides: if the device is gone, the
                        // answer is false even though the cache still says CONNECTED and is left
                        // as it is.
                        if (IsCurrentDevicePresent(_currentTwwaDeviceInUse))
                        {
                            _log.Info("renneVio: TWWA_Connected() returned TWWAERR_FAIL_TIMEOUT previous state is CONNECTED hence IsMBConnected returning true");
                            connected = true;
                        }
                        else
                        {
                            _log.Info("renneVio: TWWA_Connected() returned TWWAERR_FAIL_TIMEOUT and IsCurrentDevicePresent return false hence returning false");
                            connected = false;
                        }
                    }
                    else if (_connectionStatus == ConnectionStatusEnum.CONNECTED && reason == TwwaReasonCodeEnum.TWWAERR_FAIL)
                    {
                        _log.Info("renneVio: TWWA_Connected() returned TWWAERR_FAIL previous state is CONNECTED hence IsMBConnected returning true");
                        connected = true;
                    }
                    else if (reason == TwwaReasonCodeEnum.TWWAERR_NOT_CONNECTED)
                    {
                        // A definite not-connected reply brings the cache back to DISCONNECTED. No
                        // event is sent from here, unlike in Disconnect.
                        _connectionStatus = ConnectionStatusEnum.DISCONNECTED;
                        connected = false;
                    }
                    else
                    {
                        connected = false;
                    }
                }
                catch (Exception ex)
                {
                    _log.Info("renneVio: Exception in method Connected {0}", new object[] { ex });
                }
            }
            _log.Info("renneVio: IsMBConnected returned: {0}", new object[] { connected });
            return connected;
        }

        /// <summary>
        /// If the cache says connected, the normal Disconnect runs and its exception is swallowed.
        /// Otherwise any connect or device query in progress is aborted and the state steps from
        /// DISCONNECTING to DISCONNECTED with an event for each step. In both paths network
        /// sniffing is re-enabled and scanning allowed again.
        /// </summary>
        public void CancelConnect()
        {
            if (IsConnected())
            {
                try
                {
                    Disconnect();
                }
                catch (Exception ex)
                {
                    _log.Info("renneVio: Disconnecting Ignore Exception {0}", new object[] { ex });
                }
                _log.Info("renneVio: Disconnecting");
            }
            else
            {
                // Listeners get DISCONNECTING before the device cancel calls and DISCONNECTED
                // after them. The disconnected adapter event is dispatched last.
                _connectionStatus = ConnectionStatusEnum.DISCONNECTING;
                SendConnectionEvent(_connectionStatus);
                ManagedTWWAWrapper.CancelConnect();
                ManagedTWWAWrapper.CancelDeviceQuery();
                _log.Info("renneVio: Connection Cancelling");
                _connectionStatus = ConnectionStatusEnum.DISCONNECTED;
                SendConnectionEvent(_connectionStatus);
                MobilityEngineEventDispatcher.DispatchEvent(new _MBAdapterDisconnectedEvent());
            }
            EnableNetworkSniff();
            _canScan = true;
        }

        /// <summary>
        /// The finally block sets DISCONNECTED, sends the events, re-enables sniffing and sets
        /// _canScan on every path. This includes the early return when the cache is not connected
        /// and a failed device disconnect. A failure still propagates as MBException after the
        /// finally has run, and all of it happens under the device lock.
        /// </summary>
        public void Disconnect()
        {
            lock (_currentTwwaDeviceInUse)
            {
                _log.Info("renneVio: Disconnecting device {0}", new object[] { _adapterDeviceInfo.FriendlyName });
                try
                {
                    if (!IsConnected())
                    {
                        _log.Info("renneVio: The device {0} is not connected", new object[] { _adapterDeviceInfo.FriendlyName });
                        return;
                    }

                    // The transmit and receive totals are captured before teardown, while
                    // ConnectionStat still describes the session that is ending.
                    _sqmBytesTransmitted = ConnectionStat.TxTotal;
                    sqmBytesReceived = ConnectionStat.RxTotal;
                    _connectionStatus = ConnectionStatusEnum.DISCONNECTING;
                    SendConnectionEvent(_connectionStatus);
                    MobilityEngineEventDispatcher.DispatchEvent(new _MBAdapterDisconnectingEvent());

                    try
                    {
                        // The connection poll thread is signalled to stop before the device
                        // disconnect, so polling does not run against a link that is going away.
                        if (_connPollExit != null)
                        {
                            _connPollExit.Set();
                        }
                        TwwaReasonCodeEnum reason = ManagedTWWAWrapper.Disconnect();
                        // TWWAERR_NOT_CONNECTED counts as success because the device is already in
                        // the target state.
                        if (reason != TwwaReasonCodeEnum.TWWA_SUCCESS && reason != TwwaReasonCodeEnum.TWWAERR_NOT_CONNECTED)
                        {
                            throw new MBException(reason);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The catch also takes the MBException thrown just above and wraps it
                        // again. Callers therefore always see DISCONNECT_FAILED, carrying the
                        // inner exception's message.
                        throw new MBException(MBReasonCodeEnum.DISCONNECT_FAILED, ex.Message);
                    }
                }
                finally
                {
                    _connectionStatus = ConnectionStatusEnum.DISCONNECTED;
                    SendConnectionEvent(_connectionStatus);
                    MobilityEngineEventDispatcher.DispatchEvent(new _MBAdapterDisconnectedEvent());
                    EnableNetworkSniff();
                    _canScan = true;
                }
            }
        }

        /// <summary>
        /// Only updates the cached state and notifies listeners. The device is not contacted, so
        /// this suits cases where the link is already known to be down.
        /// </summary>
        public void FireDisconnectEvent()
        {
            _connectionStatus = ConnectionStatusEnum.DISCONNECTED;
            SendConnectionEvent(_connectionStatus);
            MobilityEngineEventDispatcher.DispatchEvent(new _MBAdapterDisconnectedEvent());
        }

        /// <summary>
        /// Returns a new MBDeviceInfo built from the adapter's device info on each call.
        /// </summary>
        public MBDeviceInfo GetDeviceInfo()
        {
            return new MBDeviceInfo(_adapterDeviceInfo);
        }

        /// <summary>
        /// Only DCHSPA_PLUS and HSPA_PLUS get hand-written display text with the plus sign. Every
        /// other value falls back to its enum member name.
        /// </summary>
        public string NetworkTypeEnumToString(NetworkTypeEnum value)
        {
            string text;
            switch (value)
            {
                case NetworkTypeEnum.DCHSPA_PLUS:
                    text = "DC-HSPA+";
                    break;
                case NetworkTypeEnum.HSPA_PLUS:
                    text = "HSPA+";
                    break;
                default:
                    text = value.ToString();
                    break;
            }
            return text;
        }

        /// <summary>
        /// Fills dst from one device network record. The name is chosen in this order of
        /// precedence: translated name, APN entry name, device-reported name, then the network type
        /// name. Signal values, device identity, connection state and roaming status come from the
        /// adapter's cached fields, not from src, so the same values are applied to every network
        /// built in one pass.
        /// </summary>
        private void BuildMBNetwork(TwwaNetworkInfoStruct src, int signalLength, NetworkTypeEnum netType, MBNetwork dst)
        {
            dst.IsCurrentNetwork = src.bCurrent;
            dst.NetworkAbbrevName = src.szAbbrevName ?? string.Empty;
            dst.NetworkNumber = src.szNetworkNumber ?? string.Empty;
            // An empty device name falls back to the network type's enum name, which means
            // dst.NetworkName is never empty going into the lookups below.
            dst.NetworkName = string.IsNullOrEmpty(src.szName) ? netType.ToString() : src.szName;

            // For non-CDMA devices the APN database is consulted by network number. If the number
            // is not found, the device name is kept and dst.APN is not assigned.
            if (!IsCDMAFamily)
            {
                try
                {
                    ApnNetworkEntryStruct apnEntry = MBHelper.Instance.QueryApnNetwork(dst.NetworkNumber);
                    if (!string.IsNullOrEmpty(apnEntry.NetworkName))
                    {
                        dst.NetworkName = apnEntry.NetworkName;
                    }
                    dst.APN = apnEntry.APN;

                    // The display parameters use empty strings rather than null for the number,
                    // name and APN, so translation always receives non-null fields.
                    ApnNetworkDisplayParams displayParams = new ApnNetworkDisplayParams();
                    displayParams.IsCDMA = false;
                    displayParams.NetNumber = string.Empty;
                    if (!string.IsNullOrEmpty(dst.NetworkNumber))
                    {
                        displayParams.NetNumber = dst.NetworkNumber;
                    }
                    displayParams.NetworkName = string.Empty;
                    if (!string.IsNullOrEmpty(dst.NetworkName))
                    {
                        displayParams.NetworkName = dst.NetworkName;
                    }
                    // The bearer text goes through NetworkTypeEnumToString here, giving forms such
                    // as "HSPA+". The CDMA branch passes the raw enum name instead.
                    displayParams.BearerType = NetworkTypeEnumToString(netType);
                    displayParams.APN = string.Empty;
                    if (!string.IsNullOrEmpty(apnEntry.APN))
                    {
                        displayParams.APN = apnEntry.APN;
                    }

                    string translatedName = MBHelper.Instance.GetTranslatedNetworkName(displayParams);
                    if (!string.IsNullOrEmpty(translatedName))
                    {
                        dst.NetworkName = translatedName;
                    }
                }
                catch (ApnNetworkNotFoundException)
                {
                }
            }
            else
            {
                // CDMA networks skip the APN lookup and are translated only from the bearer type
                // and the name already chosen.
                ApnNetworkDisplayParams cdmaParams = new ApnNetworkDisplayParams
                {
                    IsCDMA = true,
                    NetNumber = string.Empty,
                    BearerType = netType.ToString(),
                    APN = string.Empty,
                    NetworkName = dst.NetworkName ?? string.Empty
                };
                string cdmaName = MBHelper.Instance.GetTranslatedNetworkName(cdmaParams);
                if (!string.IsNullOrEmpty(cdmaName))
                {
                    dst.NetworkName = cdmaName;
                }
            }

            dst.SignalStrength = signalLength;
            dst.RSCP = _iRSCP;
            dst.RSSI = _iRSSI;
            dst.EcIO = _iEcio;
            dst.RSRP = _iRSRP;
            dst.RSRQ = _iRSRQ;
            dst.DeviceName = _adapterDeviceInfo.FriendlyName;
            dst.DeviceID = _adapterDeviceInfo.Id;
            dst.MacAddress = null;
            // ConnectStatus is 1 only when the cache says CONNECTED, and 0 for every other state.
            dst.ConnectStatus = _connectionStatus == ConnectionStatusEnum.CONNECTED ? 1 : 0;
            // Only the network marked current by the device may be connected to.
            dst.AllowConnect = dst.IsCurrentNetwork;
            dst.BearerType = GetBearerTypeText();
            dst.FriendlyNetworkType = GetNetworkBearerDisplayText();
            dst.RoamingStatus = _currentRoamingStatus;

            // Null fields are logged as empty strings so the format call gets a value for every
            // placeholder.
            _log.Info("renneVio: BuildMBNetwork: NetworkAbbrevName = {0}, NetworkName = {1}, NetworkNumber = {2}, APN = {3}",
                new object[]
                {
                    string.IsNullOrEmpty(dst.NetworkAbbrevName) ? "" : dst.NetworkAbbrevName,
                    string.IsNullOrEmpty(dst.NetworkName) ? "" : dst.NetworkName,
                    string.IsNullOrEmpty(dst.NetworkNumber) ? "" : dst.NetworkNumber,
                    string.IsNullOrEmpty(dst.APN) ? "" : dst.APN
                });
        }

        /// <summary>
        /// True only for TWWA_SUCCESS. Any other reason code, including a busy device, counts as
        /// not verified.
        /// </summary>
        private bool VerifyDevice()
        {
            TwwaReasonCodeEnum reason = ManagedTWWAWrapper.VerifyDevice();
            return reason == TwwaReasonCodeEnum.TWWA_SUCCESS;
        }

        /// <summary>
        /// True only when running on the thread named "MBAsyncScanThread" and _StopScanThread is
        /// signalled. WaitOne(0) polls without blocking. Calls from any other thread, such as a
        /// caller running the refresh directly, are never aborted.
        /// </summary>
        public bool IsScanAborted()
        {
            if ("MBAsyncScanThread".Equals(Thread.CurrentThread.Name) && _StopScanThread.WaitOne(0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the available list from the attached network alone, without a full scan, and
        /// then announces the list. The work runs only while the cache says DISCONNECTED and the
        /// system is not entering sleep or hibernate. Abort checks sit between the slower device
        /// calls, so a stop request ends the refresh before the next one starts.
        /// </summary>
        public void RefreshAvailableNetworkList()
        {
            if (_connectionStatus == ConnectionStatusEnum.DISCONNECTED && !MBHelper.GetSleepHibernateState())
            {
                _log.Info("renneVio: Not connected and Not going to sleep or hibernate hence going ahead with Scan");
                // A null device Id skips the rebuild. The dispatch step below can still announce
                // the existing list.
                if (_currentTwwaDeviceInUse.Id != null)
                {
                    // A locked SIM refreshes the cached lock state before querying networks.
                    if (PinLockState == SIMStatusEnum.LOCKED)
                    {
                        if (IsScanAborted())
                        {
                            return;
                        }
                        updateSIMLockStateCache();
                    }

                    List<MBNetwork> foundNetworks = new List<MBNetwork>();
                    if (IsScanAborted())
                    {
                        return;
                    }

                    if (!IsNetworkSniffCancelled() && IsNetworkAttached())
                    {
                        if (IsScanAborted())
                        {
                            return;
                        }
                        MBNetwork currentNetwork = QueryCurrentNetworkInfo();
                        if (currentNetwork != null)
                        {
                            // A non-CDMA network with no number is skipped. A CDMA network is kept
                            // whatever its number, then IsNetworkAllowed filters the result in
                            // both cases.
                            if (IsCDMAFamily || !string.IsNullOrEmpty(currentNetwork.NetworkNumber))
                            {
                                if (IsNetworkAllowed(currentNetwork.NetworkNumber))
                                {
                                    currentNetwork.RoamingStatus = _currentRoamingStatus;
                                    _attachedNetworkNumber = currentNetwork.NetworkNumber.ToString();
                                    foundNetworks.Add(currentNetwork);
                                }
                            }
                        }
                    }

                    // The status is checked again under the lock because a connection may have
                    // started during the device queries. In that case the old list is kept rather
                    // than overwritten.
                    lock (_currentTwwaDeviceInUse)
                    {
                        if (_connectionStatus == ConnectionStatusEnum.DISCONNECTED)
                        {
                            _availableNetworkList.Clear();
                            // The field is swapped for a fresh copy. AvailableNetworkList hands
                            // out copies too, so earlier readers keep the list they were given.
                            _availableNetworkList = CopyNetworkListFrom(foundNetworks);
                        }
                        foreach (MBNetwork network in _availableNetworkList)
                        {
                            _log.Info("renneVio: RefreshAvailableNetworkList: Found network: {0}, num: {1}", new object[] { network.NetworkName, network.NetworkNumber });
                        }
                    }
                }
            }
            else
            {
                _log.Info("renneVio: Did not Refresh Available NetworkList");
            }

            // The conditions are evaluated again because the state may have changed during the
            // refresh. The event carries its own copy of the list and is sent even when the
            // rebuild above was skipped.
            if (_connectionStatus == ConnectionStatusEnum.DISCONNECTED && !IsScanAborted() && !MBHelper.GetSleepHibernateState())
            {
                string message = "renneVio: Dispatching MBNetworksAvailableEvent after active scanning";
                _log.Info(message);
                MobilityEngineEventDispatcher.DispatchEvent(new MBNetworksAvailableEvent(CopyNetworkListFrom(_availableNetworkList), _adapterDeviceInfo.Id));
            }
        }

        /// <summary>
        /// Mode selection is reported as supported only for non-CDMA devices whose capabilities say
        /// they can query available networks.
        /// </summary>
        public bool IsMBNetworkModeSelectionSupported()
        {
            if (IsCDMAFamily)
            {
                _log.Info("renneVio: IsMBNetworkModeSelectionSupported: False. Device is CDMA");
                return false;
            }
            _log.Info("renneVio: IsMBNetworkModeSelectionSupported: {0}", new object[] { _devcap.bQueryAvailableNetworks });
            return _devcap.bQueryAvailableNetworks;
        }

        /// <summary>
        /// Switches the device to automatic network selection. This requires a disconnected state
        /// and the query-available-networks capability. On CDMA devices no device call is made and
        /// false is returned. _canScan is cleared for the duration of the call, and
        /// _currentNetworkMode changes only on TWWA_SUCCESS.
        /// </summary>
        public bool SetAutomaticNetworkMode()
        {
            if (_connectionStatus != ConnectionStatusEnum.DISCONNECTED)
            {
                _log.Info("renneVio: SetAutomaticNetworkMode: Error: Device is connected");
                return false;
            }

            bool success = false;
            TwwaReasonCodeEnum reason = TwwaReasonCodeEnum.TWWA_SUCCESS;
            // This fixed network number is passed with mode argument 0 to SetNetwork.
            // SetManualNetworkMode passes 1 with the chosen number.
            string automaticNetworkNumber = "00001";

            if (!_devcap.bQueryAvailableNetworks)
            {
                _log.Info("renneVio: SetAutomaticNetworkMode: Error: Device not capable");
                return false;
            }

            _canScan = false;
            if (!IsCDMAFamily)
            {
                if (IsDeviceServicable())
                {
                    _log.Info("renneVio: SetAutomaticNetworkMode: Setting automatic network mode");
                    reason = ManagedTWWAWrapper.SetNetwork(0, automaticNetworkNumber);
                    _log.Info("renneVio: SetAutomaticNetworkMode: Status code: {0}", new object[] { reason });
                    if (reason == TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        success = true;
                        _currentNetworkMode = NetworkModesEnum.AUTOMATIC;
                    }
                }
                else
                {
                    _log.Info("renneVio: SetAutomaticNetworkMode: Error. Device not serviceable");
                }
            }
            _canScan = true;
            return success;
        }

        /// <summary>
        /// Locks the device onto networkNumber after checking the connection state, capability and
        /// argument. A number rejected by AllowNetwork falls back to automatic mode and returns
        /// that result. A single TWWAERR_RETRY reply is retried once. Both TWWA_SUCCESS and
        /// TWWAERR_FAIL_TIMEOUT set MANUAL mode and return true.
        /// </summary>
        public bool SetManualNetworkMode(string networkNumber)
        {
            bool success = false;
            TwwaReasonCodeEnum reason = TwwaReasonCodeEnum.TWWA_SUCCESS;

            if (_connectionStatus != ConnectionStatusEnum.DISCONNECTED)
            {
                _log.Info("renneVio: SetManualNetworkMode: Error. Device is connected");
                return false;
            }
            if (!_devcap.bQueryAvailableNetworks)
            {
                _log.Info("renneVio: SetManualNetworkMode: Error. Device not capable");
                return false;
            }
            if (string.IsNullOrEmpty(networkNumber))
            {
                _log.Info("renneVio: SetManualNetworkMode: Error. Null or empty network number provided");
                return false;
            }

            _canScan = false;
            if (!IsCDMAFamily)
            {
                if (IsDeviceServicable())
                {
                    if (!AllowNetwork(networkNumber))
                    {
                        // The fallback sets _canScan back to true itself before returning, so this
                        // early exit does not leave scanning disabled.
                        return SetAutomaticNetworkMode();
                    }

                    // The preferred number is stored before the device call, so it keeps the
                    // requested number even when SetNetwork fails.
                    _manualModePreferredNetworkNumber = networkNumber;
                    reason = ManagedTWWAWrapper.SetNetwork(1, networkNumber);
                    if (reason == TwwaReasonCodeEnum.TWWAERR_RETRY)
                    {
                        reason = ManagedTWWAWrapper.SetNetwork(1, networkNumber);
                    }

                    if (reason == TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        _currentNetworkMode = NetworkModesEnum.MANUAL;
                        success = true;
                    }
                    else if (reason == TwwaReasonCodeEnum.TWWAERR_FAIL_TIMEOUT)
                    {
                        _currentNetworkMode = NetworkModesEnum.MANUAL;
                        success = true;
                    }
                }
            }
            else
            {
                _log.Info("renneVio: SetManualNetworkMode: Error. Device is CDMA");
            }
            _canScan = true;
            return success;
        }

        /// <summary>
        /// Runs the device's available-network query on a background thread and waits up to 10
        /// minutes for ManualScanCallback to signal _manualScanDone. The result is true only if the
        /// callback recorded SUCCESS. On timeout, false is returned without resetting
        /// _manualStatusCode, and the thread is left running as a background thread.
        /// </summary>
        private bool PerformManualScan()
        {
            bool success = false;
            try
            {
                _log.Info("renneVio: PerformManualScan ");
                // A new event is created for each scan, so a signal left over from an earlier scan
                // cannot release this wait.
                _manualScanDone = new AutoResetEvent(false);
                Thread manualScanThread = ManagedThread.CreateThread("ManualScanThread", new ThreadStart(ManualScanCallback));
                manualScanThread.IsBackground = true;
                manualScanThread.Start();

                TimeSpan timeout = TimeSpan.FromMinutes(10);
                if (_manualScanDone.WaitOne(timeout, false))
                {
                    switch (_manualStatusCode)
                    {
                        case ManualScanCode.SUCCESS:
                            success = true;
                            break;
                        default:
                            success = false;
                            break;
                    }
                    // The status is cleared after it has been read, so the next scan starts from
                    // UNKNOWN.
                    _manualStatusCode = ManualScanCode.UNKNOWN;
                    _manualScanDone.Reset();
                }
            }
            catch (Exception ex)
            {
                _log.Info("renneVio: PerformManualScan: Exception occured {0} ", new object[] { ex });
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Runs on the scan thread. It writes _manualStatusCode before signalling, and the finally
        /// block wakes the waiting PerformManualScan even when the device call throws.
        /// </summary>
        private void ManualScanCallback()
        {
            try
            {
                _manualStatusCode = ManualScanCode.INPROGRESS;
                // TWWAERR_NOT_SUPPORTED maps to UNSUPPORTED, any other non-success to FAILED, and
                // TWWA_SUCCESS to SUCCESS.
                TwwaReasonCodeEnum reason = ManagedTWWAWrapper.QueryAvailableNetworks();
                if (reason != TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    if (reason == TwwaReasonCodeEnum.TWWAERR_NOT_SUPPORTED)
                    {
                        _manualStatusCode = ManualScanCode.UNSUPPORTED;
                    }
                    else
                    {
                        _manualStatusCode = ManualScanCode.FAILED;
                    }
                }
                else
                {
                    _manualStatusCode = ManualScanCode.SUCCESS;
                }
            }
            catch (Exception)
            {
                _manualStatusCode = ManualScanCode.FAILED;
            }
            finally
            {
                _manualScanDone.Set();
            }
        }

        /// <summary>
        /// Does a full manual scan and returns the networks the user may pick. Scanned entries are
        /// named and de-duplicated by number, then filtered by scan type and home network,
        /// translated for display, and finally filtered by roaming policy. It returns false when
        /// the device lacks the capability, is CDMA or not serviceable, or the manual scan fails.
        /// Otherwise it returns true, with an empty list when the device is connected or an
        /// exception occurs.
        /// </summary>
        public bool GetScannedMBNetworks(EnumMBNetworkScanType networkScanType, out List<MBNetworkScanInfo> scannedNetworks)
        {
            scannedNetworks = new List<MBNetworkScanInfo>();
            List<MBNetworkScanInfo> scanResults = new List<MBNetworkScanInfo>();
            _log.Info("renneVio: GetScannedMBNetworks Start");

            if (!_devcap.bQueryAvailableNetworks)
            {
                return false;
            }

            _canScan = false;
            try
            {
                if (_connectionStatus == ConnectionStatusEnum.DISCONNECTED)
                {
                    // The dictionary is keyed by network number, so a network reported several
                    // times keeps the name from its first report.
                    Dictionary<string, string> networks = new Dictionary<string, string>();
                    if (IsCDMAFamily || !IsDeviceServicable())
                    {
                        _canScan = true;
                        return false;
                    }

                    lock (_currentTwwaDeviceInUse)
                    {
                        if (!PerformManualScan())
                        {
                            _canScan = true;
                            return false;
                        }

                        // cbSize is set to the marshalled size of the struct before it is passed
                        // by reference to the enumeration calls.
                        TwwaNetworkInfoStruct networkInfo = new TwwaNetworkInfoStruct
                        {
                            cbSize = (uint)Marshal.SizeOf(typeof(TwwaNetworkInfoStruct))
                        };
                        TwwaReasonCodeEnum reason = ManagedTWWAWrapper.GetFirstAvailableNetwork(ref networkInfo);
                        // The enumeration continues until the device returns anything other than
                        // TWWA_SUCCESS, which ends the list.
                        while (reason == TwwaReasonCodeEnum.TWWA_SUCCESS)
                        {
                            if (!string.IsNullOrEmpty(networkInfo.szNetworkNumber))
                            {
                                // A usable device name is kept only if the default APN entry has
                                // no name. An empty name or "unknown" in any letter case takes the
                                // branch below, where the number itself is the last resort.
                                // Example: a network 12345 reported as "Unknown" with no APN entry
                                // is listed as "12345".
                                if (!string.IsNullOrEmpty(networkInfo.szName) && !networkInfo.szName.ToLower().Equals("unknown"))
                                {
                                    if (!networks.ContainsKey(networkInfo.szNetworkNumber))
                                    {
                                        try
                                        {
                                            ApnNetworkEntryStruct apnEntry = MBHelper.Instance.QueryDefaultApnNetwork(networkInfo.szNetworkNumber);
                                            if (!string.IsNullOrEmpty(apnEntry.NetworkName))
                                            {
                                                networks.Add(networkInfo.szNetworkNumber, apnEntry.NetworkName);
                                            }
                                            else
                                            {
                                                networks.Add(networkInfo.szNetworkNumber, networkInfo.szName);
                                            }
                                        }
                                        catch
                                        {
                                            _log.Info("renneVio: No APN entry for this NetworkNumber: {0}", new object[] { networkInfo.szNetworkNumber });
                                            networks.Add(networkInfo.szNetworkNumber, networkInfo.szName);
                                        }
                                    }
                                }
                                else if (!networks.ContainsKey(networkInfo.szNetworkNumber))
                                {
                                    try
                                    {
                                        ApnNetworkEntryStruct apnEntry = MBHelper.Instance.QueryDefaultApnNetwork(networkInfo.szNetworkNumber);
                                        if (!string.IsNullOrEmpty(apnEntry.NetworkName))
                                        {
                                            networks.Add(networkInfo.szNetworkNumber, apnEntry.NetworkName);
                                        }
                                        else
                                        {
                                            networks.Add(networkInfo.szNetworkNumber, networkInfo.szNetworkNumber);
                                        }
                                    }
                                    catch
                                    {
                                        _log.Info("renneVio: No APN entry for this NetworkNumber: {0}", new object[] { networkInfo.szNetworkNumber });
                                        networks.Add(networkInfo.szNetworkNumber, networkInfo.szNetworkNumber);
                                    }
                                }
                            }
                            reason = ManagedTWWAWrapper.GetNextAvailableNetwork(ref networkInfo);
                        }
                    }

                    _log.Info("renneVio: GetScannedMBNetworks: Scanned networks..");
                    foreach (KeyValuePair<string, string> scanned in networks)
                    {
                        _log.Info("renneVio: GetScannedMBNetworks: Scanned network number {0} network name {1}", new object[] { scanned.Key, scanned.Value });
                    }

                    Dictionary<string, string> filteredNetworks = new Dictionary<string, string>();
                    // Any scan type other than AllNetworks is filtered against the home network
                    // number. AllNetworks copies every scanned entry unchanged.
                    if (networkScanType != EnumMBNetworkScanType.AllNetworks)
                    {
                        string homeNetworkNumber = GetHomeNetworkNumber();
                        _log.Info("renneVio: GetScannedMBNetworks: Filtering networks. Home network: {0} : Filter type: {1}", new object[] { homeNetworkNumber, networkScanType.ToString() });
                        filteredNetworks = MBHelper.Instance.FilterPreferredNetwork(networkScanType, homeNetworkNumber, networks);
                    }
                    else
                    {
                        _log.Info("renneVio: GetScannedMBNetworks: All Networks selected");
                        filteredNetworks.Clear();
                        foreach (KeyValuePair<string, string> scanned in networks)
                        {
                            if (!filteredNetworks.ContainsKey(scanned.Key))
                            {
                                filteredNetworks.Add(scanned.Key, scanned.Value);
                            }
                        }
                    }

                    _log.Info("renneVio: GetScannedMBNetworks: Filtered networks..");
                    foreach (KeyValuePair<string, string> filtered in filteredNetworks)
                    {
                        _log.Info("renneVio: GetScannedMBNetworks: Filtered network number {0} network name {1}", new object[] { filtered.Key, filtered.Value });
                    }

                    Dictionary<string, string> translatedNetworks = new Dictionary<string, string>();
                    string homeApn = string.Empty;
                    try
                    {
                        string homeNetworkIdentifier = GetHomeNetworkIdentifier();
                        // The APN key is the first six characters of the home identifier. An
                        // identifier shorter than that throws ArgumentOutOfRangeException, which
                        // is caught below and leaves homeApn empty.
                        string homeNetworkPrefix = homeNetworkIdentifier.Substring(0, 6);
                        ApnNetworkEntryStruct homeApnEntry = MBHelper.Instance.QueryApnNetwork(homeNetworkPrefix);
                        if (!string.IsNullOrEmpty(homeApnEntry.APN))
                        {
                            homeApn = homeApnEntry.APN;
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Error("renneVio: Failed to query APN. {0}", new object[] { ex });
                    }

                    foreach (KeyValuePair<string, string> filtered in filteredNetworks)
                    {
                        ApnNetworkDisplayParams displayParams = new ApnNetworkDisplayParams();
                        displayParams.IsCDMA = false;
                        displayParams.BearerType = string.Empty;
                        displayParams.NetNumber = filtered.Key;
                        displayParams.NetworkName = filtered.Value;
                        // The home APN is set only when one was found. Otherwise displayParams.APN
                        // keeps the value the constructor gives it.
                        if (!string.IsNullOrEmpty(homeApn))
                        {
                            displayParams.APN = homeApn;
                        }
                        string translatedName = MBHelper.Instance.GetTranslatedNetworkName(displayParams);
                        // A translated name replaces the filtered name when translation returns
                        // one. Otherwise the filtered name is kept.
                        if (!translatedNetworks.ContainsKey(filtered.Key))
                        {
                            if (!string.IsNullOrEmpty(translatedName))
                            {
                                translatedNetworks.Add(filtered.Key, translatedName);
                            }
                            else
                            {
                                translatedNetworks.Add(filtered.Key, filtered.Value);
                            }
                        }
                    }

                    // networks is emptied and reused as the set of numbers already added to the
                    // final list.
                    networks.Clear();
                    _log.Info("renneVio: GetScannedMBNetworks: Final list of networks..");
                    foreach (KeyValuePair<string, string> final in translatedNetworks)
                    {
                        if (!networks.ContainsKey(final.Key))
                        {
                            _log.Info("renneVio: GetScannedMBNetworks: Network number {0} network name {1}", new object[] { final.Key, final.Value });
                            networks.Add(final.Key, final.Value);
                            EnumMBNetworkScanType roamingScanType = EnumMBNetworkScanType.AllNetworks;
                            // Roaming permission is checked for each network. When roaming is
                            // allowed every network is listed; otherwise only Home and
                            // PreferredRoaming networks are included.
                            if (MBHelper.Instance.IsRoamingAllowed(ref roamingScanType))
                            {
                                scanResults.Add(new MBNetworkScanInfo(final.Value, final.Key, GetMBNetworkRoamingStatus(final.Key)));
                            }
                            else
                            {
                                EnumMBNetworkRoamingType roamingStatus = GetMBNetworkRoamingStatus(final.Key);
                                if (roamingStatus == EnumMBNetworkRoamingType.Home || roamingStatus == EnumMBNetworkRoamingType.PreferredRoaming)
                                {
                                    scanResults.Add(new MBNetworkScanInfo(final.Value, final.Key, roamingStatus));
                                }
                            }
                        }
                    }
                }
                else
                {
                    _log.Info("renneVio: GetScannedMBNetworks: Failed. Device is connected");
                }

                // The caller gets a copy, and _canScan is restored on the success path, including
                // the connected case that skipped the scan.
                scannedNetworks = CopyNetworkListFrom(scanResults);
                _canScan = true;
            }
            catch (Exception ex)
            {
                // The exception is logged and scanning re-enabled. scannedNetworks keeps the empty
                // list assigned at entry, and the method still returns true.
                _log.Error("renneVio: Exception. {0}", new object[] { ex });
                _canScan = true;
            }

            _log.Info("renneVio: GetScannedMBNetworks finish");
            return true;
        }

        /// <summary>
        /// Returns a copy made under the device lock, so callers can iterate or change it while a
        /// refresh replaces the adapter's list.
        /// </summary>
        public List<MBNetwork> AvailableNetworkList
        {
            get
            {
                List<MBNetwork> networks;
                lock (_currentTwwaDeviceInUse)
                {
                    networks = CopyNetworkListFrom(_availableNetworkList);
                }
                return networks;
            }
        }
    }
}
