/*
 * Wraps calls into ManagedTWWAWrapper for a mobile broadband device. It reads identity values
 * (subscriber number, hardware serial, an IMSI read), refreshes connection statistics, runs
 * network scans, performs SIM PIN, PUK and MEP lock operations, and queries radio state. Most
 * device calls run while holding a lock on _currentTwwaDeviceInUse, which also guards
 * _availableNetworkList, so they are serialized against each other. Every SIM-changing operation
 * calls the wrapper, then updateSIMLockStateCache, which polls QuerySIMStatus and sometimes
 * GetSIMLockStatus to refresh PinLockState and PinEnableState. Results reach the engine as
 * MobilityEngineEventDispatcher events, and poll waits end early when _osSIMStatusPollExit is
 * signalled.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using sydeTix.AdapterCommon;
using System.ServiceProcess;
using sydeTix.BasicStructs;
using sydeTix.ManagedTWWA;
using sydeTix.MB.Events;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.NetworkStructs;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.MB
{
    public partial class MBAdapter : GenericAdapter, IMBAdapter, IScan, IRadioControl
    {
        #region Constructor

        /// <summary>
        /// Returns the cached _subscriberNumber if it has one, otherwise queries the device. Only a
        /// successful query fills the cache, so an empty result from any failure path leads to a
        /// fresh query on the next call.
        /// </summary>
        private String QuerySubscriberNumber()
        {

            // A cached value is returned at once, without checking the SIM state again. This cache
            // holds only the subscriber number.
            if (!String.IsNullOrEmpty(_subscriberNumber))
            {
                return _subscriberNumber;
            }

            // The SIM gate applies only outside the CDMA family. A non-CDMA device must report SIM
            // status OK or an unhandled SIM state, or the method returns an empty string without
            // touching the device.
            if (!IsCDMAFamily)
            {
                if (GetCachedSimStatus() != SIMStatusEnum.OK && !IsSIMStateUnHandled())
                {
                _log.Info("renneVio: SIM Status is not OK, fail to get IMEI number");
                    return String.Empty;
                }
            }
            lock (_currentTwwaDeviceInUse)
            {
                // The same 260 is used for the StringBuilder capacity and for the length passed to
                // the wrapper, so the size the native side is told matches the buffer.
                ushort length = 260;
                StringBuilder imei = new StringBuilder(length);
                TwwaReasonCodeEnum result = ManagedTWWAWrapper.QuerySubscriberNumber(imei, length);

                // Device removal is not logged. It falls through to the empty-string return, the
                // same result as a logged failure.
                if (result == TwwaReasonCodeEnum.ERROR_DEVICE_REMOVED)
                {
                }
                else if (result == TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                 // Only this success path writes the cache. Later calls return this value without
                 // rechecking the SIM.
                 _subscriberNumber = imei.ToString();
                    return imei.ToString();
                }
                else
                {
                 _log.Info("renneVio: MBAdapter: Failed to query sunscriber number");

                }
            return string.Empty;
            }
             }

        /// <summary>
        /// Refreshes _connectionStats from the device, and only while IsConnected() is true. When
        /// disconnected it returns at once and the previous figures stay in place, so GetStatistics
        /// keeps reporting the last values it saw.
        /// </summary>
        private void QueryConnectionStat()
        {
            lock (_currentTwwaDeviceInUse)
            {
                if (!IsConnected())
                {
                    return;
                }

                TwwaConnStatStruct stat = new TwwaConnStatStruct();
                // cbSize carries the struct's marshalled size into the native call and is set
                // before the struct is passed by reference.
                stat.cbSize = (uint) Marshal.SizeOf(typeof(TwwaConnStatStruct));
                TwwaReasonCodeEnum result = ManagedTWWAWrapper.GetConnectionStatistics(ref stat);
                if (result == TwwaReasonCodeEnum.ERROR_DEVICE_REMOVED)
                {
                }
                else if (result == TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                    // Each numeric field is copied only when its b-flag says the device supplied
                    // it. Unflagged fields keep their earlier values.
                    if (stat.bDataRate)
                    {
                        _connectionStats.DataRate = stat.nDataRate;
                    }
                    if (stat.bRxRate)
                    {
                        _connectionStats.RxRate = stat.nRxRate;
                    }
                    // Totals also skip zero, so a reported zero never overwrites an earlier count.
                    // For example, a stored RxTotal of 5000 stays 5000 if the device returns
                    // bRxTotal true with nRxTotal 0.
                    if (stat.bRxTotal && stat.nRxTotal != 0)
                    {
                        _connectionStats.RxTotal = stat.nRxTotal;
                    }
                    if (stat.bTimeConnected)
                    {
                        _connectionStats.TimeConnected = stat.nTimeConnected;
                    }
                    if (stat.bTxRate)
                    {
                        _connectionStats.TxRate = stat.nTxRate;
                    }
                    if (stat.bTxTotal && stat.nTxTotal != 0)
                    {
                        _connectionStats.TxTotal = stat.nTxTotal;
                    }

                    // Unlike the numbers, the name and number strings are reset to "" when not
                    // flagged, rather than kept.
                    _connectionStats.ConnectionName = stat.bConnectionName ? stat.szConnectionName : "";
                    _connectionStats.ConnectionNumber = stat.bConnectionNumber ? stat.szConnectionNumber : "";
                }
                else
                {
                    _log.Info("renneVio: MBAdapter: Failed to query connection statistics");
                }
            }
        }

        /// <summary>
        /// Readers get a new MBConnectionStats built from _connectionStats inside
        /// _connectionStatLock, not the shared field itself.
        /// </summary>
        private MBConnectionStats ConnectionStat
        {
            get
            {
                lock (_connectionStatLock)
                {
                    return new MBConnectionStats(_connectionStats);
                }
            }
        }
        #endregion
       
        #region Overrides BaseDefaultAdapterForWwanWireless

        /// <summary>
        /// Maps the last stored statistics, not a fresh device query: RxTotal becomes
        /// BytesReceived, TxTotal becomes BytesSent and DataRate becomes Speed. The figures are
        /// only as current as the last successful QueryConnectionStat.
        /// </summary>
        public override IAdapterStatistics GetStatistics()
        {
            DefaultAdapterStatistics stat = new DefaultAdapterStatistics(DeviceInfo.Id);
            MBConnectionStats conStat = ConnectionStat;
            stat.BytesReceived = conStat.RxTotal;
            stat.BytesSent = conStat.TxTotal;
            stat.Speed = conStat.DataRate;
            return stat;
        }


        #endregion

        /// <summary>
        /// Appends a clone of each cached network to the caller's list under the device lock. It
        /// neither clears the caller's list nor starts a scan, and it always returns ERROR_SUCCESS.
        /// </summary>
        public EnumErrorCode GetScanList(ref NetworkList list)
        {
            lock (_currentTwwaDeviceInUse)
            {
                foreach (MBNetwork av in _availableNetworkList)
                {
                    // The MBNetwork is cast to Network so Clone can be called, and Clone's object
                    // result is cast back to Network before it is added.
                    list.Add((Network) ((Network) av).Clone());
                }
            }

            return EnumErrorCode.ERROR_SUCCESS;
        }

        /// <summary>
        /// The state machine is created, initialized and synchronously started only when none
        /// exists. The startup request event is dispatched on every call, even when a machine is
        /// already running.
        /// </summary>
        private void StartAdapterStateMachine()
        {
            if (_mbAdapterStateMachine == null)
            {
                _mbAdapterStateMachine =
                    new MBAdapterStateMachine("MBAdapterStateMachine", typeof (MBAdapterStateMachine.MBAdapterState));
                _mbAdapterStateMachine.Initialize(this);
                _mbAdapterStateMachine.SyncStart();
            }

            MobilityEngineEventDispatcher.DispatchEvent(new _MBAdapterStartupRequestEvent());
        }

        /// <summary>
        /// Cancel runs before Stop, and the field is then nulled so that a later
        /// StartAdapterStateMachine builds a fresh machine.
        /// </summary>
        private void StopAdapterStatemachine()
        {
            if (_mbAdapterStateMachine != null)
            {
                _mbAdapterStateMachine.Cancel();
                _mbAdapterStateMachine.Stop();
                _mbAdapterStateMachine = null;
            }
        }

        
        /// <summary>
        /// _StopScanThread is checked without blocking at entry, just before the refresh and in the
        /// catch. Whenever it is set, the method returns ERROR_SUCCESS and does no work. Scanning
        /// also needs _canScan and no cancelled network sniff; failing either skips straight to the
        /// final log line and ERROR_CANNOT_SCAN_AT_THIS_TIME, and no event is sent.
        /// </summary>
        public EnumErrorCode Scan()
        {
            if (_StopScanThread.WaitOne(0) == true)
            {
                return EnumErrorCode.ERROR_SUCCESS;
            }
            if (_canScan && !IsNetworkSniffCancelled())
            {
                if (IsDeviceServicable())
                {
                    try
                    {
                        _log.Info("renneVio: Calling RefreshAvailableNetworkList()");

                        if (_StopScanThread.WaitOne(0) == true)
                        {
                            return EnumErrorCode.ERROR_SUCCESS;
                        }
                        // A refresh that completes returns success. Any exception thrown by the
                        // refresh is handled below.
                        RefreshAvailableNetworkList();
                        return EnumErrorCode.ERROR_SUCCESS;
                    }
                    catch (Exception ex)
                    {
                        if (_StopScanThread.WaitOne(0) == true)
                        {
                            return EnumErrorCode.ERROR_SUCCESS;
                        }
                        // After a failed refresh the cached list is emptied and an empty
                        // MBNetworksAvailableEvent is sent under the device lock, so listeners
                        // drop networks they saw earlier. The method still reports
                        // ERROR_CANNOT_SCAN_AT_THIS_TIME.
                        _log.Info("renneVio: MBAdapter: Scan exception {0}",ex);

                        // at any case we need to send an empty event
                        // so that MB engine knows reset the MB Scan status
                        _log.Info("renneVio: MBAdapter -> Scan -> Clearing cached network list");
                        if (_availableNetworkList != null)
                        {
                            lock (_currentTwwaDeviceInUse)
                            {
                                _availableNetworkList.Clear();
                                // The event carries the result of CopyNetworkListFrom on the
                                // now-empty list, not the field itself.
                                MBNetworksAvailableEvent networksAvailableEvent
                                    = new MBNetworksAvailableEvent(CopyNetworkListFrom(_availableNetworkList),
                                        _adapterDeviceInfo.Id);
                                MobilityEngineEventDispatcher.DispatchEvent(networksAvailableEvent);
                            }
                        }

                        return EnumErrorCode.ERROR_CANNOT_SCAN_AT_THIS_TIME;
                    }
                }
                else // Send update always
                {
                // When the device is not serviceable, the list is cleared and an empty event is
                // sent even if the list was already empty. Execution then falls through to the log
                // line and the error return below.
                if (_availableNetworkList != null)
                {
                        lock (_currentTwwaDeviceInUse)
                        {
                            _availableNetworkList.Clear();

                            MBNetworksAvailableEvent networksAvailableEvent
                                = new MBNetworksAvailableEvent(CopyNetworkListFrom(_availableNetworkList),
                                    _adapterDeviceInfo.Id);
                            MobilityEngineEventDispatcher.DispatchEvent(networksAvailableEvent);
                        }
                    }
                }
            }
            // Reached in three cases: the device is not serviceable, _canScan is false, or the
            // sniff is cancelled. All three log the same message.
            _log.Info("renneVio: MBAdapter: Scan device not serviceable");
            return EnumErrorCode.ERROR_CANNOT_SCAN_AT_THIS_TIME;
        }

        /// <summary>
        /// Returns the cached _deviceHWSerialNumber if set. There is no SIM check here, unlike
        /// QuerySubscriberNumber. Device removal, a failure code, an exception or a null device Id
        /// each return an empty string and leave the cache empty for a later retry.
        /// </summary>
        public String QueryHwSerialNumber()
        {
            if (!String.IsNullOrEmpty(_deviceHWSerialNumber))
            {
                return _deviceHWSerialNumber;
            }
            lock (_currentTwwaDeviceInUse)
            {
                // A null Id skips the query entirely and reaches the final empty return.
                if (_currentTwwaDeviceInUse.Id != null)
                {
             try
             {
            ushort length = 260;
                StringBuilder imei = new StringBuilder(length);
                        TwwaReasonCodeEnum result = ManagedTWWAWrapper.QueryHwSerialNumber(imei, length);

                       if (result == TwwaReasonCodeEnum.ERROR_DEVICE_REMOVED)
                       {
                           return string.Empty;
                       }
                       else if (result != TwwaReasonCodeEnum.TWWA_SUCCESS)
                       {
                    _log.Info("renneVio: Failed to query HW serial number");
                           return string.Empty ;
                       }
                       _deviceHWSerialNumber = imei.ToString();
                    return _deviceHWSerialNumber;
             }
             catch (Exception ex)
             {
                 _log.Info("renneVio: QueryHwSerialNumber Exception {0}", ex);
                 return string.Empty;
             }
                    }
                }
            return string.Empty;
        }

        /// <summary>
        /// SDK API to read the IMSI from Module
        /// </summary>
        private String QueryIMSI()
        {
            // Makes up to three attempts with a 32-character buffer that is reused between
            // attempts. Any non-success code returns an empty string at once. A success whose text
            // parses as Int64 ends the loop. After three successes that never parse, the last
            // buffer contents are returned anyway.
            StringBuilder imsi = new StringBuilder(32);

            for (int i = 0; i < 3; i++)
            {
                TwwaReasonCodeEnum result = ManagedTWWAWrapper.QueryIMEI(imsi, 32);
                if (result != TwwaReasonCodeEnum.TWWA_SUCCESS)
             {
                    _log.Info("renneVio: Failed to query IMSI number");
                    return String.Empty;
                }

                // Int64.TryParse decides whether the value counts as numeric. A 15-digit string
                // such as 310150123456789 parses and stops the loop; any text containing a letter
                // fails and triggers another attempt.
                Int64 test = 0;
                //Check if IMSI is a valid number
                if (Int64.TryParse(imsi.ToString(), out test))
                {
                    _log.Info("renneVio: IMSI number: {0} ",imsi.ToString());
                    break;
                }
            }
            return imsi.ToString();
          }

        /// <summary>
        /// Holds the result of QueryIMEI. An empty value fails the IsNullOrEmpty check, so it is
        /// never served from cache.
        /// </summary>
        private String _imeiQueryCache;

        /// <summary>
        /// SDK API to read the IMEI from MC
        /// </summary>
        public String QueryIMEI()
        {
            if (!String.IsNullOrEmpty(_imeiQueryCache))
            {
                return _imeiQueryCache;
            }
            // Non-CDMA devices with a SIM neither OK nor in an unhandled state stop here with a
            // log entry.
            if (!IsCDMAFamily)
            {
                if (GetCachedSimStatus() != SIMStatusEnum.OK && !IsSIMStateUnHandled())
             {
                    _log.Info("renneVio: SIM Status is not OK, fail to get IMEI number");
                    return String.Empty;
                }
            }

            // This check covers every device family. For example, a CDMA device whose cached SIM
            // status is not OK and not unhandled passes the first gate but gets an empty string
            // here, without a log entry.
            if (GetCachedSimStatus() == SIMStatusEnum.OK || IsSIMStateUnHandled())
            {
                lock (_currentTwwaDeviceInUse)
                {
                    // QueryIMSI runs inside the device lock, so its retries hold the lock. An
                    // empty result is stored, but the next call queries the device again.
                    _imeiQueryCache = QueryIMSI();
            return _imeiQueryCache;
        }
            }
            else
            {
                return string.Empty;
            }
            }

        #region SIM Lock Interface

        /// <summary>
        /// True for every non-CDMA device and false for the CDMA family. updateSIMLockStateCache
        /// uses it to decide whether to poll the SIM at all.
        /// </summary>
        public Boolean SupportsPinLock 
        {
            get
            {
                 if (!IsCDMAFamily)
        {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Both values are set only by updateSIMLockStateCache, which the unlock and lock-code
        /// methods call after each device operation.
        /// </summary>
        public SIMStatusEnum PinEnableState { get; private set; }
        public SIMStatusEnum PinLockState { get; private set; }

        /// <summary>
        /// Polls QuerySIMStatus until it gets a usable answer. REMOVED, NO_SIM and NETWORK_REJECT
        /// stop the loop and leave PinEnableState unchanged. UNKNOWN and SIMSTAT_BUSY wait and
        /// retry. LOCKED, PUK_REQUIRED and PUK2_REQUIRED mark the lock as enabled. Any other state,
        /// such as OK or KNOWN_UNHANDLED_SIM_STATE, reads PinEnableState from GetSIMLockStatus.
        /// </summary>
        public void updateSIMLockStateCache()
        {
            const int SLEEPDURATION = SCAN_NETWORK_INTERVAL_ON_NET_UNATTACHED;
            // The count of 24 bounds only the waits taken for UNKNOWN or busy states, so the
            // longest poll is about 24 times SLEEPDURATION. Every other state breaks out of the
            // loop.
            const int SIM_STATE_CHECK_ITERATION_COUNT = 24;//2mins

            if (SupportsPinLock)
            {
                try
                {
                    int count = 0;
                    var eventArr = new WaitHandle[] {_osSIMStatusPollExit};
                    do
                    {
                        // Example: BUSY, then BUSY, then OK gives two waits, with count reaching
                        // 2, and then one GetSIMLockStatus call.
                        PinLockState = QuerySIMStatus();
                        if (PinLockState == SIMStatusEnum.REMOVED || PinLockState == SIMStatusEnum.NO_SIM ||
                            PinLockState == SIMStatusEnum.NETWORK_REJECT)
                {
                            break;
                }
                        if (PinLockState == SIMStatusEnum.UNKNOWN ||
                            PinLockState == SIMStatusEnum.SIMSTAT_BUSY)
                        {
                            _log.Info("renneVio: WaitHandle Sleeping for 5 Sec for next iteration PIN State {0} !",
                                PinLockState.ToString());
                            count++;
                            // WaitAny returns WaitTimeout when the wait expires, which means poll
                            // again. It returns index 0 when _osSIMStatusPollExit is signalled,
                            // which ends polling with PinLockState still UNKNOWN or busy.
                            int result = WaitHandle.WaitAny(eventArr, SLEEPDURATION);
                            if (result == WaitHandle.WaitTimeout) //wait timed out, go for next iteration
                            {
                                continue;
                            }
                            if (result == 0) //poll event is signalled to break
                            {
                                break;
                            }
                            continue;         
                        }
                        else if (PinLockState == SIMStatusEnum.LOCKED ||
                                 PinLockState == SIMStatusEnum.PUK_REQUIRED ||
                                 PinLockState == SIMStatusEnum.PUK2_REQUIRED)
                        {
                            PinEnableState = SIMStatusEnum.LOCK_ENABLED;
                            break;
                        }
                        else
                        {
                            _log.Info("renneVio: Calling the GetSIMLockStatus");
                        PinEnableState = GetSIMLockStatus();
                        break;
                        }
                    } while (count < SIM_STATE_CHECK_ITERATION_COUNT);

                    _log.Info("renneVio: Total iteration for SIM state completed or SIM status is received {0}",
                        PinLockState.ToString());
                }
                catch (Exception)
            {
                    // Any exception leaves PinLockState UNKNOWN and PinEnableState at whatever
                    // value it held before.
                    PinLockState = SIMStatusEnum.UNKNOWN;
                }
            }
            else
            {
                // Devices without PIN lock support get fixed values without a device query.
                PinLockState = SIMStatusEnum.UNKNOWN;
                PinEnableState = SIMStatusEnum.LOCK_DISABLED;
            }
        }

        /// <summary>
        /// Reads the raw SIM status byte under the device lock. A null device Id, device removal or
        /// a failure code all give UNKNOWN, and only the failure code is logged.
        /// </summary>
        private SIMStatusEnum QuerySIMStatus()
        {
            lock (_currentTwwaDeviceInUse)
            {
                if (_currentTwwaDeviceInUse.Id != null)
                {
                    // The byte's starting value is returned only through the success path, after
                    // the wrapper has written to it.
                    byte state = 1;
                    TwwaReasonCodeEnum result = ManagedTWWAWrapper.GetSIMStatus(ref state);
                    if (result == TwwaReasonCodeEnum.ERROR_DEVICE_REMOVED)
            {
        }
                    else if (result == TwwaReasonCodeEnum.TWWA_SUCCESS)
                {
                        // The byte is cast straight to SIMStatusEnum, so the device's numbering
                        // must match the enum's values.
                        SIMStatusEnum tempState = (SIMStatusEnum) state;
                        switch (tempState)
                        {
                            // These nine PIN-required variants fold into
                            // KNOWN_UNHANDLED_SIM_STATE. Callers such as QueryIMEI treat them
                            // through IsSIMStateUnHandled rather than case by case.
                            case SIMStatusEnum.CUSTOM_PIN_REQUIRED:
                            case SIMStatusEnum.PIN2_REQUIRED:
                            case SIMStatusEnum.DEVICE_SIM_PIN_REQUIRED:
                            case SIMStatusEnum.DEVICE_FIRST_SIM_PIN_REQUIRED:
                            case SIMStatusEnum.NETWORK_PIN_REQUIRED:
                            case SIMStatusEnum.NETWORK_SUBSET_PIN_REQUIRED:
                            case SIMStatusEnum.SVC_PROVIDER_PIN_REQUIRED:
                            case SIMStatusEnum.CORPORATE_PIN_REQUIRED:
                            case SIMStatusEnum.SUBSIDY_PIN_REQUIRED:
                                tempState = SIMStatusEnum.KNOWN_UNHANDLED_SIM_STATE;
                                break;
                        }

                        // Any known state, including the folded one, requests a pre-scan check.
                        // The request is dispatched while the device lock is still held.
                        if (tempState != SIMStatusEnum.UNKNOWN)
                            MobilityEngineEventDispatcher.DispatchEvent(new _MBAdapterPreScanCheckRequestEvent());
                        return tempState;
                    }
                    else
                    {
                   _log.Info("renneVio: Failed to get SIM status");
                    }
                    }
            }
            return SIMStatusEnum.UNKNOWN;
            }

      
        /// <summary>
        /// Asks the wrapper whether the device with this ID, port and model is still present, and
        /// returns true on success. On any other result it tears down device-dependent state and
        /// returns false. A null dev throws on the property access and is caught, so that case also
        /// gives false.
        /// </summary>
        public bool IsCurrentDevicePresent(MBDeviceInfo dev)
        {
            try
            {
                TwwaReasonCodeEnum result = TwwaReasonCodeEnum.ERROR_ALREADY_INITIALIZED;
                result = ManagedTWWAWrapper.IsCurrentDevicePresent(dev.DeviceID, dev.DevicePort, dev.Model);
            if (result == TwwaReasonCodeEnum.TWWA_SUCCESS)
            {
                return true;
                }
            else
                {
                // Only a connected adapter is switched to disconnected and announced. Clearing
                // _canScan here makes later Scan calls return ERROR_CANNOT_SCAN_AT_THIS_TIME
                // without sending a network event.
                if (_connectionStatus == ConnectionStatusEnum.CONNECTED)
                {
                    _canScan = false;
                    _connectionStatus = ConnectionStatusEnum.DISCONNECTED;
                    SendConnectionEvent(_connectionStatus);
                }

                // The device query and the network sniff are cancelled whether or not a connection
                // existed.
                ManagedTWWAWrapper.CancelDeviceQuery();
                CancelNetworkSniff();

                    // The Count > 0 check means an already-empty list produces no repeated empty
                    // event, unlike Scan, which sends one even when the list is empty.
                    if (_availableNetworkList != null && _availableNetworkList.Count > 0)
                    {
                        lock (_currentTwwaDeviceInUse)
                        {
                            _availableNetworkList.Clear();
                            MobilityEngineEventDispatcher.DispatchEvent(new MBNetworksAvailableEvent(
                                CopyNetworkListFrom(_availableNetworkList), _adapterDeviceInfo.Id));
                        }
                    }

                    return false;
            }
            }
            catch (Exception ex)
            {
                // An exception at any step skips the steps after it, so teardown may be partial,
                // and false is returned.
                _log.Info("renneVio: MB Adapter Exception at IsCurrentDevicePresent {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Reads the lock-enable status under the device lock in up to three attempts.
        /// ERROR_ALREADY_INITIALIZED is treated as retryable after a 3-second wait. Any other
        /// failure returns UNKNOWN at once. Three retryable failures in a row, at most about 9
        /// seconds, also end in UNKNOWN.
        /// </summary>
        public SIMStatusEnum GetSIMLockStatus()
        {
            var eventArr = new WaitHandle[] {_osSIMStatusPollExit};
            const int SLEEP_DURATION = 3 * 1000;
            const int RETRY_COUNT = 3;
            // When this is called from updateSIMLockStateCache inside an unlock method, the same
            // thread already holds this lock. C# Monitor locks are reentrant, so the nested lock
            // does not block.
            lock (_currentTwwaDeviceInUse)
            {
                if (_currentTwwaDeviceInUse.Id != null)
                {
                    byte state = 1;
                    for (int i = 0; i < RETRY_COUNT; i++)
                    {
                        TwwaReasonCodeEnum result = ManagedTWWAWrapper.GetSIMLockStatus(null, ref state);
                        if (result != TwwaReasonCodeEnum.TWWA_SUCCESS)
            {
                            if (result == TwwaReasonCodeEnum.ERROR_ALREADY_INITIALIZED)
             {
                                _log.Info("renneVio: Failed to get SIM lock status");
                    
                                // The wait keeps the device lock held. A signal on
                                // _osSIMStatusPollExit, index 0, breaks out and yields UNKNOWN.
                                int signalResult = WaitHandle.WaitAny(eventArr, SLEEP_DURATION);
                                if (signalResult == WaitHandle.WaitTimeout) //wait timed out, go for next iteration
                                {
                                    continue;
                         }
                                if (signalResult == 0) //poll event is signalled to break
                        {
                                    break;
                        }
                                continue;        
                    }
                            else
                    {
                                return SIMStatusEnum.UNKNOWN;
                    }
                        }

                        // On success the byte is cast directly, without the PIN-variant folding
                        // done in QuerySIMStatus. Any value other than UNKNOWN triggers a pre-scan
                        // check request.
                        SIMStatusEnum tempState = (SIMStatusEnum) state;
                        if (tempState != SIMStatusEnum.UNKNOWN)
                    {
                            MobilityEngineEventDispatcher.DispatchEvent(new _MBAdapterPreScanCheckRequestEvent());
                    }
                        return tempState;
                    }
                }
            }
            return SIMStatusEnum.UNKNOWN;
        }

        /// <summary>
        /// A null or empty code throws MBException with INVALID_PARAMETER. With no device Id
        /// nothing happens and nothing is thrown. The wrapper's result is only logged, not
        /// returned, so callers learn the outcome from the refreshed PinLockState and
        /// PinEnableState.
        /// </summary>
        public void UnlockSIM(String unlockCode)
        {
            if (string.IsNullOrEmpty(unlockCode))
        {
                throw new MBException(MBReasonCodeEnum.INVALID_PARAMETER , "lock code length is zero or empty string");
            }

            lock (_currentTwwaDeviceInUse)
        {
                if (_currentTwwaDeviceInUse.Id != null)
            {
                    // The cache refresh and AsyncUpdateSIMStateEx(true) run whether or not the
                    // unlock succeeded, and both run while the device lock is held.
                    TwwaReasonCodeEnum result = ManagedTWWAWrapper.UnlockSIM(unlockCode);
                    //Refresh the SIM State 
                    updateSIMLockStateCache();
                    AsyncUpdateSIMStateEx(true);

                    if (result == TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        _log.Info("renneVio: Modified UnlockSIM Success ");
                    }
                    else
                    {
                        _log.Info("renneVio: Failed to UnlockSIM Sim");
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as UnlockSIM but with the MEP unlock call. Empty input throws, a null device
        /// Id does nothing, and the state is refreshed on both success and failure.
        /// </summary>
        public void UnlockMEP(String unlockCode)
        {
            if (string.IsNullOrEmpty(unlockCode))
            {
                throw new MBException(MBReasonCodeEnum.INVALID_PARAMETER , "lock code length is zero or empty string");
            }

            lock (_currentTwwaDeviceInUse)
            {
                if (_currentTwwaDeviceInUse.Id != null)
                {

                    TwwaReasonCodeEnum result = ManagedTWWAWrapper.UnlockMEP(unlockCode);
                    //Refresh the SIM State
                    updateSIMLockStateCache();
                    AsyncUpdateSIMStateEx(true);

                    if (result == TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        _log.Info("renneVio: Modified UnlockMEP Success");
                    }
                    else
                    {
                        _log.Info("renneVio: Failed to UnlockMEP Sim");
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as UnlockMEP, using the MEP PUK code.
        /// </summary>
        public void UnlockMEPPUK(String unlockPUKCode)
        {
            if (string.IsNullOrEmpty(unlockPUKCode))
            {
                throw new MBException(MBReasonCodeEnum.INVALID_PARAMETER, "lock code length is zero or empty string");
            }

            lock (_currentTwwaDeviceInUse)
            {
                if (_currentTwwaDeviceInUse.Id != null)
                {

                    TwwaReasonCodeEnum result = ManagedTWWAWrapper.UnlockMEPPUK(unlockPUKCode);
                    //Refresh the SIM State
                    updateSIMLockStateCache();
                    AsyncUpdateSIMStateEx(true);

                    if (result == TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        _log.Info("renneVio: Modified UnlockMEPPUK Success");
                    }
                    else
                    {
                        _log.Info("renneVio: Failed to UnlockMEPPUK Sim");
                    }
                }
            }
        }

        /// <summary>
        /// Only the PUK is validated. newUnlockCode reaches the wrapper as given, even if it is
        /// null or empty. The SIM state is then refreshed the same way as in the other unlock
        /// methods.
        /// </summary>
        public void UnPUKSim(String simPUKcode, String newUnlockCode)
        {
            if (string.IsNullOrEmpty(simPUKcode))
            {
                throw new MBException(MBReasonCodeEnum.INVALID_PARAMETER, "PUK code length is zero or empty string");
            }

            lock (_currentTwwaDeviceInUse)
            {
                if (_currentTwwaDeviceInUse.Id != null)
                {
                    TwwaReasonCodeEnum result = ManagedTWWAWrapper.UnlockSIMPUK(simPUKcode, newUnlockCode);
                    //Refresh the SIM State 
                    updateSIMLockStateCache();
                    AsyncUpdateSIMStateEx(true);
                    if (result == TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        _log.Info("renneVio: Modified UnPuckSIM Success");
                    }
                    else
                    {
                        _log.Info("renneVio: Failed to UnPUK Sim");
                    }

                }
            }
        }

        /// <summary>
        /// Empty input returns false with a log entry rather than throwing, unlike the unlock
        /// methods. With a null device Id it also returns false.
        /// </summary>
        public bool EnablePinLock(String unlockCode)
        {

            bool success = false;
            if (string.IsNullOrEmpty(unlockCode))
            {
                _log.Info("renneVio: EnablePin lock code length is zero or empty string");
                return success;
            }
          
            lock (_currentTwwaDeviceInUse)
            {
                if (_currentTwwaDeviceInUse.Id != null)
                {
                    //Enable the Lock and update the lock state
                    TwwaReasonCodeEnum result = ManagedTWWAWrapper.EnableSIMLock(unlockCode);
                    // The cache is refreshed after every attempt. AsyncUpdateSIMStateEx(false)
                    // runs only when the wrapper reports failure, and a success sends no async
                    // update from here.
                    updateSIMLockStateCache();

                    if (result != TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        AsyncUpdateSIMStateEx(false);
                        _log.Info("renneVio: Failed to EnablePin Sim");

                    }
                    else
            {
                success = true;
            }
                }
            }                          
                            
            return success;
        }

        /// <summary>
        /// Mirrors EnablePinLock but with DisableSIMLock. It returns true only when the wrapper
        /// reports TWWA_SUCCESS.
        /// </summary>
        public bool DisablePinLock(String unlockCode)
        {

            bool success = false;
            if (string.IsNullOrEmpty(unlockCode))
            {
                _log.Info("renneVio: DiablePin lock code length is zero or empty string");
                return success;
            }
           
            lock (_currentTwwaDeviceInUse)
            {
                if (_currentTwwaDeviceInUse.Id != null)
                       {

                    TwwaReasonCodeEnum result = ManagedTWWAWrapper.DisableSIMLock(unlockCode);
                    updateSIMLockStateCache();

                    if (result != TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        AsyncUpdateSIMStateEx(false);
                        _log.Info("renneVio: Failed to Disable Sim");
                    }
                    else
                    {
                        success = true;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Both the current and the new code must be non-empty, or the method returns false without
        /// a device call. The cache refresh and failure handling follow EnablePinLock.
        /// </summary>
        public bool ChangeLockCode(String unlockCode, String newUnlockCode)
        {
            bool success = false;
            if (string.IsNullOrEmpty(unlockCode) || string.IsNullOrEmpty(newUnlockCode))
            {
                _log.Info("renneVio: lock code length is zero or empty string");
                return success;
            }
            lock (_currentTwwaDeviceInUse)
            {
                if (_currentTwwaDeviceInUse.Id != null)
                {
                    TwwaReasonCodeEnum result = ManagedTWWAWrapper.ChangeSIMLockPassword(unlockCode, newUnlockCode);
                    updateSIMLockStateCache();
                    if (result != TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        AsyncUpdateSIMStateEx(false);
                        _log.Info("renneVio: Failed to ChangeLockCode Sim");
                    }
                    else
                    {
                        success = true;
                    }
                }
            }
            return success;
        }
        #endregion
        #region IRadioControl

        /// <summary>
        /// Returns the isDevicePresent flag that SetDevicePresence last set. It does not query the
        /// device, unlike IsCurrentDevicePresent.
        /// </summary>
        public bool IsDevicePresent
        {
            get { return isDevicePresent; }
        }
        internal void SetDevicePresence(bool is_present)
        {
            isDevicePresent = is_present;
        }


        /// <summary>
        /// Query if the Radio is turned on
        /// </summary>
        /// <param name="currentState">The current radio state</param>
        /// <returns>True on sucess and False on failure</returns>
        public bool GetRadioState(ref EnumRadioState currentState)
        {
            // With a null device Id it returns false and leaves currentState as the caller passed
            // it. Otherwise currentState is first reset to Undefined.
            bool success = false;
            lock (_currentTwwaDeviceInUse)
            {
                if (_currentTwwaDeviceInUse.Id != null)
                {
                    bool Enabled = false;
                    currentState = EnumRadioState.Undefined;
                    TwwaReasonCodeEnum result = ManagedTWWAWrapper.GetRadioEnabledState(ref Enabled);
                    // Device removal counts as success but leaves currentState Undefined. Callers
                    // must check the state value as well as the return value.
                    if (result == TwwaReasonCodeEnum.ERROR_DEVICE_REMOVED)
                    {
                        success = true;
                    }

                    else if (result != TwwaReasonCodeEnum.TWWA_SUCCESS)
                    {
                        // Any other failure returns false with currentState Undefined.
                        _log.Info("renneVio: Failed to Query Radio State. Reason {0} ", result);
                    }
                    else
                    {
                        if (Enabled)
                        {
                            currentState = EnumRadioState.On;
                        }
                        else
                        {
                            currentState = EnumRadioState.Off;
                        }
                        _log.Info("renneVio: Radio state: {0}", currentState);
                        success = true;
                    }
                }
            }
            return success;
        }
        public bool GetCachedMBRadioStateEx(ref EnumRadioState currentSWState, ref EnumRadioState currentHWState)
        {
            // Without the extended radio capability, both cached fields are reset to Undefined and
            // false is returned, and the ref parameters are left untouched. Otherwise it returns
            // the cached software and hardware states without querying the device.
            if (!_devcap.bExRadioEnable)
            {
                _lastSWRadioState = EnumRadioState.Undefined;
                _lastHWRadioState = EnumRadioState.Undefined;
                return false;
            }
            else
            {
                currentSWState = _lastSWRadioState;
                currentHWState = _lastHWRadioState;
                return true;
            }
        }

        /// <summary>
        /// Takes no device lock. It returns false with the ref parameters untouched when the device
        /// Id is null or the extended radio capability is missing.
        /// </summary>
        public bool GetMBRadioStateEx(ref EnumRadioState currentSWState, ref EnumRadioState currentHWState)
        {
            bool success = false;

            if (_currentTwwaDeviceInUse.Id != null)
            {
                if (!_devcap.bExRadioEnable)
                {
                    return false;
                }

            bool softwarerfEnabled = false;
            bool hardwarerfEnabled = false;
                currentSWState = EnumRadioState.Undefined;
                currentHWState = EnumRadioState.Undefined;
            TwwaReasonCodeEnum result = ManagedTWWAWrapper.GetRadioEnabledStateEx(ref softwarerfEnabled, ref hardwarerfEnabled);
            // Device removal returns success with the last cached software and hardware states,
            // which this method only reads.
            if (result == TwwaReasonCodeEnum.ERROR_DEVICE_REMOVED)
            {
                    currentSWState = _lastSWRadioState;
                    currentHWState = _lastHWRadioState;
                    success = true;
            }
                else if (result != TwwaReasonCodeEnum.TWWA_SUCCESS)
            {
                // Other failures return false with both states Undefined.
                _log.Info("renneVio: GetMBRadioStateEx: Error: {0} ", result);
            }
            else
            {
                    if (softwarerfEnabled)
                    {
                        currentSWState = EnumRadioState.On;
                    }
                    else
                    {
                        currentSWState = EnumRadioState.Off;
                    }
                    if (hardwarerfEnabled)
                    {
                        currentHWState = EnumRadioState.On;
                    }
                    else
                    {
                        currentHWState = EnumRadioState.Off;
                    }

                    _log.Info("renneVio: Radio state: Software {0}, Hardware {1}", currentSWState, currentHWState);

                    // If either the software or the hardware radio is off, a pre-scan check
                    // request is dispatched before success is returned.
                    if (EnumRadioState.Off == currentHWState
                        || EnumRadioState.Off == currentSWState)
                    {
                           MobilityEngineEventDispatcher.DispatchEvent(new _MBAdapterPreScanCheckRequestEvent());
                       }

                    success = true;
                }
            }

            return success;
        }
        #endregion
    }
}
