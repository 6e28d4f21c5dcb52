using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Net;

using sydeTix.AdapterCommon;
using sydeTix.Constants;
using sydeTix.ManagedTWWA;
using sydeTix.MB.Events;
using sydeTix.EngineDefinitions;
using sydeTix.NetworkStructs;
using sydeTix.Logger;
using sydeTix.TroubleshootLogger;
using sydeTix;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.MB
{
    public partial class MBAdapter : GenericAdapter, IMBAdapter, IScan, IRadioControl
    {
        /// <summary>
        /// Performs the actual connection to MB network
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="userdefined_username"></param>
        /// <param name="userdefined_password"></param>
        private void Connect(MBAccessEntry entry, string userdefined_username, string userdefined_password)
        {
            // The method does nothing when the device is not servicable or a cancel is already
            // pending. Callers rely on _connectionStatus being left as it was in that case.
            string method = "renneVio: Connect: ";
            if (this.IsDeviceServicable() && !_cancelConnect)
            {
                TwwaReasonCodeEnum result;
                TwwaAccessConnectoidStruct accessConnectoid = new TwwaAccessConnectoidStruct();
                // cbSize has to hold the marshalled size of the struct, not the managed one,
                // because the native side reads the struct through a raw pointer.
                accessConnectoid.cbSize = (uint)Marshal.SizeOf(typeof(TwwaAccessConnectoidStruct));
                accessConnectoid.type = TwwaConnectoidTypeEnum.SINGLE_NETWORK;

                accessConnectoid.access.nQOSLevel = entry.QOSLevel;
                accessConnectoid.access.szName = MB_DEFAULT_CONNECTOID_NAME;
                accessConnectoid.access.szAccessPointName = entry.AccessPointName;
                accessConnectoid.access.szDialNumber = entry.DialNumber;
                accessConnectoid.access.szUserName = entry.UserName;
                accessConnectoid.access.szPassword = entry.Password;
                accessConnectoid.access.szDomain = entry.Domain;
                accessConnectoid.access.szFallback = entry.Fallback;

                accessConnectoid.access.ipAddress = new TwwaIPAddressStruct();
                // The static IP address defaults to all zero bytes. The entry's address replaces
                // it only when one is given.
                byte[] zeroBytes = new byte[] { 0, 0, 0, 0 };
                accessConnectoid.access.ipAddress.SetByteArray(zeroBytes);

                if (entry.IpAddress != null)
                {
                    accessConnectoid.access.ipAddress.SetByteArray(entry.IpAddress.GetAddressBytes());
                }

                // The two slots are value-type structs, so SetByteArray writes straight into the
                // array elements. A slot whose DNS address is null keeps its default contents.
                accessConnectoid.access.ipDNS = new TwwaIPAddressStruct[2];

                //Currently we do not have to do the DNS query on WM5, since WM5 supports APN and under
                //Condition #2, device manager will not try to re-connect again along with the MB engine
                //Therefore, we will not see the problem of connection hanging in the query DNS site as WM2003 did.
                if (entry.DNSAddress != null)
                {
                    if (entry.DNSAddress[0] != null)
                    {
                        accessConnectoid.access.ipDNS[0].SetByteArray(entry.DNSAddress[0].GetAddressBytes());
                    }

                    if (entry.DNSAddress[1] != null)
                    {
                        accessConnectoid.access.ipDNS[1].SetByteArray(entry.DNSAddress[1].GetAddressBytes());
                    }
                }

                accessConnectoid.access.nNetworkType = (byte)entry.NetworkType;

                //This is used to determine if the user is allowed to modify these entries
                accessConnectoid.access.bUserModifiable = true;

                // For CDMA devices the PDP type and the PAP/CHAP settings are left untouched, so
                // whatever the wrapper last held still applies.
                if (!IsCDMAFamily)
                {
                    //These two entries only apply to gsm and primarily for tcp connections.
                    //for cdma, the device manager uses the ras api to dial directly which has no ip protocol settings

                    switch (entry.PDPTypeSetting)
                    {
                        /* Modified as part of Compliance Fix 155 */
                        case EnumMBPDPType.IP:
                            {
                                accessConnectoid.access.PdPType = PDPTypeEnum.Ipv4Only;
                                break;
                            }
                        case EnumMBPDPType.Ipv4_Ipv6_Both:
                            {
                                accessConnectoid.access.PdPType = PDPTypeEnum.Ipv4Ipv6Both;
                                break;
                            }
                        case EnumMBPDPType.IPV6:
                            {
                                accessConnectoid.access.PdPType = PDPTypeEnum.Ipv6Only;
                                break;
                            }
                        // An unrecognised PDP setting leaves PdPType at the struct's default
                        // value.
                        default:
                            {
                                break;
                            }
                    }

                    //authentication type
                    switch (entry.AuthenticationType)
                    {
                        // The mapping here shows that the first argument enables CHAP and the
                        // second enables PAP. Unknown auth types fall back to neither.
                        case EnumMBAuthType.PAP:
                            ManagedTWWAWrapper.SetPapChapSettings(false, true);
                            break;
                        case EnumMBAuthType.CHAP:
                            ManagedTWWAWrapper.SetPapChapSettings(true, false);
                            break;
                        case EnumMBAuthType.None:
                            ManagedTWWAWrapper.SetPapChapSettings(false, false);
                            break;
                        default:
                            ManagedTWWAWrapper.SetPapChapSettings(false, false);
                            break;
                    }
                }

                // Any leftover connectoid with the same name is removed before it is added again.
                // BADCONNECTOID means none existed, and any other code only gets logged.
                result = ManagedTWWAWrapper.DeleteConnectoid(MB_DEFAULT_CONNECTOID_NAME);
                if (result != TwwaReasonCodeEnum.BADCONNECTOID)
                {
                    _log.Info(method + "the conneciod exists, error code: {0}, remove it after connect", result);
                }

                // Marshall data from a managed object to an unmanaged block of memory.
                IntPtr connectoidPtr = AllocUnmnagedMemoryForMarshaling(accessConnectoid);
                // The finally block always frees the unmarshalled memory and deletes the
                // connectoid, even when AddConnectoid or Connect throws.
                try
                {
                    result = ManagedTWWAWrapper.AddConnectoid(MB_DEFAULT_CONNECTOID_NAME, connectoidPtr);

                    // A failed add throws before the status changes, so no CONNECTING event is
                    // sent for it.
                    if (result != TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        throw new MBException(result);
                    }

                    // With UseSydeTixCredentials the caller's credentials win. Otherwise the
                    // entry's own user name and password are used.
                    string username = string.Empty;
                    string password = string.Empty;

                    //If we have true credentials we must use them.  otherwise, if they came from somewhere else we must delete/recreate the connectoid
                    if (entry.UseSydeTixCredentials)
                    {
                        username = userdefined_username;
                        password = userdefined_password;
                    }
                    else
                    {
                        username = accessConnectoid.access.szUserName;
                        password = accessConnectoid.access.szPassword;
                    }


                    // CONNECTING is reported before the native Connect call. Every path below then
                    // moves the status to CONNECTED or DISCONNECTED.
                    _connectionStatus = ConnectionStatusEnum.CONNECTING;
                    SendConnectionEvent(_connectionStatus);

                    // The failure reason is cleared for each attempt so it doesn't carry over from
                    // an earlier one.
                    ConnectionFailureReasonCode = 0;

                    //make the connection
                    _log.Info("renneVio: connecting...");

                    //Upload troubleshoot log with connection info
                    int signalStrength = _currentNetwork.SignalStrength;
                    string networknNumber = _currentNetwork.NetworkNumber;
                    string apn = accessConnectoid.access.szAccessPointName;
                    NetworkTypeEnum networkType = (NetworkTypeEnum)entry.NetworkType;
                    _troubleShootLog.TroubleshootInfo("MB_CONNECTION_NETWORKINFO",
                                                                apn,
                                                                networknNumber,
                                                                signalStrength,
                                                                networkType,
                                                                entry.AuthenticationType,
                                                                _currentNetwork.RoamingStatus,
                                                                _currentNetwork.IsPrivateAPN);
                    _troubleShootLog.TroubleshootInfo("MB_CONFIGURATION_INFO",
                                                                entry.PDPTypeSetting,
                                                                entry.DNSAddress,
                                                                entry.IpAddress,
                                                                _currentNetwork.IsCurrentNetwork,
                                                                _currentNetwork.AllowConnect,
                                                                entry.QOSLevel,
                                                                _currentNetwork.DeviceID,
                                                                _adapterDeviceInfo.DevicePort,
                                                                _adapterDeviceInfo.PortType);


                    // The delegate is only held in a local for the length of this call.
                    TWWAInterop.TWWA_ConnectCallback connectCallback = new TWWAInterop.TWWA_ConnectCallback(TWWA_ConnectCallback);
                    //If we are using sydeTix creds then we are not supposed to send these strings
                    if (username == string.Empty)
                        username = null;
                    // Empty strings become null so the native Connect gets no credential strings
                    // at all.
                    if (password == string.Empty)
                        password = null;

                    _log.Info("renneVio: _CancelConnect: {0}", _cancelConnect);
                    // _cancelConnect is checked again just before dialing, because a cancel may
                    // arrive while the profile is being built.
                    if (_cancelConnect == false)
                    {
                        result = ManagedTWWAWrapper.Connect(MB_DEFAULT_CONNECTOID_NAME, null, username, password, null, connectCallback);
                    }
                    else
                    {
                        result = TwwaReasonCodeEnum.CANCELLED;
                    }

                    // NOTLOGGINGON is the code this method treats as a successful connection. If a
                    // cancel came in while dialing, the fresh link is torn down and the result is
                    // reported as CANCELLED.
                    if (_cancelConnect == true && result == TwwaReasonCodeEnum.NOTLOGGINGON)
                    {
                        // The Disconnect return code is overwritten on purpose; only the CANCELLED
                        // outcome is passed on.
                        result = ManagedTWWAWrapper.Disconnect();
                        result = TwwaReasonCodeEnum.CANCELLED;
                    }
                    _log.Info(string.Format("renneVio: return value: {0}", result));

                    //switch on the Reason code
                    switch (result)
                    {
                        // Known reason codes become specific MBConnectionException reasons. Status
                        // is set to DISCONNECTED first so the finally block sends the disconnected
                        // event.
                        case TwwaReasonCodeEnum.COULDNOTCONFIGUREPORT:
                            _connectionStatus = ConnectionStatusEnum.DISCONNECTED;
                            throw new MBConnectionException(MBConnFailureReasonEnum.FAIL_CANNOT_CONFIG_APN, result);
                        case TwwaReasonCodeEnum.AUTHENTICATIONFAILURE:
                            _connectionStatus = ConnectionStatusEnum.DISCONNECTED;
                            throw new MBConnectionException(MBConnFailureReasonEnum.FAIL_AUTHENTICATION, result);
                        case TwwaReasonCodeEnum.NOTAVAILABLE:
                            _connectionStatus = ConnectionStatusEnum.DISCONNECTED;
                            throw new MBConnectionException(MBConnFailureReasonEnum.FAIL_PORT_CANNOT_OPEN, result);
                        case TwwaReasonCodeEnum.ERROR_PIN_REQUIRED:
                            _connectionStatus = ConnectionStatusEnum.DISCONNECTED;
                            throw new MBConnectionException(MBConnFailureReasonEnum.FAIL_SIM_LOCKED, result);
                        case TwwaReasonCodeEnum.PPP_TIMEOUT:
                            _connectionStatus = ConnectionStatusEnum.DISCONNECTED;
                            throw new MBConnectionException(MBConnFailureReasonEnum.FAIL_TIMEOUT, result);
                        default:
                            {
                                // Any code other than NOTLOGGINGON, including CANCELLED, counts as
                                // a failure. It turns scanning back on and throws a generic
                                // MBException.
                                if (TwwaReasonCodeEnum.NOTLOGGINGON != result)
                                {
                                    _canScan = true;
                                    EnableNetworkSniff();
                                    _connectionStatus = ConnectionStatusEnum.DISCONNECTED;
                                    throw new MBException(result);
                                }
                                else
                                {
                                    // This is the only path that leaves the status at CONNECTED.
                                    // That suppresses the scan restart and the disconnect event in
                                    // finally.
                                    _connectionStatus = ConnectionStatusEnum.CONNECTED;
                                    SendConnectionEvent(_connectionStatus);
                                    MobilityEngineEventDispatcher.DispatchEvent(new _MBAdapterConnectedEvent());
                                    _log.Info(string.Format("renneVio: connected, device: {0}", _adapterDeviceInfo.Id));
                                }
                                break;
                            }
                    }
                }
                finally
                {
                    // Free the unmanaged memory.
                    FreeUnmangedMemory(ref connectoidPtr, accessConnectoid.GetType());
                    // The connectoid is only needed while Connect runs, so it is deleted whether
                    // or not the connection came up.
                    result = ManagedTWWAWrapper.DeleteConnectoid(MB_DEFAULT_CONNECTOID_NAME);
                    if (result != TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        this._log.Error("renneVio: Failed to delete connectoid, ret: {0}", result);
                    }

                    // Any outcome other than CONNECTED, thrown or not, lets scanning resume and
                    // dispatches a disconnected event.
                    if (_connectionStatus != ConnectionStatusEnum.CONNECTED)
                    {
                        _canScan = true;
                        EnableNetworkSniff();
                        _log.Info(string.Format("renneVio: connect failed.status:{0}, device: {1}", _connectionStatus, _adapterDeviceInfo.Id));
                        MobilityEngineEventDispatcher.DispatchEvent(new _MBAdapterDisconnectedEvent());
                    }
                }
            }
        }

        /// <summary>
        /// starts an asynchronous scan operation if one is not already in progress
        ///  called by MBAdapterManager
        /// </summary>
        public void InitiateAsyncScan()
        {
            _log.Info("renneVio: Starting an asynchronous scan for MB");
            // A non-null AsyncScanThread means a scan is running; AsyncScan clears it when it
            // finishes.
            if (AsyncScanThread == null)
            {
                AsyncScanThread = ManagedThread.CreateThread("MBAsyncScanThread", new ThreadStart(AsyncScan));
                AsyncScanThread.Start();
            }
            else
            {
                _log.Info("renneVio: Scan already in progress");
            }
        }

        /// <summary>
        /// Does the actual scan operation and fires the necessary events
        ///  this method is made public for testing and should not be used
        ///  by other adapters to perform a synchronous scan
        /// </summary>
        public void AsyncScan()
        {
            // Set _ScanCompleteEvent event as non-signaled state.
            _scanCompleteEvent.Reset();

            // The scan-complete event stays reset during Scan, which makes the public Connect wait
            // on it (up to SMS_POL_INTERVAL) before dialing.
            Scan();

            // Set _ScanCompleteEvent event as signaled state.
            _scanCompleteEvent.Set();

            MobilityEngineEventDispatcher.DispatchEvent(new _MBAdapterScanCompletedEvent());
            // Clearing the thread reference is the last step, so a new scan can only be started
            // after the completed event has been dispatched.
            AsyncScanThread = null;
        }

        //Added to set the auth type 
        public bool SetMBConnectionProfile(MBAccessEntry entry)
        {
            _log.Info("renneVio: updateProfile: Enter");
            // Returns true only when both AddConnectoid and UpdateProfile succeed. Either failure
            // throws MBException out of this method. It returns false without doing anything when
            // the device is not servicable.
            bool bRet = false;
            TwwaReasonCodeEnum result = TwwaReasonCodeEnum.UNKNOWN;

            if (this.IsDeviceServicable())
            {
                TwwaAccessConnectoidStruct accessConnectoid = new TwwaAccessConnectoidStruct();
                accessConnectoid.cbSize = (uint)Marshal.SizeOf(typeof(TwwaAccessConnectoidStruct));
                accessConnectoid.type = TwwaConnectoidTypeEnum.SINGLE_NETWORK;

                accessConnectoid.access.nQOSLevel = entry.QOSLevel;
                accessConnectoid.access.szName = MB_DEFAULT_CONNECTOID_NAME;
                accessConnectoid.access.szAccessPointName = entry.AccessPointName;
                accessConnectoid.access.szDialNumber = entry.DialNumber;
                accessConnectoid.access.szUserName = entry.UserName;
                accessConnectoid.access.szPassword = entry.Password;
                accessConnectoid.access.szDomain = entry.Domain;
                accessConnectoid.access.szFallback = entry.Fallback;

                accessConnectoid.access.ipAddress = new TwwaIPAddressStruct();
                byte[] zeroBytes = new byte[] { 0, 0, 0, 0 };
                accessConnectoid.access.ipAddress.SetByteArray(zeroBytes);

                if (entry.IpAddress != null)
                {
                    accessConnectoid.access.ipAddress.SetByteArray(entry.IpAddress.GetAddressBytes());
                }

                accessConnectoid.access.ipDNS = new TwwaIPAddressStruct[2];

                //Currently we do not have to do the DNS query on WM5, since WM5 supports APN and under
                //Condition #2, device manager will not try to re-connect again along with the MB engine
                //Therefore, we will not see the problem of connection hanging in the query DNS site as WM2003 did.
                if (entry.DNSAddress != null)
                {
                    if (entry.DNSAddress[0] != null)
                    {
                        accessConnectoid.access.ipDNS[0].SetByteArray(entry.DNSAddress[0].GetAddressBytes());
                    }

                    if (entry.DNSAddress[1] != null)
                    {
                        accessConnectoid.access.ipDNS[1].SetByteArray(entry.DNSAddress[1].GetAddressBytes());
                    }
                }

                accessConnectoid.access.nNetworkType = (byte)entry.NetworkType;

                //This is used to determine if the user is allowed to modify these entries
                accessConnectoid.access.bUserModifiable = true;

                if (!IsCDMAFamily)
                {
                    //These two entries only apply to gsm and primarily for tcp connections.
                    //for cdma, the device manager uses the ras api to dial directly which has no ip protocol settings

                    switch (entry.PDPTypeSetting)
                    {
                        /* Modified as part of Compliance Fix 155 */
                        case EnumMBPDPType.IP:
                            {
                                accessConnectoid.access.PdPType = PDPTypeEnum.Ipv4Only;
                                break;
                            }
                        case EnumMBPDPType.Ipv4_Ipv6_Both:
                            {
                                accessConnectoid.access.PdPType = PDPTypeEnum.Ipv4Ipv6Both;
                                break;
                            }
                        case EnumMBPDPType.IPV6:
                            {
                                accessConnectoid.access.PdPType = PDPTypeEnum.Ipv6Only;
                                break;
                            }
                        default:
                            {
                                break;
                            }
                    }

                    //authentication type
                    switch (entry.AuthenticationType)
                    {
                        case EnumMBAuthType.PAP:
                            ManagedTWWAWrapper.SetPapChapSettings(false, true);
                            break;
                        case EnumMBAuthType.CHAP:
                            ManagedTWWAWrapper.SetPapChapSettings(true, false);
                            break;
                        case EnumMBAuthType.None:
                            ManagedTWWAWrapper.SetPapChapSettings(false, false);
                            break;
                        default:
                            ManagedTWWAWrapper.SetPapChapSettings(false, false);
                            break;
                    }
                }

                // Same delete, add, delete sequence as Connect. The connectoid exists only long
                // enough for UpdateProfile to push it into the device profile.
                result = ManagedTWWAWrapper.DeleteConnectoid(MB_DEFAULT_CONNECTOID_NAME);
                if (result != TwwaReasonCodeEnum.BADCONNECTOID)
                {
                    _log.Info("renneVio: updateProfile: the conneciod exists, error code: {0}, remove it after connect", result);
                }

                // Marshall data from a managed object to an unmanaged block of memory.
                IntPtr connectoidPtr = AllocUnmnagedMemoryForMarshaling(accessConnectoid);
                try
                {
                    result = ManagedTWWAWrapper.AddConnectoid(MB_DEFAULT_CONNECTOID_NAME, connectoidPtr);

                    if (result != TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        throw new MBException(result);
                    }

                    bRet = true;

                    // UpdateProfile works on the connectoid added just above, so it must run
                    // before the finally block deletes it.
                    result = ManagedTWWAWrapper.UpdateProfile(MB_DEFAULT_CONNECTOID_NAME);
                    if (result != TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        throw new MBException(result);
                    }

                    bRet = true;

                }
                finally
                {
                    // Free the unmanaged memory.
                    FreeUnmangedMemory(ref connectoidPtr, accessConnectoid.GetType());
                    // The connectoid is always deleted, even after UpdateProfile has succeeded.
                    result = ManagedTWWAWrapper.DeleteConnectoid(MB_DEFAULT_CONNECTOID_NAME);
                    if (result != TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        this._log.Error("renneVio: updateProfile Failed to delete connectoid, ret: {0}", result);
                    }
                }
                _log.Info("renneVio: updateProfile: Exit");
            }
            return bRet;
        }


        /// <summary>
        /// Connect to SMS MB network       
        /// </summary>
        /// <param name="target">MB Network to connect to</param>
        /// <param name="username">Username for the network access entry</param>
        /// <param name="password">Password for the network access entry</param>
        /// <param name="userDefineAPNInfo">APN information in profile under Network Specific settings tab</param>
        public void Connect(MBNetwork target, string username, string password, ApnInfo userDefineAPNInfo)
        {
            string method = "renneVio: Connect(): ";

            _log.Info(method + string.Format("connect to {0} with device {1}, Network ID:{2}", target.NetworkName, _adapterDeviceInfo.FriendlyName, target.NetworkNumber));

            // Scanning is blocked for the whole connect attempt. The check at the end turns it
            // back on unless the attempt ends CONNECTED.
            _canScan = false;
            if (IsDeviceServicable()
                && !_cancelConnect)
            {
                MBNetwork queriedNetwork = null;
                // Each step takes the device lock on its own and re-checks _cancelConnect, so a
                // cancel can take effect between steps.
                lock (_currentTwwaDeviceInUse)
                {
                    if (!IsNetworkAttached())
                    {
                        // With no network attached, the available list is cleared and published as
                        // empty before throwing NETWORK_NOT_ATTACHED.
                        _canScan = true;
                        _availableNetworkList.Clear();

                        MobilityEngineEventDispatcher.DispatchEvent(new MBNetworksAvailableEvent(this.CopyNetworkListFrom(_availableNetworkList), _adapterDeviceInfo.Id));
                        throw new MBConnectionException(MBConnFailureReasonEnum.NETWORK_NOT_ATTACHED, TwwaReasonCodeEnum.NOTREGISTEREDTOPACKET);
                    }
                }

                lock (_currentTwwaDeviceInUse)
                {
                    if (!_cancelConnect)
                    {
                        queriedNetwork = QueryCurrentNetworkInfo();

                        if (queriedNetwork != null)
                        {
                            // Clones are stored so that later changes to queriedNetwork, the current
                            // network and the list entry don't affect one another.
                            _currentNetwork = (MBNetwork)queriedNetwork.Clone();

                            _availableNetworkList.Clear();

                            _availableNetworkList.Add((MBNetwork)queriedNetwork.Clone());

                            MobilityEngineEventDispatcher.DispatchEvent(new MBNetworksAvailableEvent(this.CopyNetworkListFrom(_availableNetworkList), _adapterDeviceInfo.Id));
                        }
                    }
                }

                lock (_currentTwwaDeviceInUse)
                {
                    if (!_cancelConnect)
                    {
                        // If the modem already reports a connection, it is taken as CONNECTED
                        // without dialing again.
                        if (IsMBConnected())
                        {
                            _connectionStatus = ConnectionStatusEnum.CONNECTED;
                            SendConnectionEvent(_connectionStatus);
                            MobilityEngineEventDispatcher.DispatchEvent(new _MBAdapterConnectedEvent());
                            return;
                        }
                    }
                }

                MobilityEngineEventDispatcher.DispatchEvent(new _MBAdapterConnectRequestEvent());

                // Background sniffing and any device query are stopped before waiting for the scan
                // to finish.
                CancelNetworkSniff();

                // cancel scan
                ManagedTWWAWrapper.CancelDeviceQuery();

                // In NextStep SMS lib, some places need validated SubscriberIdentity info to query MNC. By design, SMS lib will block
                // SubscriberIdentity info query until scanning process finished. If we call Connect api during scanning, connection
                // may fail, and device manager may crash. We may need to call Connect while the adapter is scanning.
                // Currently NextStep SMS lib doesn't support SMS & QMI dual path, so after investigation, we find the old version of MB
                // engine will also meet the same issue. The root reason is in old version engine, MB adapter registered few event handler
                // to engine to do some scan operations, and engine will help to call connect api after this device scanning finished.
                // In MB engine 2.5, the improvement is to make engine call the connect function of MB adapter directly, and SMS doesn't
                // realize the fix, the error "TWWA_ERROR_NOSIM = 44049" will be reproduced. The solution is to wait until scanning
                // complete and then call connect api.
                _log.Info("renneVio: Waiting for Scan completion");
                // The wait is bounded by SMS_POL_INTERVAL. On a timeout the connection goes ahead
                // anyway.
                if (_scanCompleteEvent.WaitOne(SMS_POL_INTERVAL) == true)
                {
                    _log.Info("renneVio: After successful wait for Scan completion");
                }
                else
                {
                    _log.Info("renneVio: Wait for Scan completion failed. Going ahead with connection.");
                }

                //set to sane defaults
                MBAccessEntry candidate = new MBAccessEntry();
                // Reset on every attempt, so it is true only when the current candidate came from
                // the user-defined APN.
                _usingUserDefinedAPN = false;

                if (IsCDMAFamily)
                {
                    candidate.NetworkType = _currentNetworkType;

                    // For CDMA only the user name and password from the profile are used, and only
                    // when they are not empty. The APN fields are ignored.
                    if (userDefineAPNInfo != null && !string.IsNullOrEmpty(userDefineAPNInfo.UserName))
                    {
                        candidate.UserName = userDefineAPNInfo.UserName;
                    }
                    if (userDefineAPNInfo != null && !string.IsNullOrEmpty(userDefineAPNInfo.Password))
                    {
                        candidate.Password = userDefineAPNInfo.Password;
                    }
                }
                else
                {
                    candidate.NetworkType = _currentNetworkType;

                    // if there is a user defined APN, we should use it to make the connection
                    if (userDefineAPNInfo != null && !string.IsNullOrEmpty(userDefineAPNInfo.AccessPointName))
                    {
                        _usingUserDefinedAPN = true;
                        _sqmAPNName = userDefineAPNInfo.AccessPointName;
                        FillupGsmMBAccessEntryWithUserDefAPN(userDefineAPNInfo, ref candidate);
                    }
                    else
                    {
                        string SIdentity = this.GetHomeNetworkIdentifier();
                        // The first six characters of the home identifier are used as the network
                        // number, for example "310410123456789" gives "310410". Shorter or null
                        // identifiers give an empty number.
                        string NetworkNumber = (SIdentity != null && SIdentity.Length >= 6) ? SIdentity.Substring(0, 6) : string.Empty;

                        if (String.IsNullOrEmpty(NetworkNumber))
                        {
                            this._log.Error("renneVio: Error Network number is empty. Connection will fail");
                        }

                        // try look in the WWA.xml file for a match
                        FillupGsmMBAccessEntryWithAPN(NetworkNumber, username, password, ref candidate);
                    }
                }

                lock (_currentTwwaDeviceInUse)
                {
                    if (!_cancelConnect)
                    {
                        // Connect is called while the device lock is held, so the lock stays taken
                        // for the whole dial.
                        Connect(candidate, username, password);
                    }
                    else
                    {
                        _log.Info("renneVio: Cancelled the active connection.");
                        // A cancel that arrives after the candidate is built reports DISCONNECTED
                        // without ever dialing.
                        _connectionStatus = ConnectionStatusEnum.DISCONNECTED;
                        SendConnectionEvent(_connectionStatus);
                        MobilityEngineEventDispatcher.DispatchEvent(new _MBAdapterDisconnectedEvent());
                    }
                }

            }
            // This runs on every exit path that doesn't throw, including when the device was not
            // servicable at the start.
            if (_connectionStatus != ConnectionStatusEnum.CONNECTED)
            {
                _canScan = true;
                EnableNetworkSniff();
            }
        }

        /// <summary>
        /// Valid only if the string parses as a positive int. For example "310410" is true, while
        /// "000000" and "31a41" are false.
        /// </summary>
        public bool IsValidNetworkNumber(string networkNumber)
        {
            if (!string.IsNullOrEmpty(networkNumber))
            {
                try
                {
                    if (int.Parse(networkNumber) > 0)
                    {
                        _log.Info("renneVio: Network number {0} is valid network number", networkNumber);
                        return true;
                    }
                    else
                    {
                        _log.Info("renneVio: Network number {0} is not a valid network number", networkNumber);
                        return false;
                    }
                }
                catch (FormatException)
                {
                    _log.Info("renneVio: Exception: Network number {0} is not a valid network number", networkNumber);
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the home network MCC/MNC (or HNI) of the attached SIM (or uim) in RUIM
        /// </summary>
        /// <returns>Home network number (Subscriber Network). Empty if cannot get</returns>
        public string GetHomeNetworkNumber()
        {
            // The cached identity is returned without querying the device. Only the first six
            // characters are returned.
            if (!String.IsNullOrEmpty(_subscriberIdentity))
            {
                return _subscriberIdentity.Substring(0, 6);
            }

            if (this.IsDeviceServicable())
            {
                try
                {
                    // QueryIMEI is tried first, then GetHomeNetworkIdentifier. Whichever value is
                    // found is cached in _subscriberIdentity.
                    string SIdentity = this.QueryIMEI();

                    if (String.IsNullOrEmpty(SIdentity))
                    {
                        SIdentity = this.GetHomeNetworkIdentifier();
                    }

                    if (String.IsNullOrEmpty(SIdentity))
                    {
                        return string.Empty;
                    }
                    else
                    {
                        _subscriberIdentity = SIdentity;
                        return SIdentity.Substring(0, 6);
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions are logged and turned into an empty result.
                    _log.Info("renneVio: Exception at GetNetworkNumber {0}", ex);
                }
            }

            return string.Empty;
        }

        //for GSM sims, this paramters is the currently attached network (to match the correct APN); 
        //for CDMA users, this parameter is the HNI (home network number from the ruim card).
        public bool GetAPNInfo(string networkNumber, ref ApnInfo apnInfo)
        {
            bool ret = false;

            try
            {
                // QueryApnNetwork throws ApnNetworkNotFoundException for unknown numbers. That is
                // handled below and returns false, and apnInfo may be partly filled only when a
                // later step throws.
                ApnNetworkEntryStruct result = MBHelper.Instance.QueryApnNetwork(networkNumber);
                apnInfo.AccessPointName = result.APN;
                apnInfo.DialNumber = result.DialString;
                apnInfo.QOSLevel = result.QOS;
                apnInfo.DirectoryAccountName = result.AccountName;
                apnInfo.DNSAddress = null;

                // IPAddress.Any counts as "no DNS". The array is allocated if either DNS value is
                // non-null, but a slot holding Any stays null.
                if (result.DNS1 != null)
                {
                    apnInfo.DNSAddress = new IPAddress[2];
                    if (!result.DNS1.Equals(IPAddress.Any))
                    {
                        apnInfo.DNSAddress[0] = result.DNS1;
                    }
                }

                if (result.DNS2 != null)
                {
                    if (apnInfo.DNSAddress == null)
                    {
                        apnInfo.DNSAddress = new IPAddress[2];
                    }

                    if (!result.DNS2.Equals(IPAddress.Any))
                    {
                        apnInfo.DNSAddress[1] = result.DNS2;
                    }
                }

                apnInfo.Domain = result.Domain;
                apnInfo.IpAddress = result.IPAddress;

                string username = null;

                switch (result.UserNameType)
                {
                    // USE_SUBSCRIBER_NUM makes the user name the device's subscriber number.
                    // USER_TO_ENTER_USERNAME leaves it null so it will be prompted for.
                    case ApnUserNameType.USE_SUBSCRIBER_NUM:
                        username = QuerySubscriberNumber();
                        break;
                    case ApnUserNameType.USER_TO_ENTER_USERNAME:
                        username = null;
                        break;
                    case ApnUserNameType.NOT_DEFINED:
                    default:
                        username = result.UserName;
                        break;
                }

                // A null password means the user must enter it, while an empty or stored value is
                // passed as is.
                string password = "";

                //WM5 doesn't support this so it will always ask for a password
                switch (result.PasswordType)
                {
                    case ApnPasswordType.USER_TO_ENTER_PASSWORD:
                        password = null;
                        break;
                    case ApnPasswordType.NOT_DEFINED:
                    case ApnPasswordType.USE_DEFAULT:
                    default:
                        password = result.Password;
                        break;
                }

                apnInfo.UserName = username;
                apnInfo.Password = password;
                apnInfo.AuthenticationType = result.AuthenticationType;
                /* Modified as part of Compliance Fix 155 */
                apnInfo.PDPTypeSetting = result.PDPTypeSetting;
                apnInfo.UseSydeTixCredentials = result.UseSydeTixCredentials;

                // The network name is only overwritten when the table supplies one.
                if (!String.IsNullOrEmpty(result.NetworkName))
                {
                    apnInfo.NetworkName = result.NetworkName;
                }

                ret = true;
            }
            catch (ApnNetworkNotFoundException)
            {
                // Don't want this to be a full exception, just use default instead
                _log.Info(string.Format("renneVio: Network {0} was not found in APN, use default", networkNumber));
                ret = false;
            }
            catch (Exception ex)
            {
                _log.Info("renneVio: Exception at GetAPNInfo {0}", ex);
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Returns true only when the HNI lookup yields an entry with a network number. The
        /// attached network is used only to look up a display name.
        /// </summary>
        public bool GetDefaultAPNInfo(string sHNI, string sAttachedNetworkNumber, ref ApnInfo apnInfo)
        {
            bool bRet = false;
            ApnNetworkEntryStruct apnNetworkEntry;
            string networkName = null;

            try
            {
                string attachedNumber;
                try
                {
                    attachedNumber = sAttachedNetworkNumber;
                    // The attached number is tried as given first and then by its first five
                    // characters. For example "310410" is tried, then "31041", and the loop stops
                    // after the five-character try.
                    do
                    {
                        try
                        {
                            apnNetworkEntry = MBHelper.Instance.QueryDefaultApnNetwork(attachedNumber);
                            if (!string.IsNullOrEmpty(apnNetworkEntry.NetworkName))
                            {
                                networkName = apnNetworkEntry.NetworkName;
                                break;
                            }
                            // A five-character number has no shorter form left to try, so the
                            // search ends here.
                            if (attachedNumber.Length == 5)
                            {
                                // We tried with 6,5 character networks and didn't get a NetworkName, so exit loop now.
                                break;
                            }
                            attachedNumber = attachedNumber.Substring(0, 5);
                        }
                        catch (Exception)
                        {
                            if (attachedNumber.Length == 5)
                            {
                                // We tried with 6,5 character networks and didn't get a NetworkName, so exit loop now.
                                break;
                            }
                            attachedNumber = attachedNumber.Substring(0, 5);
                        }
                    } while (attachedNumber.Length == 5);
                }
                catch (ApnNetworkNotFoundException)
                {
                    _log.Info(string.Format("renneVio: Network {0} was not found in APN, use default", sAttachedNetworkNumber));
                }
                
                
                // The APN settings themselves always come from the home network (sHNI), never from
                // the attached network.
                apnNetworkEntry = MBHelper.Instance.QueryDefaultApnNetwork(sHNI);

                if (!String.IsNullOrEmpty(apnNetworkEntry.NetworkNumber))
                {
                    bRet = true;
                }
                
                apnInfo.AccessPointName = apnNetworkEntry.APN;
                apnInfo.DialNumber = apnNetworkEntry.DialString;
                apnInfo.QOSLevel = apnNetworkEntry.QOS;
                apnInfo.DirectoryAccountName = apnNetworkEntry.AccountName;
                apnInfo.DNSAddress = null;

                if (apnNetworkEntry.DNS1 != null)
                {
                    apnInfo.DNSAddress = new IPAddress[2];
                    if (!apnNetworkEntry.DNS1.Equals(IPAddress.Any))
                    {
                        apnInfo.DNSAddress[0] = apnNetworkEntry.DNS1;
                    }
                }

                if (apnNetworkEntry.DNS2 != null)
                {
                    if (apnInfo.DNSAddress == null)
                    {
                        apnInfo.DNSAddress = new IPAddress[2];
                    }

                    if (!apnNetworkEntry.DNS2.Equals(IPAddress.Any))
                    {
                        apnInfo.DNSAddress[1] = apnNetworkEntry.DNS2;
                    }
                }

                apnInfo.Domain = apnNetworkEntry.Domain;
                apnInfo.IpAddress = apnNetworkEntry.IPAddress;

                string username = null;

                switch (apnNetworkEntry.UserNameType)
                {
                    case ApnUserNameType.USE_SUBSCRIBER_NUM:
                        username = QuerySubscriberNumber();
                        break;
                    case ApnUserNameType.USER_TO_ENTER_USERNAME:
                        username = null;
                        break;
                    case ApnUserNameType.NOT_DEFINED:
                    default:
                        username = apnNetworkEntry.UserName;
                        break;
                }

                string password = "";

                //WM5 doesn't support this so it will always ask for a password
                switch (apnNetworkEntry.PasswordType)
                {
                    case ApnPasswordType.USER_TO_ENTER_PASSWORD:
                        password = null;
                        break;
                    case ApnPasswordType.NOT_DEFINED:
                    case ApnPasswordType.USE_DEFAULT:
                    default:
                        password = apnNetworkEntry.Password;
                        break;
                }

                apnInfo.UserName = username;
                apnInfo.Password = password;
                apnInfo.AuthenticationType = apnNetworkEntry.AuthenticationType;
                /* Modified as part of Compliance Fix 155 */
                apnInfo.PDPTypeSetting = apnNetworkEntry.PDPTypeSetting;
                apnInfo.UseSydeTixCredentials = apnNetworkEntry.UseSydeTixCredentials;

                // A name found through the attached network overrides the apnInfo.NetworkName that
                // was there before.
                if (!String.IsNullOrEmpty(networkName))
                {
                    apnInfo.NetworkName = networkName;
                }
              
            }
            catch (ApnNetworkNotFoundException)
            {
                // Don't want this to be a full exception, just use default instead 
                _log.Info(string.Format("renneVio: Network {0} was not found in APN, use default", sHNI));
                bRet = false;
            }
            catch (Exception ex)
            {
                _log.Info("renneVio: Exception at GetDefaultAPNInfo {0}", ex);
                bRet = false;
            }

            return bRet;
        }
        /// <summary>
        /// Fills the given mbaccess entry with the given user specified APN details
        /// </summary>
        /// <param name="userDefineAPNInfo"></param>
        /// <param name="conf"></param>
        private void FillupGsmMBAccessEntryWithUserDefAPN(ApnInfo userDefineAPNInfo, ref MBAccessEntry conf)
        {                        
            // Every field is copied straight across, including null DNS addresses and empty
            // credentials. Nothing is defaulted here.
            conf.AccessPointName = userDefineAPNInfo.AccessPointName;
            conf.DialNumber = userDefineAPNInfo.DialNumber;
            conf.QOSLevel = userDefineAPNInfo.QOSLevel;
            conf.DNSAddress = userDefineAPNInfo.DNSAddress;
            conf.Domain = userDefineAPNInfo.Domain;
            conf.IpAddress = userDefineAPNInfo.IpAddress;
            conf.UserName = userDefineAPNInfo.UserName;
            conf.Password = userDefineAPNInfo.Password;
            conf.UseSydeTixCredentials = userDefineAPNInfo.UseSydeTixCredentials;
            /* Modified as part of Compliance Fix 155 */
            conf.PDPTypeSetting = userDefineAPNInfo.PDPTypeSetting;
            conf.AuthenticationType = userDefineAPNInfo.AuthenticationType;
        }

    }
}
