using System;
using System.Collections.Generic;
using sydeTix.AdapterCommon;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.NetworkStructs;
using sydeTix.MB.Events;
using sydeTix.ManagedTWWA;
using sydeTix.EventDispatchAndSink;
using Microsoft.Win32;
using System.Security.Principal;
using System.Net.NetworkInformation;
using sydeTix.BasicStructs;

namespace sydeTix.MB
{
    public partial class MBAdapter : GenericAdapter, IMBAdapter, IScan, IRadioControl
    {
        #region Variables

        private static readonly Object _connectionStatLock = new Object(); //to serialize all calls related to radio and connection state together

        private static readonly Object _networkStatLock = new Object(); //to serialize all calls related to available networks.

        private static MBDeviceInfo _currentTwwaDeviceInUse = new MBDeviceInfo();

        private static readonly Object _hasSimLock = new Object(); //to serialize all calls related to hasSim

        #endregion

        #region Radio control

        public bool SetRadioState(EnumRadioState newState)
        {
            // A repeated request changes nothing and reports success, but still refreshes the SIM
            // state for the GUI.
            if (newState == _lastSWRadioState)
            {
                //Sanity check, let gui know if required
                AsyncUpdateSIMState();
                return true;
            }

            // An undefined state is rejected before anything is cancelled or disconnected.
            if (newState == EnumRadioState.Undefined)
            {
                _log.Info("renneVio: Failed to Set Radio state. Error:{0}", newState);

                //Sanity check, let gui know if required
                AsyncUpdateSIMState();
                return false;
            }

            //if we raise modem radio event while scanning is going on,(last software set is false and new one is true)
            //the scan will fail. hence  check for last sw and current sw and return if they are the same
            bool retVal = false;
            bool setRadioToOn = false;

            if (newState == EnumRadioState.On)
            {
                setRadioToOn = true;
            }

            // From here on, both on and off requests cancel, disconnect and report DISCONNECTED,
            // whether or not the radio call below succeeds.
            _manualStatusCode = ManualScanCode.FAILED;
            // The scan code is set to FAILED before the signal, so a Scan waiting on this event
            // sees a failure rather than a result.
            _manualScanDone.Set(); //interrupt wait in Scan method so that we don't block UI on Scan

            // Scans and connection attempts are cancelled before Disconnect, so no new connection
            // starts while the radio state changes.
            SetCancelConnect(true);
            ManagedTWWAWrapper.CancelDeviceQuery();
            ManagedTWWAWrapper.CancelConnect(); // cancel connection attempts

            //Disconnect if connected
            try
            {
                Disconnect();
            }
            catch (Exception e)
            {
                _log.Error("renneVio: Exception can be ignored. Error: {0}", e);
                //We don't have anything to worry about here.
                //Disconnect throws an Exception if the adapter is already disconnected
                //We been blocking this exception.
            }

            // The status is forced to DISCONNECTED and reported even when Disconnect threw, so
            // listeners always see a disconnect before the radio changes.
            _connectionStatus = ConnectionStatusEnum.DISCONNECTED;
            SendConnectionEvent(_connectionStatus);
            

            TwwaReasonCodeEnum retCode = ManagedTWWAWrapper.SetRadioEnabledState(setRadioToOn);
           if (retCode == TwwaReasonCodeEnum.TWWA_SUCCESS)
            {
                retVal = true;
                _log.Info("renneVio: Radio set Successfully.");

                //Maintain state ourselves as TWWA call might happen too soon to reflect the value
                if (setRadioToOn == true)
                {
                    _lastSWRadioState = EnumRadioState.On;
                    // Only turning the radio on updates the hardware state as well. Turning it off
                    // leaves _lastHWRadioState as it was.
                    _lastHWRadioState = EnumRadioState.On;
                    AsyncUpdateSIMState(); // notify status to gui about TWWA radio control
                }
                else
                {
                    _lastSWRadioState = EnumRadioState.Off;
                }
            }
            else
            { 
                // A radio-off error counts as success and returns at once, so the stored radio
                // states and the network list stay untouched on this path.
                if (retCode == TwwaReasonCodeEnum.RC_ERROR_DEVICE_RADIO_OFF)
                {
                     return true;
                }

                _log.Info("renneVio: Failed to Set Radio state. Error:{0}", retCode);
            }

           //because  the last device might have missing/no driver, the event dispatched may have an empty list 
            //( if there is no new availble networks to be sent to UI). we need to update availabe network list to UI
            lock (_currentTwwaDeviceInUse)
            {
                
                // The list is cleared and then dispatched, so the UI always receives an empty list
                // here, and only when the list held entries beforehand. A null or already-empty
                // list sends no event.
                if ((_availableNetworkList != null) && (_availableNetworkList.Count > 0))
                {
                    _availableNetworkList.Clear();

                    MBNetworksAvailableEvent newAvailableNetworksEvent =
                        new MBNetworksAvailableEvent(CopyNetworkListFrom(_availableNetworkList), _adapterDeviceInfo.Id);
                    MobilityEngineEventDispatcher.DispatchEvent(newAvailableNetworksEvent);
                }
            }
            return retVal;
        }


