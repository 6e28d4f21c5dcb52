/*
 * Manages the mobile broadband device's radio band and bearer (RAT mode) selection, SIM/CDMA
 * detection, a background radio-state poller, disposal, switching of the device in use, and signal
 * and cell queries, all through the native ManagedTWWA wrapper. Commands that change device
 * settings first pass IsDeviceServicable, which needs a device selected by SetCurrentTwwaDevice, a
 * live radio flag kept by the poll thread, and either a CDMA-family device or an acceptable SIM
 * state. Band and bearer changes are refused unless the connection is fully disconnected, and they
 * clear _canScan around the native call so scanning stays out of the way. The static
 * _currentTwwaDeviceInUse holds the selected device and also serves as the lock shared by Dispose,
 * ResetCurrentDeviceInUse and GetPreferredPLMNList. Dispose signals the scan, SMS, radio and
 * SIM-status poll exit events and publishes an empty network list.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.ServiceProcess;
using System.Runtime.InteropServices;


using sydeTix.Constants;
using sydeTix.BasicStructs;
using sydeTix.Logger;
using sydeTix.NetworkStructs;
using sydeTix.MB.Events;
using sydeTix.EventDispatchAndSink;
using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.StateMachine;

namespace sydeTix.MB
{
    public partial class MBAdapter : GenericAdapter, IMBAdapter, IScan, IRadioControl
    {
        #region IMBAdapter Members
        /// <summary>
        /// Returns false when the device is not servicable (bret is never set true), for
        /// RADIOBAND_NONE, while any connection state other than DISCONNECTED holds, when band
        /// selection is not in the capabilities, or when the native call fails or throws.
        /// </summary>
        public bool SetBand(EnumBandType targetBand)
        {
            bool bret = false;
            if (IsDeviceServicable())
            {
                bret = true;
                // NONE is rejected before the device is touched, so a caller cannot clear the band
                // this way.
                if (targetBand == EnumBandType.RADIOBAND_NONE)
                {
                    _log.Info("{0}: Invalid band specified", _adapterDeviceInfo.FriendlyName);
                    return false;
                }

                // Any state other than DISCONNECTED is refused, so the band cannot be changed
                // during CONNECTING, AUTHENTICATING or DISCONNECTING either.
                if (_connectionStatus != ConnectionStatusEnum.DISCONNECTED)
                {
                    _log.Info("{0}: Cannot set band as connection available", _adapterDeviceInfo.FriendlyName);
                    return false;
                }

                if (IsBandTypeSupported() && IsDeviceServicable())
                {
                    try
                    {
                        this._canScan = false; // Set flag so scanning does not interfere with commands sent to the device.
                        _log.Info("{0}: Setting band type to {1}", _adapterDeviceInfo.FriendlyName, targetBand.ToString());

                        // always try to set the band...
                        ManagedTWWA.TwwaReasonCodeEnum result = (ManagedTWWA.TwwaReasonCodeEnum)ManagedTWWA.ManagedTWWAWrapper.SetBand((byte)targetBand);
                        // The native reason code is compared with ResultCode.SUCCESS cast to the
                        // wrapper's enum.
                        if ((ManagedTWWA.TwwaReasonCodeEnum)ResultCode.SUCCESS != result)
                        {
                            _log.Info("{0}: Error setting band type. Error: {1}", _adapterDeviceInfo.FriendlyName, result);
                            bret = false;
                        }
                        else
                        {
                            // The cached band is only updated on success, so GetCurrentNetworkBand
                            // keeps showing the previous band after a failed attempt.
                            _currentBandType = targetBand;
                            _log.Info("{0}: Successfully set band type", _adapterDeviceInfo.FriendlyName);
                        }
                        this._canScan = true; // Reenable scanning.
                    }
                    catch (Exception e)
                    {
                        // Exceptions from the native wrapper are logged and turned into a false
                        // return instead of propagating.
                        _log.Info("{0}: SetBand: Exception {1}", _adapterDeviceInfo.FriendlyName, e);
                        bret = false;
                    }
                    finally
                    {
                        // The finally block turns scanning back on even when the native call
                        // throws, so a failure never leaves scanning disabled.
                        this._canScan = true; // Reenable scanning.
                    }

                }
                else
                {
                    _log.Info("{0}: Error:Band Type unsupported or device not serviceable", _adapterDeviceInfo.FriendlyName);
                    bret = false;
                }

            }
            return bret;
        }

        /// <summary>
        /// Checks Rat Mode returned by Device capability 
        /// </summary>
        /// <returns></returns>
        public bool IsBearerTypeSupported()
        {
            // Gates SetBearerType; the value comes from the capability structure read from the
            // device.
            return _devcap.bRatMode;
        }

        /// <summary>
        /// Checks Band Select returned by Device capability 
        /// </summary>
        /// <returns></returns>
        public bool IsBandTypeSupported()
        {
            // Gates SetBand and GetCurrentBand, which is how GetCurrentNetworkBand decides whether
            // it may query the device.
            return _devcap.bBandSelect;
        }

        /// <summary>
        /// Builds text like "&lt;generation&gt;/&lt;network type&gt;"; for a non-CDMA device whose
        /// network type is unknown it also overwrites the shared _currentNetworkType with a guess
        /// taken from the preferred bearer.
        /// </summary>
        public string GetNetworkBearerDisplayText()
        {
            string bearerText = GetBearerTypeText();

            // Check if the device is GSM
            // Also, we do not know the exact network type
            // then we need to use the preferred bearer
            if (!IsCDMAFamily &&  _networkTypeUnknown)
            {
                // The generation text decides the guess: "2G" gives GPRS and anything else gives
                // UMTS; for example a preferred TYPE_4G yields "4G" and so UMTS.
                if (bearerText.Equals("2G"))
                {
                    _currentNetworkType = NetworkTypeEnum.GPRS;
                }
                else
                {
                    _currentNetworkType = NetworkTypeEnum.UMTS;
                }
            }

            return bearerText + "/" + NetworkTypeEnumToString(_currentNetworkType);
        }

        /// <summary>
        /// With a known network type the generation comes from that type; otherwise it comes from
        /// the user's preferred bearer, with TYPE_AUTOMATIC shown as 3G so the text is never
        /// "Automatic" here.
        /// </summary>
        public string GetBearerTypeText()
        {
            string bearerText = string.Empty;

            if (!_networkTypeUnknown)
            {
                bearerText = GetBearerType(_currentNetworkType);
            }
            else
            {
                EnumBearerType preferredBearer = MBHelper.Instance.GetPreferredBearer();
                if (preferredBearer == EnumBearerType.TYPE_AUTOMATIC)
                {
                    preferredBearer = EnumBearerType.TYPE_3G;
                }

                bearerText = GetBearerType(preferredBearer);
            }

            return bearerText;
        }

        /// <summary>
        /// Values outside the four bearer types map to an empty string.
        /// </summary>
        public string GetBearerType(EnumBearerType e)
        {
            switch (e)
            {
                case EnumBearerType.TYPE_2G:
                    return "2G";

                case EnumBearerType.TYPE_3G:
                    return "3G";

                case EnumBearerType.TYPE_4G:
                    return "4G";

                case EnumBearerType.TYPE_AUTOMATIC:
                    return "Automatic";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Groups each network technology into its generation; NONE and any value not listed map to
        /// an empty string.
        /// </summary>
        public string GetBearerType(NetworkTypeEnum e)
        {
            switch (e)
            {
                case NetworkTypeEnum.ANALOG:
                case NetworkTypeEnum.CDMA:
                case NetworkTypeEnum.TDMA:
                case NetworkTypeEnum.RICOCHET:
                case NetworkTypeEnum.GSM:
                case NetworkTypeEnum.GPRS:
                case NetworkTypeEnum.EDGE:
                case NetworkTypeEnum.CDMA_1XRTT:
                case NetworkTypeEnum.HSCSD:
                    return "2G";

                case NetworkTypeEnum.UMTS:
                case NetworkTypeEnum.EVDO:
                case NetworkTypeEnum.HSDPA:
                case NetworkTypeEnum.HSUPA:
                case NetworkTypeEnum.HSPA:
                case NetworkTypeEnum.EVDO_REVA:
                case NetworkTypeEnum.HSPA_PLUS:
                case NetworkTypeEnum.DCHSPA_PLUS:
                case NetworkTypeEnum.EVDO_REVB:
                    return "3G";

                case NetworkTypeEnum.LTE:
                    return "4G";

                case NetworkTypeEnum.NONE:
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns false when the capability list is missing or when any CDMA-family type appears
        /// in it; otherwise true, including for an empty list because result starts true.
        /// </summary>
        public bool HasSIM()
        {
            bool result = true;

            if (_devcap.aNetworkTypes == null) return false;

            foreach(byte enByte in _devcap.aNetworkTypes)
            {
                NetworkTypeEnum nte = (NetworkTypeEnum)enByte;

                switch (nte)
                {
                    case NetworkTypeEnum.CDMA:
                    case NetworkTypeEnum.CDMA_1XRTT:
                    case NetworkTypeEnum.EVDO:
                    case NetworkTypeEnum.EVDO_REVA:
                    case NetworkTypeEnum.EVDO_REVB:
                        // Returns on the first CDMA-family entry, so a list of GSM then EVDO
                        // yields false even though GSM is present.
                        return false;

                    default:
                        result = true;
                        break;
                }
            }

            return result;
        }


        /// <summary>
        /// Returns the cached band when one is set; otherwise asks the device through GetBandlist
        /// and converts whatever _currentBandType then holds, which is "None" if it was not
        /// updated.
        /// </summary>
        public string GetCurrentNetworkBand()
        {
            if(_currentBandType != EnumBandType.RADIOBAND_NONE)
                return ConvertEnumBandToString(_currentBandType);

            if( GetCurrentBand() )
                return ConvertEnumBandToString(_currentBandType);

            // Reached only when band selection is not supported by the device.
            return string.Empty;
        }

        /// <summary>
        /// Convert a band type to its display text
        /// </summary>
        /// <param name="band"></param>
        /// <returns></returns>
        private string ConvertEnumBandToString(EnumBandType band)
        {
            // Band values not listed here convert to an empty string.
            switch (band)
            {
                case EnumBandType.RADIOBAND_NONE: return "None"; 
                case EnumBandType.RADIOBAND_PGSM_900: return "900MHz"; 
                case EnumBandType.RADIOBAND_EGSM_900: return "extended 900MHz"; 
                case EnumBandType.RADIOBAND_GSM_1800: return "2G 1800"; 
                case EnumBandType.RADIOBAND_EGSM_900_1800: return "2G 900MHz and 1800MHz"; 
                case EnumBandType.RADIOBAND_PGSM_900_1800: return "2G Extended 900MHz and 1800MHz"; 
                case EnumBandType.RADIOBAND_GSM_1900: return "2G 1900"; 
                case EnumBandType.RADIOBAND_PGSM_900_1900: return "2G 900/1900"; 
                case EnumBandType.RADIOBAND_EGSM_900_1900: return "2G Extended 900/1900"; 
                case EnumBandType.RADIOBAND_GSM_850: return "2G 850"; 
                case EnumBandType.RADIOBAND_GSM_850_1900: return "2G 850/1900"; 
                case EnumBandType.RADIOBAND_GSM_ALL: return "2G all"; 
                case EnumBandType.RADIOBAND_WCDMA_2100: return "3G 2100"; 
                case EnumBandType.RADIOBAND_WCDMA_850_1900: return "3G 850/1900"; 
                case EnumBandType.RADIOBAND_WCDMA_850_1900_GSM_850_1900: return "WDMA 850/1900 & GSM 850/1900"; 
                case EnumBandType.RADIOBAND_WCDMA_2100_GSM_900_1800: return "WCDMA 2100 & GSM 900/1800"; 
                case EnumBandType.RADIOBAND_WCDMA_ALL: return "3G All"; 
                case EnumBandType.RADIOBAND_WCDMA_850_2100: return "3G 2100/850"; 
                case EnumBandType.RADIOBAND_WCDMA_800_2100: return "3G 2100/800"; 
                case EnumBandType.RADIOBAND_WCDMA_850_2100_GSM_900_1800: return "WCDMA 2100/850 & GSM 900/1800"; 
                case EnumBandType.RADIOBAND_WCDMA_850_GSM_900_1800: return "WCDMA 850 & GSM 900/1800"; 
                case EnumBandType.RADIOBAND_WCDMA_850: return "WCDMA 850"; 
                case EnumBandType.RADIOBAND_WCDMA_900_2100_GSM_900_1800: return "WCDMA 2100/900 & GSM 900/1800"; 
                case EnumBandType.RADIOBAND_WCDMA_900: return "WCDMA 900"; 
                case EnumBandType.RADIOBAND_WCDMA_1900: return "WCDMA 1900"; 
                case EnumBandType.RADIOBAND_WCDMA_900_2100: return "WCDMA 2100/900"; 
                case EnumBandType.RADIOBAND_AUTO: return "Automatic";
                case EnumBandType.RADIOBAND_LTE_1800_WCDMA_850_2100: return "LTE 1800, WCDMA 850/2100"; 
                case EnumBandType.RADIOBAND_LTE_1800: return "LTE 1800";
                case EnumBandType.RADIOBAND_All_Bands: return "All Bands"; 
                default: return string.Empty;
            }
        }

        public EnumBandType CurrentBand { get { return _currentBandType; } }

        /// <summary>
        /// Returns true whenever band selection is supported, whatever GetBandlist achieved, so the
        /// caller cannot tell whether the band was actually read.
        /// </summary>
        private bool GetCurrentBand()
        {
            bool retVal = false;
            if (IsBandTypeSupported())
            {
                GetBandlist();
                retVal = true;
            }

            return retVal;
        }

        #endregion

        /// <summary>
        /// Builds the bearer choices from the device capability list: TYPE_AUTOMATIC first, then
        /// each generation once in the order first seen, e.g. GSM, UMTS, GPRS, LTE gives Automatic,
        /// 2G, 3G, 4G; a null list gives an empty list with no Automatic entry.
        /// </summary>
        public List<EnumBearerType> GetBearerList()
        {
            List<EnumBearerType> list = new List<EnumBearerType>();
            if (_devcap.aNetworkTypes == null) return list;
            list.Add(EnumBearerType.TYPE_AUTOMATIC);
            foreach(byte enByte in _devcap.aNetworkTypes)
            {
                NetworkTypeEnum nte = (NetworkTypeEnum)enByte;

                switch (nte)
                {
                    case NetworkTypeEnum.NONE: break;
                    
                    case NetworkTypeEnum.ANALOG:
                    case NetworkTypeEnum.CDMA:
                    case NetworkTypeEnum.TDMA:
                    case NetworkTypeEnum.RICOCHET:
                    case NetworkTypeEnum.GSM:
                    case NetworkTypeEnum.GPRS:
                    case NetworkTypeEnum.EDGE:
                    case NetworkTypeEnum.CDMA_1XRTT:
                    case NetworkTypeEnum.HSCSD:
                        // The Contains check keeps each generation only once however many
                        // technologies of that generation the device lists; types not named in the
                        // switch are skipped.
                        if(list.Contains(EnumBearerType.TYPE_2G)) break;
                        list.Add(EnumBearerType.TYPE_2G);break;
                    
                    case NetworkTypeEnum.UMTS:
                    case NetworkTypeEnum.EVDO:
                    case NetworkTypeEnum.HSDPA:
                    case NetworkTypeEnum.HSUPA:
                    case NetworkTypeEnum.HSPA:
                    case NetworkTypeEnum.EVDO_REVA:
                    case NetworkTypeEnum.HSPA_PLUS:
                    case NetworkTypeEnum.DCHSPA_PLUS:
                    case NetworkTypeEnum.EVDO_REVB:
                         if(list.Contains(EnumBearerType.TYPE_3G)) break;
                        list.Add(EnumBearerType.TYPE_3G);break;
                    
                    case NetworkTypeEnum.LTE:
                        if (!list.Contains(EnumBearerType.TYPE_4G)) list.Add(EnumBearerType.TYPE_4G); break;
                }
            }

            _log.Info("renneVio: Supported Bearer List..");
            foreach(EnumBearerType b in list)
                _log.Info("renneVio: Supported Bearer {0}", b.ToString());
            
            return list;
        }

        /// <summary>
        /// Follows the same checks and scan suppression as SetBand, but on success it does not
        /// update any cached bearer or network type.
        /// </summary>
        public bool SetBearerType(EnumBearerType ratMode)
        {
            bool result = false;

            if (IsDeviceServicable())
            {
                result = true;
                if (_connectionStatus != ConnectionStatusEnum.DISCONNECTED)
                {
                    _log.Info("renneVio: SetBearerType: Error Connection available");
                    return false;
                }

                if (IsBearerTypeSupported() && IsDeviceServicable())
                {
                    try
                    {
                        this._canScan = false; // Set flag so scanning does not interfere with commands sent to the device.
                        _log.Info("renneVio: Setting bearer type to {0}", ratMode.ToString());
                        // The bearer enum's numeric value is passed directly as the RAT mode.
                        ManagedTWWA.TwwaReasonCodeEnum retVal = ManagedTWWA.ManagedTWWAWrapper.SetRatMode((int)ratMode);
                        if (retVal != (ManagedTWWA.TwwaReasonCodeEnum)ResultCode.SUCCESS)
                        {
                            _log.Info("renneVio: Error setting bearer type. Error: {0}", retVal);
                            result = false;
                        }
                        else
                        {
                            _log.Info("renneVio: Successfully set bearer type");
                        }
                        this._canScan = true; // Reenable scanning.
                    }
                    catch (Exception e)
                    {
                        _log.Info("renneVio: SetBearerType: Exception {0}", e);
                        result = false;
                    }
                    finally
                    {
                        // Scanning is re-enabled in every path, including when the native call
                        // throws.
                        this._canScan = true; // Reenable scanning.
                    }
                }
                else
                {
                    _log.Info("renneVio: Error: Bearertype unsupported or device not serviceable");
                    result = false;
                }

            }

            return result;
        }

        #region API to update SIM Status
        /// <summary>
        /// Set MB Radio state based on preference
        /// </summary>
        private void SetMBRadioPreference()
        {
            // Reapplies the user's preferred radio state, so the device returns to the preference
            // after the poll thread sees a radio change.
            EnumRadioState MBRadioState = MBHelper.Instance.GetPreferredMBRadio();
            _log.Info("renneVio: Setting preferred MBRadio as {0}", MBRadioState);
            SetRadioState(MBRadioState);
        }

        /// <summary>
        /// Reports the cached PIN lock state without asking the device; IsDeviceServicable relies
        /// on it for SIM-based devices.
        /// </summary>
        public SIMStatusEnum GetCachedSimStatus()
        {
            _log.Verbose("renneVio: Cached SIM Status: {0}", PinLockState);
            return PinLockState;
        }

        /// <summary>
        /// Function to launch thread for updating radiostate
        /// </summary>
        private void AsyncUpdateRadioState()
        {
            _log.Info("renneVio: AsyncUpdateRadioState Thread Launched");

            // The exit event is created on every call, and Dispose sets it to stop the poll loop.
            _radioPoleExit = new AutoResetEvent(false);
            //Thread Creation
            if (_RadioPollThread == null)
            {
                // Only one poll thread is started; later calls find _RadioPollThread set and start
                // nothing new.
                _RadioPollThread = ManagedThread.CreateThread("UpdateRadioState", new ThreadStart(UpdateRadioState));
                _RadioPollThread.Start();
            }
        }
        /// <summary>
        /// Polls the RadioState every 10 sec until the exit event is signalled
        /// </summary>
        private void UpdateRadioState()
        {
            // Poll interval (10 sec)
            int waitTime = 10000;
            // The exit event is the only handle, so WaitAny returns 0 when it is set and
            // WaitTimeout when the poll interval elapses.
            WaitHandle[] waitObjects = new WaitHandle[]{_radioPoleExit};
            while (true)
            {
                // Re-checked each pass; if extended radio control is absent or radio selection is
                // not allowed, the radio is treated as on and the thread ends without further
                // polling.
                if (_devcap.bExRadioEnable && MBHelper.Instance.IsMBRadioSelectionAllowed())
                {
                    // Wake up after the waitTime expires OR we are signalled.
                    int retVal = WaitHandle.WaitAny(waitObjects, waitTime, false);

                    if (retVal == WaitHandle.WaitTimeout)
                    {
                        // Polling only happens while disconnected, so _bRadioState keeps its last
                        // value during a connection.
                        if (_connectionStatus == ConnectionStatusEnum.DISCONNECTED)
                        {

                            EnumRadioState currentSWState = default(EnumRadioState);
                            EnumRadioState currentHWtState = default(EnumRadioState);
                            if (GetMBRadioStateEx(ref currentSWState, ref currentHWtState))
                            {
                                // Only both software and hardware On sets the flag true; a mix
                                // such as software On and hardware Off leaves the previous value
                                // unless a state is Undefined.
                                if (currentSWState == EnumRadioState.On && currentHWtState == EnumRadioState.On)
                                {
                                    _log.Info("renneVio: UpdateRadioState: currentSWState: {0} and currentHWState {1}", currentSWState, currentHWtState);
                                    _bRadioState = true;
                                }

                                // A software change is handled first; _lastHWRadioState is not
                                // updated here, so a hardware change in the same pass is seen on
                                // the next poll.
                                if (_lastSWRadioState != currentSWState)
                                {
                                    _lastSWRadioState = currentSWState;
                                   

                                    _log.Info("renneVio: UpdateRadioState: radio state change: currentSWState: {0} and currentHWState {1}", currentSWState, currentHWtState);
                                    SetMBRadioPreference();
                                    FireUpdateMBRadioStateEvent();
                                }
                                else if (_lastHWRadioState != currentHWtState)
                                {
                                    // On a hardware change both remembered states are refreshed,
                                    // and the preference is reapplied only when the hardware radio
                                    // came back on.
                                    _lastHWRadioState = currentHWtState;
                                    _lastSWRadioState = currentSWState;

                                    if (currentHWtState == EnumRadioState.On)
                                    {
                                        SetMBRadioPreference();
                                    }

                                    _log.Info("renneVio: UpdateRadioState: radio state change: currentSWState: {0} and currentHWState {1}", currentSWState, currentHWtState);
                                    FireUpdateMBRadioStateEvent();
                                }

                                // An Undefined state in either switch marks the device
                                // unservicable even if a change was just handled above.
                                if (currentSWState == EnumRadioState.Undefined || currentHWtState == EnumRadioState.Undefined)
                                {
                                    _log.Info("renneVio: UpdateRadioState: return false reason currentSWState: {0} and currentHWState {1}", currentSWState, currentHWtState);
                                    _bRadioState = false;
                                }

                            }
                            else
                            {
                                // A failed radio-state query also marks the device unservicable
                                // until a later poll succeeds.
                                _log.Info("renneVio: UpdateRadioState: GetMBRadioStateEx return false");
                                _bRadioState = false;
                            }
                            _log.Info("renneVio: UpdateRadioState: GetMBRadioStateEx {0}", _bRadioState);

                        }

                    }
                    else if (retVal == 0)
                    {
                        // Break out if we are signalled.
                        break;
                    }
                }
                else
                {
                    // Setting the flag true before returning keeps IsDeviceServicable from failing
                    // on the radio check for devices without this polling.
                    _bRadioState = true;
                    return;
                }
            }
            _log.Info("renneVio: UpdateRadioState Thread STOPED");
        }
        #endregion
        /// <summary>
        /// returns true if it's ok to perform operations on the device and the device is not disposed 
        /// </summary>
        /// <returns></returns>
        private bool IsDeviceServicable()
        {
            // A null Id means no device has been selected by SetCurrentTwwaDevice, which makes the
            // device unservicable.
            if(_currentTwwaDeviceInUse.Id != null)//while the state machine is being created, there are many errors from stopscanning
            {
                if (_isDisposed)
                {
                    _log.Info("renneVio: IsDeviceServicable: Device is in dispose state");
                    return false;
                }
                else if (_bRadioState == false)
                {
                    _log.Info("renneVio: IsDeviceServicable: Device _bRadioState is false");
                    return false;
                }
                else if (IsCDMAFamily)
                {
                    _log.Info("renneVio: IsDeviceServicable: True. Device is CDMA");
                    // CDMA-family devices skip the SIM check because HasSIM reports no SIM for
                    // them.
                    return true;
                }
                else if (GetCachedSimStatus() == SIMStatusEnum.OK || IsSIMStateUnHandled())
                {
                    _log.Verbose("renneVio: IsDeviceServicable: True");
                    return true;
                }
            }

            _log.Info("renneVio: IsDeviceServicable: False");
            return false;
        }


        ~MBAdapter()
        {
            // The finalizer runs the same teardown as Dispose; Dispose(bool) does not consult its
            // flag, so native cancels and the event dispatch run on this path too.
            Dispose(false);
        }
        #region IDisposable Members

        /// <summary>
        /// Dispose of adapter
        /// </summary>
        public void Dispose()
        {
            //If managed resources need to be cleaned up 
            Dispose(true);
            //Let the framework know that we are already cleaned up 
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Dispose of resources
        /// </summary>
        /// <param name="disposing">true if we need to clean up any managed code, otherwise false</param>
        public void Dispose(bool disposing)
        {
            // A second call returns here; _isDisposed is only set at the end, after all teardown
            // steps.
            if (_isDisposed) return;
          
            //Stop any running statemachine
            StopAdapterStatemachine();

            //Cancel any Native operation in progress
            ManagedTWWA.ManagedTWWAWrapper.CancelConnect();
            // Pending native connect and device queries are cancelled before the poll threads are
            // told to stop.
            ManagedTWWA.ManagedTWWAWrapper.CancelDeviceQuery();

            // Each poll or scan thread is signalled through its own exit event, and only if that
            // event was created.
            if (_StopScanThread != null)
                _StopScanThread.Set();//will cause the scanthread to exit

            // Signal the pollthreads to cancel.
            if (_osSMSPollExit != null)
                _osSMSPollExit.Set();

            if (_radioPoleExit != null)
                _radioPoleExit.Set();

            if (_osSIMStatusPollExit != null)
                _osSIMStatusPollExit.Set();

            // Locks the shared device-in-use object, the same lock taken by
            // ResetCurrentDeviceInUse and GetPreferredPLMNList.
            lock (_currentTwwaDeviceInUse)
            {
                _availableNetworkList.Clear();
                // Dispatching a copy of the now empty list tells listeners that this adapter
                // offers no networks.
                MobilityEngineEventDispatcher.DispatchEvent(new MBNetworksAvailableEvent(CopyNetworkListFrom(_availableNetworkList), _adapterDeviceInfo.Id));
            }

            _log.Info("renneVio: adapter disposed, {0}", _adapterDeviceInfo.FriendlyName);
            // SetCurrentTwwaDevice clears this flag again when a different device is selected.
            _isDisposed = true;
        }
        #endregion

        #region Attach/Detach - Handled silently in constructor.

        /// <summary>
        /// Attach and Detach always report ERROR_FAIL for this adapter.
        /// </summary>
        public override EnumErrorCode Attach()
        {
            // We are not trying to support this in the MB Adapter.
            return EnumErrorCode.ERROR_FAIL;
        }

        public override bool StopScanning()
        {
            // Always reports success without doing anything.
            return true;
        }

        public override EnumErrorCode Detach()
        {
            // We are not trying to support this in the MB Adapter.
            return EnumErrorCode.ERROR_FAIL;
        }
        #endregion

        #region ILinkAgent Property Members

        /// <summary>
        /// FAIL_AUTHENTICATION still counts as LinkingUp; unknown states are treated as LinkDown.
        /// </summary>
        public override EnumAdapterLinkState LinkState
        {
            get
            {
                switch (_connectionStatus)
                {
                    case ConnectionStatusEnum.CONNECTED:
                        return EnumAdapterLinkState.LinkUp;

                    case ConnectionStatusEnum.CONNECTING:
                    case ConnectionStatusEnum.AUTHENTICATING:
                    case ConnectionStatusEnum.AUTHENTICATED:
                    case ConnectionStatusEnum.FAIL_AUTHENTICATION:
                        return EnumAdapterLinkState.LinkingUp;

                    case ConnectionStatusEnum.DISCONNECTING:
                        return EnumAdapterLinkState.LinkingDown;

                    case ConnectionStatusEnum.DISCONNECTED:
                        return EnumAdapterLinkState.LinkDown;

                    default:
                        return EnumAdapterLinkState.LinkDown;
                }
            }
        }

        /// <summary>
        /// Returns false when GetIPAddress fails, returns an empty string, or throws; an unparsable
        /// string makes TryParse set address to null and return false.
        /// </summary>
        public override bool GetCurrentIPAddress(ref IPAddress address)
        {
            try
            {
                string ipStr = string.Empty;
                if (GetIPAddress(ref ipStr) && !string.IsNullOrEmpty(ipStr))
                {
                    return IPAddress.TryParse(ipStr, out address);
                }
            }
            catch (Exception)
            {
            }

            return false;
        }

        public override void Notify(DeviceEventArg notify)
        {
        }
        #endregion

        #region IMBAdapter Property Members

        /// <summary>
        /// The name is shown only while connected or attached to the network; otherwise, or with no
        /// current network or name, an empty string is returned.
        /// </summary>
        public override string NetworkName
        {
            get 
            {
                if (_currentNetwork != null && !string.IsNullOrEmpty(_currentNetwork.NetworkName))
                {
                    if (IsConnected() || IsNetworkAttached())
                    {
                        return _currentNetwork.NetworkName;
                    }
                }
                
                return string.Empty;
            }
        }
        #endregion

        #region Reset/Set/GetCurrent MBDevice in use

        /// <summary>
        /// Reset current device in use
        /// </summary>
        public static void ResetCurrentDeviceInUse()
        {
            // Static, so it builds its own logger instead of using the instance _log.
            IAppLog log = new AppLog("", true);
            log.Info("renneVio: Inside ResetCurrentDeviceInUse");

            lock (_currentTwwaDeviceInUse)
            {
                if (_currentTwwaDeviceInUse.Id != null)
                {
                    // UseDevice with id 0 and an empty port releases the native device; a failure
                    // is only logged.
                    ManagedTWWA.TwwaReasonCodeEnum retVal = ManagedTWWA.ManagedTWWAWrapper.UseDevice(0, string.Empty, _currentTwwaDeviceInUse.Model);
                    if (retVal != (ManagedTWWA.TwwaReasonCodeEnum)ResultCode.SUCCESS)
                        log.Info("renneVio: UseDevice(0,NUll) failed with error {0}", retVal);
                }

                // The Id is cleared even if the release failed, so GetCurrentDeviceInUse returns
                // null and IsDeviceServicable returns false afterward.
                _currentTwwaDeviceInUse.Id = null;
            }
        }

        /// <summary>
        /// Get the current device in use
        /// </summary>
        /// <returns></returns>
        public static MBDeviceInfo GetCurrentDeviceInUse()
        {
            // Returns the shared instance itself, which later CopyFrom calls overwrite in place.
            if (_currentTwwaDeviceInUse.Id != null)
            {
                return _currentTwwaDeviceInUse;
            }
            return null;
        }
        #endregion

        /// <summary>
        /// Call this API publicly used by BootUpAgent to set device in use
        /// </summary>
        /// <param name="dev"></param>
        /// <returns></returns>
        public bool SetCurrentTwwaDevice(MBDeviceInfo dev)
        {
            // Selecting the device already in use returns true at once without resetting
            // _isDisposed; a null dev throws inside the try and yields false.
            try
            {
                //no need to dispose & create a new stack when there is not need
                if (_currentTwwaDeviceInUse != null && _currentTwwaDeviceInUse.Id == dev.Id)
                    return true;
                
                _isDisposed = false;

                _log.Info("renneVio: MBAdapter SetCurrentTwwaDevice. Resetting Device");

                // Reset existing device first.
                if (_currentTwwaDeviceInUse.Id != null)
                    ResetCurrentDeviceInUse();

                // Reset all of the device parameters cached for this device.
                _deviceHWSerialNumber = string.Empty;
                // Clearing these caches makes later queries such as GetPreferredPLMNList ask the
                // new device instead of returning the old device's values.
                _subscriberNumber = string.Empty;
                _imeiQueryCache = string.Empty;
                _preferredPlmnList = string.Empty;
                _attachedNetworkNumber = string.Empty;

                // Re-initialize the TWWA layer with the new device in use. 
                ManagedTWWA.TwwaReasonCodeEnum retval = ManagedTWWA.TwwaReasonCodeEnum.ERROR_NOT_INITIALIZED;
                // Up to three attempts; both TWWA_SUCCESS and ERROR_NOT_INITIALIZED stop the loop
                // and count as success, e.g. two failures then success succeeds on the third try.
                for (int i = 0; i < 3; i++)
                {
                    retval = ManagedTWWA.ManagedTWWAWrapper.UseDevice(dev.DeviceID, dev.DevicePort, dev.Model);
                    if (retval == ManagedTWWA.TwwaReasonCodeEnum.TWWA_SUCCESS ||
                        ManagedTWWA.TwwaReasonCodeEnum.ERROR_NOT_INITIALIZED == retval)
                        break;
                }

                if (retval == ManagedTWWA.TwwaReasonCodeEnum.TWWA_SUCCESS || ManagedTWWA.TwwaReasonCodeEnum.ERROR_NOT_INITIALIZED == retval)
                {
                    // The device info is copied before InitDevice so the Id is non-null while the
                    // device is initialised.
                    _currentTwwaDeviceInUse.CopyFrom(dev);

                    // Get HW Serial Number, MDN and Subscriber.
                    // Blocking call
                    InitDevice();
                    return true;
                }
                else
                {                    
                    // The exception is caught below, so three failed attempts return false and
                    // leave the device-in-use Id null.
                    throw new MBException(retval);
                }
            }
            catch (Exception ex)
            {
                _log.Info("renneVio: MB Adapter Exception at SetCurrentTwwaDevice {0}", ex);
                return false;
            }
        }

        #region MBSS 3 feature 

        /// <summary>
        /// True whenever HasSIM is false, which includes a device whose capability list is missing.
        /// </summary>
        public bool IsCDMAFamily
        {
            get
            {
                lock (_hasSimLock)
                {
                    if (!HasSIM())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Query device for RSCP/Ecio
        /// </summary>
        private void QueryRSCPandRSSI()
        {
            // When the device is not servicable the cached values are reset to zero; when the
            // native query fails they keep their previous values. The cell value is read but not
            // stored.
            short iRSCP = 0;
            short iEcio = 0;
            short iRSSI = 0;
            short iCell = 0;
            if (IsDeviceServicable())
            {
                ManagedTWWA.TwwaReasonCodeEnum twwaRet = ManagedTWWA.ManagedTWWAWrapper.QueryRSCPandRSSILevel(ref iRSCP, ref iEcio, ref iRSSI, ref iCell);
                if (twwaRet != (ManagedTWWA.TwwaReasonCodeEnum)ResultCode.SUCCESS)
                    return;
            }

            _iRSCP = iRSCP;
            _iEcio = iEcio;
            _iRSSI = iRSSI;
        }

        /// <summary>
        /// Query device for RSRP/RSRQ
        /// </summary>
        private void QueryRSRPandRSSI()
        {
            // Same pattern as the RSCP query; both queries write the shared _iRSSI, so whichever
            // ran last wins, and the rx level value is not stored.
            short iRsrp = 0;
            short iRsrq = 0;
            short iRssi = 0;
            short iRxlevel = 0;
            if (IsDeviceServicable())
            {
                ManagedTWWA.TwwaReasonCodeEnum twwaRet = ManagedTWWA.ManagedTWWAWrapper.QueryRSRPandRSSILevel(ref iRsrp, ref iRsrq, ref iRssi, ref iRxlevel);
                if (twwaRet != (ManagedTWWA.TwwaReasonCodeEnum)ResultCode.SUCCESS)
                    return;
            }

            _iRSRP = iRsrp;
            _iRSRQ = iRsrq;
            _iRSSI = iRssi;
            _log.Info("{0}: RSRP: {1} , RSRQ : {2}", _adapterDeviceInfo.FriendlyName, _iRSRP, _iRSRQ);
        }

        /// <summary>
        /// Get Current Signal Quality
        /// </summary>
        /// <param name="signalQuality"></param>
        /// <returns></returns>
        public bool GetSignalQuality(out short signalQuality)
        {
            // Uses the Ec/Io value cached by QueryRSCPandRSSI; zero is taken as no reading and
            // returns false.
            signalQuality = 0;
            if (_iEcio != 0)
            {
                signalQuality = _iEcio;
                _log.Info("renneVio: SignalQuality: {0}", signalQuality);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Get LocationAreaCode
        /// </summary>
        /// <param name="nlocationareacode"></param>
        /// <returns></returns>
        public bool GetLocationAreaCode(out int nlocationareacode)
        {
            // Calls the native wrapper directly without the servicability check or the device
            // lock; a failure or exception returns false with 0.
            nlocationareacode = 0;
            try
            {
                int stLocationAreaCode = 0;
                if (ManagedTWWA.TwwaReasonCodeEnum.TWWA_SUCCESS == (ManagedTWWA.TwwaReasonCodeEnum)ManagedTWWA.ManagedTWWAWrapper.GetLocationAreaCode(ref stLocationAreaCode))
                {
                    nlocationareacode = stLocationAreaCode;
                    return true;
                }
            }
            catch (Exception)
            {
                _log.Info("{0}: Retreving the locationAreaCode Fail", _adapterDeviceInfo.FriendlyName);
            }
            return false;
        }

        /// <summary>
        /// Get the current network primary scrambling code
        /// </summary>
        /// <param name="primaryscrambilingcode"></param>
        /// <returns></returns>
        public bool GetPrimaryScaramblingCode(out string primaryscrambilingcode)
        {
            primaryscrambilingcode = string.Empty;
            try
            {
                uint stPrimaryScramblingCode = 0;
                // The code is returned as its decimal text.
                if (ManagedTWWA.TwwaReasonCodeEnum.TWWA_SUCCESS == (ManagedTWWA.TwwaReasonCodeEnum)ManagedTWWA.ManagedTWWAWrapper.GetPrimaryScaramblingCode(ref stPrimaryScramblingCode))
                {
                    primaryscrambilingcode = stPrimaryScramblingCode.ToString();
                    return true;
                }
            }
            catch (Exception)
            {
                _log.Info("{0}: Retreving the PrimaryScrambling code Fail", _adapterDeviceInfo.FriendlyName);
            }
            return false;
        }

        /// <summary>
        /// Get Preferred PLMN list, queries the device only the first time. Otherwise the local cache is returned
        /// </summary>
        /// <param name="preferredplmnlist"></param>
        /// <returns></returns>
        public bool GetPreferredPLMNList(out string preferredplmnlist)
        {
            // Only a successful query with bPLMNAvailable fills the cache, so an empty or
            // unavailable list is queried again on each call.
            preferredplmnlist = string.Empty;
            if (!string.IsNullOrEmpty(_preferredPlmnList))
            {
                preferredplmnlist = _preferredPlmnList;
                return true;
            }

            bool retval = false;

            lock (_currentTwwaDeviceInUse)
            {
                try
                {
                    ManagedTWWA.TWWAPREFPLMNLIST twwaPreferredPLMNList = new ManagedTWWA.TWWAPREFPLMNLIST();
                    // The size field carries the marshalled size of the structure passed to the
                    // native query.
                    twwaPreferredPLMNList.cbSize = (uint)Marshal.SizeOf(typeof(ManagedTWWA.TWWAPREFPLMNLIST));
                    ManagedTWWA.TwwaReasonCodeEnum twwaRet = ManagedTWWA.TwwaReasonCodeEnum.ERROR_NOT_INITIALIZED;

                    twwaRet = ManagedTWWA.ManagedTWWAWrapper.QueryPreferredPLMNList(ref twwaPreferredPLMNList);
                    if (twwaRet == (ManagedTWWA.TwwaReasonCodeEnum)ResultCode.SUCCESS && twwaPreferredPLMNList.bPLMNAvailable)
                    {
                        preferredplmnlist = twwaPreferredPLMNList.szPrefPLMNList;
                        _preferredPlmnList = preferredplmnlist;
                        retval = true;
                    }
                }
                catch (Exception exc)
                {
                    _log.Info("renneVio: Exception at GetPreferredPLMNList {0}", exc);
                }
            }
            return retval;
        }


        /// <summary>
        /// Get Cell Id of Carrier Network
        /// </summary>
        /// <param name="cellid"></param>
        /// <returns></returns>
        public bool GetCellId(out string cellid)
        {
            // A failure or exception returns false with an empty cell id.
            cellid = string.Empty;
            try
            {
                int stcellid = 0;
                if (ManagedTWWA.TwwaReasonCodeEnum.TWWA_SUCCESS == (ManagedTWWA.TwwaReasonCodeEnum)ManagedTWWA.ManagedTWWAWrapper.GetCellId(ref stcellid))
                {
                    cellid = stcellid.ToString();
                    return true;
                }
            }
            catch (Exception)
            {
                _log.Info("{0}: Retreving the CellId Fail", _adapterDeviceInfo.FriendlyName);
            }
            return false;
        }

        /// <summary>
        /// Get Service type Circuit switch/Packet Swith/Combined
        /// </summary>
        /// <param name="servicetype"></param>
        /// <returns></returns>
        public bool GetServiceType(out string servicetype)
        {
            servicetype = string.Empty;
            try
            {
                // Starts at 3 before the native call; if the call succeeds with a value outside
                // the three known service types, the method returns true with an empty string.
                int stservicetype = 3;
                if (ManagedTWWA.TwwaReasonCodeEnum.TWWA_SUCCESS == (ManagedTWWA.TwwaReasonCodeEnum)ManagedTWWA.ManagedTWWAWrapper.GetServiceType(ref stservicetype))
                {
                    switch (stservicetype)
                    {
                        case (int)ManagedTWWA.NWI_SERVICE_TYPE.NWI_SERVICE_CIRCUIT_SWITCH:
                            servicetype = "CIRCUIT SWITCH";
                            break;
                        case (int)ManagedTWWA.NWI_SERVICE_TYPE.NWI_SERVICE_PACKET_SWITCH:
                            servicetype = "PACKET SWITCH";
                            break;
                        case (int)ManagedTWWA.NWI_SERVICE_TYPE.NWI_SERVICE_COMBINED:
                            servicetype = "COMBINED";
                            break;
                    }

                    return true;
                }
            }
            catch (Exception)
            {
                _log.Info("{0}: Retreving the Service Type Fail",_adapterDeviceInfo.FriendlyName);
            }
            return false;
        }

        #endregion
    } //class
}//namespace
