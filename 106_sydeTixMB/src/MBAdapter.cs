/*
 * Keeps the cached device, SIM, radio and network state of a mobile broadband adapter, turns
 * native connect callbacks into a connection status, and publishes link, adapter and notification
 * events through MobilityEngineEventDispatcher. InitDevice creates the scan wait handles, reads
 * capabilities and resume delay, sets the radio, may start SIM-state updates and an SMS poll
 * thread, and then starts the adapter state machine. When SendConnectionEvent sees CONNECTED and
 * the network is attached, a poll thread refreshes network and connection stats every two seconds
 * and fills any missing values from cached ones. It then writes them into the first entry of the
 * available-network list and republishes a copy of that list. Polling stops when the exit event is
 * signalled, the link is lost, or the system is sleeping or hibernating. Background threads share
 * fields under locks on _currentTwwaDeviceInUse, _networkStatLock and _connectionStatLock, and
 * StopAllThreads signals their exit events.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.ManagedTWWA;
using sydeTix.MB.Events;
using sydeTix.NetworkStructs;
using sydeTix.TroubleshootLogger;

namespace sydeTix.MB
{
    public partial class MBAdapter : GenericAdapter, IMBAdapter, IScan, IRadioControl
    {
        #region Private members

        private const String MB_DEFAULT_CONNECTOID_NAME = "TMP_CONNECTOID";
        private const int SCAN_NETWORK_INTERVAL_ON_NET_ATTACHED = 15000;
        /// <summary>
        /// Five seconds; SendConnectionEvent also sleeps this long after a CONNECTED status before
        /// it checks whether the network is attached.
        /// </summary>
        private const int SCAN_NETWORK_INTERVAL_ON_NET_UNATTACHED = 5 * 1000;
        private const int SMS_SEND_MAX_RETRIES = 3;
        private const int SIM_STATUS_MAX_RETRIES = 3;
        private const int SMS_POL_INTERVAL = 60 * 1000;      // 60 seconds
        private const int MBSS_CALLBACK_SUCESSFUL = 1;
        /// <summary>
        /// The constructor sets this true on entry and false only after every member object is
        /// built, so it reads true while construction is unfinished.
        /// </summary>
        private       bool _isDisposed;
        /// <summary>
        /// Set by the connection poll thread: true only when the stats carry no network type and no
        /// earlier type was cached, false whenever a type could be taken from the stats or the
        /// cache.
        /// </summary>
        private       bool _networkTypeUnknown;
        /// <summary>
        /// The connection poll thread resets this to true when it sees the link drop while the
        /// device is still present.
        /// </summary>
        private       bool _canScan                 = true;
        private       bool isDevicePresent          = true;
        private       bool _isProfileConfigEnabled;
        /// <summary>
        /// InitDevice sets this true when it forces the radio on because extended radio selection
        /// is not available.
        /// </summary>
        private       bool _bRadioState;

        private IAppLog            _log;
        private ITroubleShootLog   _troubleShootLog;
        private String             _softwareVersion              = String.Empty;
        private String             _hardwareVersion              = String.Empty;
        private String             _subscriberNumber             = String.Empty;
        private String             _manualModePreferredNetworkNumber = String.Empty;
        private NetworkTypeEnum    _currentNetworkType           = NetworkTypeEnum.UNKNOWN;
        private ConnectionStatusEnum _connectionStatus;
        /// <summary>
        /// The last real network type, stored as a byte. The poll thread falls back to it when a
        /// query reports UNKNOWN or NA or leaves the type out, so a brief gap in reporting does not
        /// blank the type.
        /// </summary>
        private byte                 _nCachedNetworkType         = (byte)NetworkTypeEnum.UNKNOWN;
        private uint                 _sqmBytesTransmitted;
        private uint                 sqmBytesReceived;
        private String               _sqmAPNName                 = null;
        private bool                 _usingUserDefinedAPN;
        private short                _iRSCP                      = 0;
        private short                _iEcio                      = 0;
        private short                _iRSSI                      = 0;
        private short                _iRSRP                      = 0;
        private short                _iRSRQ                      = 0;
        /// <summary>
        /// InitDevice fills this and the hardware state below through GetMBRadioStateEx; a software
        /// state of Off there triggers a SIM-state update.
        /// </summary>
        private EnumRadioState       _lastSWRadioState;
        private EnumRadioState       _lastHWRadioState;
        /// <summary>
        /// Flag to cancel connect in the middle.
        /// </summary>
        private bool                 _cancelConnect;
        private String               _preferredPlmnList;
        private String               _attachedNetworkNumber;
        private readonly MBDeviceInfo _adapterDeviceInfo;
		/// <summary>
		/// Manual-reset, created in InitDevice and set by StopAllThreads. Once set, it stays
		/// signalled for every waiter until it is reset.
		/// </summary>
		internal ManualResetEvent    _StopScanThread;

        // Callback Delegates
        // The Delegate must  be kept as a reference until such time the marshalling code is unloaded

        public MBSSNotificationDelegate MBSSCallbackDelegate;
        private SMSSendProgressState               _smsProgressState;

        /// <summary>
        /// The poll thread treats entry 0 as the connected network and overwrites its signal, ID,
        /// roaming, bearer and display type. Access is locked on _currentTwwaDeviceInUse, and a
        /// copy is dispatched rather than the list itself.
        /// </summary>
        private List<MBNetwork>      _availableNetworkList;

        /// <summary>
        /// Replaced on each poll by QueryNetworkStats under _networkStatLock; missing fields are
        /// then patched from the cached type, signal and network number.
        /// </summary>
        private MBNetworkStats     _networkStats;
        /// <summary>
        /// Last signal percent a query reported, substituted into stats that arrive without one.
        /// </summary>
        private ushort             _nCachedSignalPercent;
        private MBConnectionStats  _connectionStats;
        private MBNetwork          _currentNetwork;
        private String             _deviceHWSerialNumber = String.Empty;
		private String             _subscriberIdentity   = String.Empty;
        private Dictionary<String, String> _deviceDriverVersions;

        private TwwaDeviceCapabilityStruct _devcap;

        private NetworkModesEnum _currentNetworkMode;
        private EnumMBNetworkRoamingType _currentRoamingStatus;
        private EnumBandType _currentBandType;

        private MBSMSCapability _smsCapabilities;
        /// <summary>
        /// Exit events for the SMS, SIM-status and radio poll threads. Each is created when its
        /// thread is set up, so any of them may still be null when StopAllThreads runs.
        /// </summary>
        private AutoResetEvent  _osSMSPollExit;
        private AutoResetEvent  _osSIMStatusPollExit;
        private AutoResetEvent  _radioPoleExit;
        private Thread          _RadioPollThread;
        private Thread          _newSMSPollThread;
        private Thread          _simInialize;

        private Thread          _connectionPollThread;

        private AutoResetEvent  _connPollExit;

        /// <summary>
        /// Static, so one value is shared by every MBAdapter instance, and constructing any adapter
        /// resets it to UNKNOWN for all of them.
        /// </summary>
        private static ManualScanCode _manualStatusCode;
        private AutoResetEvent _manualScanDone;

        private MBAdapterStateMachine _mbAdapterStateMachine;
        /// <summary>
        /// InitDevice creates this as a named system event, so any code in the session that opens
        /// the same name gets the same event object.
        /// </summary>
        private EventWaitHandle _scanCompleteEvent;
        private Thread AsyncScanThread;

        /// <summary>
        /// Cleared by EnableNetworkSniff and set by CancelNetworkSniff; the poll thread clears it
        /// again after it reports a lost link.
        /// </summary>
        private bool _isNetworkSniffCancelled;
        /// <summary>
        /// Only records the request in _cancelConnect; nothing in this method acts on a connect
        /// already in progress.
        /// </summary>
        public void SetCancelConnect(bool shouldCancel)
        {
            _cancelConnect = shouldCancel;
        }

        #endregion

        private bool IsNetworkSniffCancelled()
        {
            return _isNetworkSniffCancelled;
        }

        private void EnableNetworkSniff()
        {
            _isNetworkSniffCancelled = false;
        }

        private void CancelNetworkSniff()
        {
            _isNetworkSniffCancelled = true;
        }

        #region AdapterCommon.IMBAdapter implementation

        /// <summary>
        /// Gets AdapterConnectionStatus
        /// </summary>
        public ConnectionStatusEnum AdapterConnectionStatus
        {
            get { return _connectionStatus; }
        }

        public int ConnectionFailureReasonCode { get; set; }

        /// <summary>
        /// Sets AdapterConnectionStatus
        /// </summary>
        public void SetAdapterConnectionStatus(ConnectionStatusEnum status)
        {
            _connectionStatus = status;
        }

        /// <summary>
        /// Signals every exit event that has been created and returns at once without joining any
        /// thread. The AutoResetEvents keep a signal until one wait consumes it, so a thread that
        /// has not yet started waiting still sees it. A new handle created later by
        /// StartConnectionPollThread or AsyncUpdateSIMState replaces the old one and starts
        /// unsignalled.
        /// </summary>
        public void StopAllThreads()
        {
            if (_connPollExit != null)
            {
                _connPollExit.Set();
            }
            if (_osSMSPollExit != null)
            {
                _osSMSPollExit.Set();
            }
            if (_radioPoleExit != null)
            {
                _radioPoleExit.Set();
            }
            if (_osSIMStatusPollExit != null)
            {
                _osSIMStatusPollExit.Set();
            }
			if (_StopScanThread != null)
            {
                _StopScanThread.Set();
            }
        }

        #endregion


        #region Update network info and SMS info

        #endregion

        #region Miscellaneous methods

        /// <summary>
        /// Marshals a managed object into unmanaged memory
        /// </summary>
        /// <param name="Data">The object to be marshaled. The object must be a structure or an instance of a formatted class</param>
        /// <returns>A pointer to unmanaged memory containing the marshaled data</returns>
        /// <remarks>
        /// Unmanaged memory allocated to the called using AllocHGlobal will
        /// have to be freed by the calling to the reverse marshaler which is
        /// the FreeUnmangedMemory
        /// </remarks>
        private IntPtr AllocUnmnagedMemoryForMarshaling(object Data)
        {
            // The block is sized from the object's runtime type and filled by StructureToPtr.
            // fDeleteOld is false because freshly allocated memory holds no earlier structure to
            // release. The caller owns the pointer and must pass it to FreeUnmangedMemory with the
            // same type.
            Type t = Data.GetType();
            IntPtr ptrData = IntPtr.Zero;
            ptrData = Marshal.AllocHGlobal(Marshal.SizeOf(Data.GetType()));
            Marshal.StructureToPtr(Data, ptrData, false);
            return ptrData;
        }

        /// <summary>
        /// Releases unmanaged memory that allocated through AllocUnmnagedMemoryForMarshaling
        /// </summary>
        /// <param name="ptrData">The unmanaged pointer to the memory to be freed</param>
        /// <param name="type">Type of the structure represented by the unmanaged memory pointer</param>
        /// <remarks>
        /// The unamanged memory pointed by ptrData needs to be allocated by 
        /// AllocUnmnagedMemoryForMarshaling function in the caller
        /// </remarks>
        private void FreeUnmangedMemory(ref IntPtr ptrData, Type type)
        {
            // DestroyStructure first frees any unmanaged memory the marshaler allocated for
            // reference fields inside the block, and then the block itself is released. Because
            // the pointer is zeroed through ref, a second call on the same variable, or a call
            // with a zero pointer, frees nothing.
            if (ptrData != IntPtr.Zero)
            {
                Marshal.DestroyStructure(ptrData, type);
                Marshal.FreeHGlobal(ptrData);
            }
            ptrData = IntPtr.Zero;
        }

        #endregion

        #region Connection/Disconnect

        /// <summary>
        /// Native-facing entry: the raw codes are cast to enums without range checks, and the error
        /// text is read up to its first null character. For a zero pointer, PtrToStringUni gives
        /// null, which ConnectCallback logs as "NONE".
        /// </summary>
        private void TWWA_ConnectCallback(UInt32 nMessage, UInt32 nConnectError, IntPtr szConnectError,
                                          UInt16 cbSizeOfConnectError)
        {
            String errStr = Marshal.PtrToStringUni(szConnectError);
            ConnectStatusEnum msg = (ConnectStatusEnum)nMessage;
            TwwaReasonCodeEnum err = (TwwaReasonCodeEnum)nConnectError;
            ConnectCallback(msg, err, errStr);
        }

        private void ConnectCallback(ConnectStatusEnum msg, TwwaReasonCodeEnum error, String errStr)
        {
            _log.Info("renneVio: TWWA Connection Callback: msg: {0}, err: {1}, errStr: {2}", msg, error, errStr);
            string log = String.Empty;
            string status = String.Empty;

            // Example: error text "a,b" is logged as "a b", while null or empty text is logged as
            // "NONE".
            if (String.IsNullOrEmpty(errStr))
            {
                log = "NONE";
            }
            else
            {
                //sydeTixExternalRepresentation supports comma-separated file format
                //for log
                log = errStr.Replace(',', ' ');
            }
            // Only CONNECTING, AUTHENTICATING, AUTHENTICATED and AUTHENTICATION_FAILED change
            // _connectionStatus. START, COMPLETED, FAILED and CONNECTED are only logged, and any
            // other message value matches no case and does nothing.
            switch (msg)
            {
                case ConnectStatusEnum.TWWA_SVC_CONNECTING:
                    _troubleShootLog.TroubleshootInfo("MB_CONNECTING_MSG", "Connecting", log);
                    _connectionStatus = ConnectionStatusEnum.CONNECTING;
                    break;

                case ConnectStatusEnum.TWWA_SVC_AUTHENTICATING:
                    _troubleShootLog.TroubleshootInfo("MB_CONNECTING_MSG", "Authenticating", log);
                    _connectionStatus = ConnectionStatusEnum.AUTHENTICATING;
                    break;

                case ConnectStatusEnum.TWWA_SVC_AUTHENTICATED:
                    _troubleShootLog.TroubleshootInfo("MB_CONNECTING_MSG", "Authenticated", log);
                    _connectionStatus = ConnectionStatusEnum.AUTHENTICATED;
                    break;

                case ConnectStatusEnum.TWWA_SVC_AUTHENTICATION_FAILED:
                    _troubleShootLog.TroubleshootInfo("MB_CONNECTING_MSG", "Failed to Authenticate", log);
                    _connectionStatus = ConnectionStatusEnum.FAIL_AUTHENTICATION;
                    break;

                case ConnectStatusEnum.TWWA_SVC_START:
                    _troubleShootLog.TroubleshootInfo("MB_CONNECTING_MSG", "Start", log);
                    break;

                case ConnectStatusEnum.TWWA_SVC_COMPLETED:
                    _troubleShootLog.TroubleshootInfo("MB_CONNECTING_MSG", "Completed", log);
                    break;

                case ConnectStatusEnum.TWWA_SVC_FAILED:
                    _troubleShootLog.TroubleshootInfo("MB_CONNECTING_MSG", "Failed", log);
                    break;

                case ConnectStatusEnum.TWWA_SVC_CONNECTED:
                    _troubleShootLog.TroubleshootInfo("MB_CONNECTING_MSG", "Connected", log);
                    break;
            }
        }

        #endregion

        #region Event sending methods

        /// <summary>
        /// The three SendEvent overloads share one body; the compiler picks one by the event's
        /// static type. Each logs the name, adapter GUID and network name, then hands the event to
        /// the dispatcher.
        /// </summary>
        private void SendEvent(AbstractLinkConnectedEvent evt)
        {
            String s = String.Format("renneVio: send event: {0} on device {1}, network: {2}",
                evt.Name, evt.AdapterGUID, evt.NetworkName);
            _log.Info(s);

            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }

        private void SendEvent(AbstractLinkSensedEvent evt)
        {
            String s = String.Format("renneVio: send event: {0} on device {1}, network: {2}",
                evt.Name, evt.AdapterGUID, evt.NetworkName);
            _log.Info(s);

            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }

        private void SendEvent(AbstractLinkDisconnectedEvent evt)
        {
            String s = String.Format("renneVio: send event: {0} on device {1}, network: {2}",
                evt.Name, evt.AdapterGUID, evt.NetworkName);
            _log.Info(s);

            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }

        /// <summary>
        /// Same pattern for adapter-level events, which are logged with the adapter name instead of
        /// a network name.
        /// </summary>
        private void SendDeviceEvent(AbstractAdapterEvent evt)
        {
            String s = String.Format("renneVio: send event: {0} on device {1}", evt.Name, evt.AdapterName);
            _log.Info(s);

            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }

        private void SendNotificationEvents(AbstractNotificationEvents evt)
        {
            _log.Info("renneVio: Sending Notification Event");
            MobilityEngineEventDispatcher.DispatchEvent(evt);
        }

        #endregion

        #region Connections Threads

        /// <summary>
        /// A fresh exit event is created each time and stored before the thread starts, so the poll
        /// loop builds its wait array from this handle. StopAllThreads reaches only the handle
        /// stored last.
        /// </summary>
        private void StartConnectionPollThread()
        {
            _connPollExit = new AutoResetEvent(false);
            _connectionPollThread = ManagedThread.CreateThread("MBConnectionPoller", ConnectionPollCB);
            _connectionPollThread.Start();
        }

        /// <summary>
        /// Runs the connected-state poll loop, one pass about every two seconds; any exception is
        /// logged and ends the thread.
        /// </summary>
        private void ConnectionPollCB()
        {
            try
            {
                WaitHandle[] evts = { _connPollExit };
                int waitTimeout = 2000;
                do
                {
                    // The link is gone: after a 500 ms pause, a disconnect is reported and
                    // sniffing and scanning are re-enabled, but only if the device is still
                    // present. Either way the loop ends.
                    if (!IsMBConnected())
                    {
                        Thread.Sleep(500);

                        if (IsCurrentDevicePresent(_currentTwwaDeviceInUse))
                        {
                            String deviceFriendlyName = DeviceInfo.FriendlyName;

                            SendEvent(new MBDisconnectedEvent("LinkDisconnected", _adapterDeviceInfo.Id,
                                deviceFriendlyName, _currentNetwork.NetworkName));
                            MobilityEngineEventDispatcher.DispatchEvent(new _MBAdapterDisconnectedEvent());

                            //enable network sniff
                            EnableNetworkSniff();

                            _canScan = true;
                        }
                        break;
                    } // end if IsMBConnected()

                    // If the system is sleeping or hibernating, no query is made and the loop
                    // ends.
                    lock (_networkStatLock)
                    {
                        if (!MBHelper.GetSleepHibernateState())
                        {
                            _networkStats = QueryNetworkStats();
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (_networkStats != null)
                    {
                        if (_networkStats.HasCurrentNetworkType)
                        {
                            // Example: if a query reports UNKNOWN while an earlier poll cached a
                            // real type, both _currentNetworkType and the stats object are
                            // rewritten with the cached type.
                            if (_networkStats.CurrentNetworkType != NetworkTypeEnum.UNKNOWN &&
                                _networkStats.CurrentNetworkType != NetworkTypeEnum.NA)
                            {
                                _nCachedNetworkType = (byte)_networkStats.CurrentNetworkType;
                                _currentNetworkType = _networkStats.CurrentNetworkType;
                            }
                            else
                            {
                                _currentNetworkType = (NetworkTypeEnum)_nCachedNetworkType;

                                _networkStats.CurrentNetworkType = (NetworkTypeEnum)_nCachedNetworkType;
                            }

                            _networkTypeUnknown = false;
                            _log.Info("renneVio: Current connected Network type: {0}", _currentNetworkType);
                        }
                        else if (_nCachedNetworkType == (byte)NetworkTypeEnum.UNKNOWN)
                        {
                            _networkTypeUnknown = true;
                        }
                        else
                        {
                            _currentNetworkType = (NetworkTypeEnum)_nCachedNetworkType;
                            _networkStats.CurrentNetworkType = (NetworkTypeEnum)_nCachedNetworkType;
                            _log.Info("renneVio: network type known : {0}", _nCachedNetworkType);
                            _networkTypeUnknown = false;
                        }

                        // Example: if one poll reports 70 percent and the next omits the signal,
                        // the second poll's stats are marked as having a signal and given 70.
                        if (_networkStats.HasSignalPercent)
                        {
                            _nCachedSignalPercent = _networkStats.SignalPercent;
                        }
                        else
                        {
                            _networkStats.HasSignalPercent = true;
                            _networkStats.SignalPercent = _nCachedSignalPercent;
                        }

                        Int32 networkID = 0;
                        // The ID is accepted only if it parses as an Int32. "12345" is copied into
                        // the current network and passed to AllowNetwork, while an empty,
                        // non-numeric or out-of-range value is replaced by the current network's
                        // number.
                        if (_networkStats.HasNetworkID && Int32.TryParse(_networkStats.NetworkID, out networkID))
                        {
                            _currentNetwork.NetworkNumber = _networkStats.NetworkID;
                            AllowNetwork(_networkStats.NetworkID);
                        }
                        else
                        {
                            _networkStats.HasNetworkID = true;
                            _networkStats.NetworkID = _currentNetwork.NetworkNumber;
                        }



                        // Locked on the same object that UpdateSIMStateEx holds while clearing the
                        // list, so the count check and the writes to entry 0 cannot interleave
                        // with that clear.
                        lock (_currentTwwaDeviceInUse)
                        {
                            if (_availableNetworkList != null && _availableNetworkList.Count > 0)
                            {
                                _availableNetworkList[0].SignalStrength = _networkStats.SignalPercent;
                                _availableNetworkList[0].NetworkNumber = _networkStats.NetworkID;
                                _availableNetworkList[0].RoamingStatus = _currentRoamingStatus;

                                _log.Info("renneVio: Signal strength of current connected network name & network id ({0},{1}) : ({2})",
                                    _currentNetwork.NetworkName, _networkStats.NetworkID, _networkStats.SignalPercent);
                            }
                        }
                    }
                    else
                    {
                        _log.Info("renneVio: Failed to QueryNetworkStats while connected");
                    }

                    // Refreshes the bearer and display text of the connected entry, but ends the
                    // loop instead if the system is sleeping or hibernating.
                    lock (_currentTwwaDeviceInUse)
                    {
                        if (!MBHelper.GetSleepHibernateState())
                        {
                            if (_availableNetworkList != null && _availableNetworkList.Count > 0)
                            {
                                _availableNetworkList[0].BearerType = GetBearerTypeText();
                                _availableNetworkList[0].FriendlyNetworkType = GetNetworkBearerDisplayText();
                            }
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Connection statistics are queried under their own lock, and the loop also
                    // ends here on sleep or hibernation.
                    lock (_connectionStatLock)
                    {
                        if (!MBHelper.GetSleepHibernateState())
                        {
                            QueryConnectionStat();
                        }
                        else
                        {
                            break;
                        }
                    }

                    // A copy of the list is dispatched so that receivers do not hold the list this
                    // thread keeps changing.
                    lock (_currentTwwaDeviceInUse)
                    {
                        if (_availableNetworkList != null && _availableNetworkList.Count > 0)
                        {
                            MobilityEngineEventDispatcher.DispatchEvent(
                                new MBNetworksAvailableEvent(CopyNetworkListFrom(_availableNetworkList),
                                                             _adapterDeviceInfo.Id));
                        }
                    }

                    // Waits up to 2000 ms; index 0 means the exit event was signalled, and a
                    // timeout starts the next pass.
                    int triggered = WaitHandle.WaitAny(evts, waitTimeout, false);

                    // WaitHandle.WaitAny returns the index of the signalled wait handle;
                    // index 0 is the exit event, which ends polling.
                    // WaitHandle.WaitTimeout: 258. In this case, connection is still active
                    if ((triggered == WaitHandle.WaitTimeout) || (triggered != 0))
                    {
                        // continue
                    }
                    else
                    {
                        break;
                    }
                } while (true);

                // Whatever ended the loop, a disconnect event is fired if IsConnected still
                // reports a connection.
                if (IsConnected())
                {
                    FireDisconnectEvent();
                }

            }
            catch (Exception e)
            {
                _log.Error("Exception in ConnectPollCB.Details:{0}", e);
            }
        }

        #endregion

        #region ip address stuff

        /// <summary>
        /// Get the adapter's IPAddress
        /// </summary>
        /// <returns>IP address</returns>
        public bool GetIPAddress(ref string ipAddress)
        {
            // Returns false, leaving ipAddress unchanged, when there is no connection, the native
            // query fails or an exception occurs.
            bool Ret = false;
            try
            {
                if (IsConnected())
                {
                    TWWAIPADDR ipAddrStruct = new TWWAIPADDR();
                    ipAddrStruct.cbSize = (uint)Marshal.SizeOf(typeof(TWWAIPADDR));

                    TwwaReasonCodeEnum serviceCallRetVal = TwwaReasonCodeEnum.TWWA_SUCCESS;
                    serviceCallRetVal = ManagedTWWAWrapper.QueryIPAddress(ref ipAddrStruct);

                    if (serviceCallRetVal == TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        StringBuilder sb = new StringBuilder();
                        foreach (byte b in ipAddrStruct.byIP)
                        {
                            if (b != (byte)0)
                            {
                                Char ch = Convert.ToChar(b);
                                sb.Append(ch);
                            }
                        }
                        ipAddress = sb.ToString();
                        Ret = true;
                    }
                }
            }
            catch (Exception e)
            {
                _log.Info("renneVio: Exception at GetIPAddress {0}", e);
            }

            return Ret;

        }
        #endregion

        #region Methods for connecting, disconnecting and connection callback
        /// <summary>
        /// send the adapter connect event by the code returned
        /// </summary>
        /// <param name="status"></param>
        private void SendConnectionEvent(ConnectionStatusEnum status)
        {
            // Maps a connection status to the matching link event. Statuses other than the four
            // handled ones are logged and dropped.
            String deviceFriendlyName = DeviceInfo.FriendlyName;
            Logic.Assert(!string.IsNullOrEmpty(deviceFriendlyName), "MB Adapter: no FriendlyName");
            switch (status)
            {
                case ConnectionStatusEnum.CONNECTING:
                    SendEvent(new MBConnectingEvent("LinkConnecting", _adapterDeviceInfo.Id,
                        deviceFriendlyName, _currentNetwork.NetworkName));
                    break;

                // Blocks the caller for five seconds before checking attachment. Only an attached
                // network starts the poll thread and reports LinkConnected; otherwise
                // LinkDisconnected is sent even though the status was CONNECTED.
                case ConnectionStatusEnum.CONNECTED:
                    // Wait for some time before checking network is attached
                    Thread.Sleep(SCAN_NETWORK_INTERVAL_ON_NET_UNATTACHED);
                    bool isNetworkAttached = IsMBConnected();

                    if (isNetworkAttached)
                    {
                        StartConnectionPollThread();
                        SendEvent(new MBConnectedEvent("LinkConnected", _adapterDeviceInfo.Id, 
                            deviceFriendlyName, _currentNetwork.NetworkName));
                    }
                    else
                    {
                        SendEvent(new MBDisconnectedEvent("LinkDisconnected", _adapterDeviceInfo.Id,
                             deviceFriendlyName, _currentNetwork.NetworkName));
                    }
                    break;

                case ConnectionStatusEnum.DISCONNECTING:
                    SendEvent(new MBDisconnectingEvent("LinkDisconnecting", _adapterDeviceInfo.Id,
                        deviceFriendlyName, _currentNetwork.NetworkName));
                    break;

                case ConnectionStatusEnum.DISCONNECTED:
                    SendEvent(new MBDisconnectedEvent("LinkDisconnected", _adapterDeviceInfo.Id,
                        deviceFriendlyName, _currentNetwork.NetworkName));
                    break;

                default:
                    _log.Info("renneVio:: ignore this status {0}, do not send event", status);
                    break;
            }
        }
        #endregion
        /// <summary>
        /// Constructor for MBAdapter inheriting from GenericAdapter
        /// </summary>
        /// <param name="info">Device object to derive device information</param>
        internal MBAdapter(MBDeviceInfo info)
            : base(info)
        {
            // Builds every cached object up front, so the stats, network and list fields are never
            // null after construction, and copies the device info rather than keeping the caller's
            // instance.
            _log = new AppLog("", true);
            _troubleShootLog = new TroubleshootLog();
            _isDisposed = true;

            _log.Info("renneVio: MB adapter initialized");

            _adapterDeviceInfo           = new MBDeviceInfo(info);
            _currentNetwork              = new MBNetwork();
            _networkStats                = new MBNetworkStats();
            _connectionStats             = new MBConnectionStats();
            _smsCapabilities             = new MBSMSCapability();
            _deviceDriverVersions        = new Dictionary<string, string>();
            _availableNetworkList        = new List<MBNetwork>();
            _isDisposed                  = false;

            _manualScanDone              = new AutoResetEvent(false);
            _manualStatusCode            = ManualScanCode.UNKNOWN;
            _log.Info("renneVio: adapter object initialized, " + _adapterDeviceInfo.FriendlyName);
        }

        /// <summary>
        /// Always creates a new SIM-status exit event, even when an update thread is already
        /// running, but starts a thread only if none is recorded. The thread clears _simInialize
        /// when it finishes, which allows the next start.
        /// </summary>
        private void AsyncUpdateSIMStateEx(bool bSetMBPref = true)
        {
            _osSIMStatusPollExit = new AutoResetEvent(false);

            if(_simInialize == null)
            {
	            _simInialize = ManagedThread.CreateThread("UpdateSIMStateExt", UpdateSIMStateEx);
	            _simInialize.Start(bSetMBPref);
            }

        }

        /// <summary>
        /// True for the listed PIN-required states and the two unhandled-state values; any other
        /// status, including UNKNOWN, gives false.
        /// </summary>
        public bool IsSIMStateUnHandled()
        {
            bool bRet = false;

            switch(GetCachedSimStatus())
            {
                case SIMStatusEnum.CUSTOM_PIN_REQUIRED:
                case SIMStatusEnum.PIN2_REQUIRED:

                case SIMStatusEnum.DEVICE_SIM_PIN_REQUIRED:
                case SIMStatusEnum.DEVICE_FIRST_SIM_PIN_REQUIRED:

                case SIMStatusEnum.NETWORK_PIN_REQUIRED:
                case SIMStatusEnum.NETWORK_SUBSET_PIN_REQUIRED:
                case SIMStatusEnum.SVC_PROVIDER_PIN_REQUIRED:
                case SIMStatusEnum.CORPORATE_PIN_REQUIRED:
                case SIMStatusEnum.SUBSIDY_PIN_REQUIRED:

                case SIMStatusEnum.UNHANDLED_SIM_STATE:
                case SIMStatusEnum.KNOWN_UNHANDLED_SIM_STATE:
                    bRet = true;
                    break;
                default:
                    bRet = false;
                    break;
            };

            return bRet;
        }

        /// <summary>
        /// Runs on the background thread started by AsyncUpdateSIMStateEx, after a one-second
        /// pause. A known, handled SIM state requests a pre-scan check and publishes an emptied
        /// network list. The SIM-state event is always fired. Mode, bearer and band preferences are
        /// applied only when requested, the SIM state is unknown or unhandled, and the device is
        /// serviceable.
        /// </summary>
        private void UpdateSIMStateEx(Object oSetMBPref)
        {
            this._log.Info("renneVio: UpdateSIMStateEx enter");
            bool bSetMBPref = (bool)oSetMBPref;

            Thread.Sleep(1000);
            if(GetCachedSimStatus() != SIMStatusEnum.UNKNOWN && !IsSIMStateUnHandled())
            {
                lock(_currentTwwaDeviceInUse)
                {
                    MobilityEngineEventDispatcher.DispatchEvent(
                        new _MBAdapterPreScanCheckRequestEvent());

                    _availableNetworkList.Clear();
                    
                    MobilityEngineEventDispatcher.DispatchEvent(
                        new MBNetworksAvailableEvent(CopyNetworkListFrom(_availableNetworkList),
                                                                         _adapterDeviceInfo.Id));
                }
            }

            FireUpdateSIMStateEvent();

            if(bSetMBPref)
            {
                if(GetCachedSimStatus() == SIMStatusEnum.UNKNOWN || IsSIMStateUnHandled())
                {
                    if(IsDeviceServicable())
                    {
                        SetNetworkModePreference();
                        SetBearerPreference();
                        SetBandPreference();
                    }
                }
            }

            //Update SIM state DONE

            this._log.Info("renneVio: UpdateSIMStateEx Exit");
            // Clearing the field lets AsyncUpdateSIMState or AsyncUpdateSIMStateEx start another
            // update thread.
            _simInialize = null;
        }

        private void AsyncUpdateSIMState()
        {
            _osSIMStatusPollExit = new AutoResetEvent(false);

            if(_simInialize == null)
            {
	            _simInialize = ManagedThread.CreateThread("UpdateSIMState", UpdateSIMState);
	            _simInialize.Start();
            }
        }

        /// <summary>
        /// Like UpdateSIMStateEx, but it refreshes the SIM lock cache first, does not pause, does
        /// not clear the network list, and always considers applying the preferences.
        /// </summary>
        private void UpdateSIMState()
        {
            this._log.Info("renneVio: UpdateSIMState enter");

            updateSIMLockStateCache();

            if(GetCachedSimStatus() != SIMStatusEnum.UNKNOWN && !IsSIMStateUnHandled())
            {
                MobilityEngineEventDispatcher.DispatchEvent(
                    new _MBAdapterPreScanCheckRequestEvent());
            }

            FireUpdateSIMStateEvent();

            if(GetCachedSimStatus() == SIMStatusEnum.UNKNOWN || IsSIMStateUnHandled())
            {
                if(IsDeviceServicable())
                {
                    SetNetworkModePreference();
                    SetBearerPreference();
                    SetBandPreference();
                }
            }

            //Update SIM state DONE

            this._log.Info("renneVio: UpdateSIMState Exit");
            _simInialize = null;
        }

        /// <summary>
        /// Initializes MB device.
        /// Performs 
        ///    Get adapter capabilities
        ///    Updated SIM State
        ///    Update Radio State
        ///    Set New SMS Pol thread
        /// </summary>

        private void InitDevice()
        {
            // The scan handles must exist before anything below can start scanning. Capabilities
            // are read first because _devcap and _smsCapabilities decide the radio and SMS
            // branches further down.
            _scanCompleteEvent = new EventWaitHandle(false, EventResetMode.ManualReset, "_scanCompleteEvent");
            _StopScanThread = new ManualResetEvent(false);
            /* Should start with unknown SIM pin lock state */
            PinLockState = SIMStatusEnum.UNKNOWN;

            this._log.Info("renneVio: InitDevice called for DeviceID {0}", _currentTwwaDeviceInUse.Id);

            /* Init device capabilites */
            GetDeviceCapabilities();

            /* Get Profile Configuration Details */
            GetIsProfileConfilEnabled();

            Int32 nResumeDealy = 0;
            // The resume delay is read from the native layer and handed to MBHelper; it stays 0 if
            // the call leaves it unchanged.
            ManagedTWWAWrapper.GetResumeDelay(ref nResumeDealy);
            MBHelper.Instance.SetResumeDelayTime(nResumeDealy);

            // With extended radio control allowed, the current states are read and the user's
            // radio preference is applied. The SIM is updated only when the software radio was
            // off, and radio polling continues in the background. Otherwise the radio is forced on
            // and the SIM state is updated.
            if(_devcap.bExRadioEnable && MBHelper.Instance.IsMBRadioSelectionAllowed())
            {
                GetMBRadioStateEx(ref _lastSWRadioState, ref _lastHWRadioState);
                this._log.Info("renneVio: setting MBRadio user preference");
                SetMBRadioPreference();

                if(_lastSWRadioState == EnumRadioState.Off)
                {
                    AsyncUpdateSIMState();
                }
                AsyncUpdateRadioState();
            }
            else
            {
	            this._log.Info("renneVio: setting MBRadio to ON");
	            SetRadioState(EnumRadioState.On);
	            _bRadioState = true;
                AsyncUpdateSIMState();
            }

            // New SMS Polling thread
            if(_smsCapabilities.Receive && MBHelper.Instance.IsSMSEnabled())
            {
	            _osSMSPollExit = new AutoResetEvent(false);
	            _newSMSPollThread = ManagedThread.CreateThread("NewSMSPoller", NewSMSPoll);
	            _newSMSPollThread.Start();
            }
            else
            {
	            _log.Info("renneVio: NewSMSPoller not started: Profile does not have SMS Enabled");
            }
            QueryDeviceHwSwDriverVersions();
            StartAdapterStateMachine();
        }

        private void FireUpdateSIMStateEvent()
        {
            // we don't need to update SIMStatusEnum for CDMA family
            if (!IsCDMAFamily)
            {
                MobilityEngineEventDispatcher.DispatchEvent(
                    new UpdateSIMStateEvent("UpdateSIMState",
                        _currentTwwaDeviceInUse.Id, _currentTwwaDeviceInUse.FriendlyName));
            }
        }

        private void FireUpdateMBRadioStateEvent()
        {
            // we don't need to update the MB radio state for CDMA family
            if (!IsCDMAFamily)
            {
                MobilityEngineEventDispatcher.DispatchEvent(
                    new UpdateMBRadioStateEvent("UpdateMBRadioState",
                        _currentTwwaDeviceInUse.Id, _currentTwwaDeviceInUse.FriendlyName));
            }
        }

        #region Miscellaneous methods

        /// <summary>
        /// The drivers dictionary is returned as the same instance the adapter holds, so callers
        /// see later changes to it and their own changes affect the adapter.
        /// </summary>
        public void GetDeviceHwSwDriverVersions(
            out string swVersion,
            out string hwVersion,
            out Dictionary<string, string> drvVersions)
        {
            swVersion = _softwareVersion;
            hwVersion = _hardwareVersion;
            drvVersions = _deviceDriverVersions;
        }
        #endregion
    }
}