        //This method is safe and does not throw any excption.
        private string GetHomeNetworkIdentifier()
        {
            // The device is queried only when no identity is cached yet and the device is
            // servicable. Otherwise the cached value is returned as it is.
            if (string.IsNullOrEmpty(_subscriberIdentity))
            {
                if (IsDeviceServicable())
                {
                    lock (_currentTwwaDeviceInUse)
                    {
                        _subscriberIdentity = this.QueryIMSI();
                    }
                }
            }

            return _subscriberIdentity;
        }

        /// <summary>
        /// Returns the network number for the first six characters of homeNetworkID, or an empty
        /// string when none is found.
        /// </summary>
        private string GetNetworkNumberFromAPNFile(string homeNetworkID)
        {
            if (string.IsNullOrEmpty(homeNetworkID))
            {
                return string.Empty;
            }

            try
            {
                // extract 1st 3 chars from homeNetworkID as country code
                // extract next 3 chars from homeNetworkID as network code

                string homeNetworkNumber = homeNetworkID.Substring(0, 6);
                if (!string.IsNullOrEmpty(homeNetworkNumber))
                {
                    // read MB section from APN file to retrieve network number
                    ApnNetworkEntryStruct apnNetworkEntryStruct =
                        MBHelper.Instance.QueryApnNetwork(homeNetworkNumber);

                    // An APN entry without a network number falls through to the "not found" log
                    // and returns empty.
                    if (!string.IsNullOrEmpty(apnNetworkEntryStruct.NetworkNumber))
                    {
                        _log.Info("renneVio: APN details for network number {0} found", apnNetworkEntryStruct.NetworkNumber);
                        return apnNetworkEntryStruct.NetworkNumber;
                    }
                }
                else
                {
                    _log.Error("renneVio: Failed to determine network number from APN");
                }
            }
            catch (Exception e)
            {
                _log.Error("renneVio: Exception while determining network number from APN. Error: {0}", e);
            }
            _log.Info("renneVio: ERROR: APN section for current network not found");
            return string.Empty;
        }

       
        #endregion

        #region Copy

        /// <summary>
        /// Deep-copies the list so that dispatched events do not share MBNetwork instances with the
        /// adapter. The source capacity is kept.
        /// </summary>
        List<MBNetwork> CopyNetworkListFrom(List<MBNetwork> NetworkList)
        {
            List<MBNetwork> tmpList = new List<MBNetwork>(NetworkList.Capacity);
            foreach (MBNetwork eachNetwork in NetworkList)
            {
                tmpList.Add((MBNetwork)eachNetwork.Clone());
            }
            return tmpList;
        }

        List<MBNetworkScanInfo> CopyNetworkListFrom(List<MBNetworkScanInfo> NetworkList)
        {
            List<MBNetworkScanInfo> tmpList = new List<MBNetworkScanInfo>(NetworkList.Capacity);
            foreach (MBNetworkScanInfo eachNetwork in NetworkList)
            {
                tmpList.Add((MBNetworkScanInfo)eachNetwork.Clone());
            }
            return tmpList;
        }
        #endregion

    }
}
