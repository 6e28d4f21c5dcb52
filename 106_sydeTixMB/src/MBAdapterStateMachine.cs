/*
 * Drives one mobile broadband adapter through startup, pre-scan checks, periodic scans, connecting
 * and disconnecting, on top of the base adapter state machine. The constructor wires enter
 * handlers, event-keyed transitions and two timed transitions. Five seconds in PreScanCheck moves
 * to Scanning, gated by OnTimedPreScanStatusCheck, and 15 seconds in Idle moves to Scanning. The
 * adapter's _StopScanThread event is set on connect and pre-scan requests and reset on entering
 * Idle. Initialize must run with an MBAdapter before any event that uses _mbAdapter arrives.
 */
using System;
using System.Collections.Generic;
using sydeTix.Logger;
using sydeTix.AdapterCommon;
using System.Threading;
using sydeTix.StateMachine;
using sydeTix.EventDispatchAndSink;
using sydeTix.MB.Events;
using sydeTix.NetworkStructs;
using sydeTix.Constants;

using SYDETIX_TIMER_HANDLE = System.Threading.Timer;
using SYDETIX_EVENT_HANDLE = System.Threading.EventWaitHandle;

namespace sydeTix.MB
{
    public class MBAdapterStateMachine : AbstractAdapterStateMachine
    {
        /// <summary>
        /// State names used as keys for base.States and AddTransition; Exit is entered at shutdown.
        /// </summary>
        internal enum MBAdapterState
        {
            Initialized,
            Idle,
            PreScanCheck,
            Scanning,
            Connecting,
            Connected,
            Disconnecting,
            Disconnected,
            Exit

        }

        /// <summary>
        /// Set only by Initialize. It is null until then, or when the adapter passed there is not
        /// an MBAdapter.
        /// </summary>
        private MBAdapter _mbAdapter = null;

        #region Constructor Methods

        public MBAdapterStateMachine(string threadName, System.Type enumStates) :
            base(threadName, enumStates)
        {
            this._log = new AppLog("", true);

            // Only Idle, Scanning and Exit have enter actions; the other states act only through
            // transition handlers.
            base.States[MBAdapterState.Idle].OnEnter += new StateDelegate(OnEnterIdle);
            base.States[MBAdapterState.Scanning].OnEnter += new StateDelegate(OnEnterScanning);
            base.States[MBAdapterState.Exit].OnEnter += new StateDelegate(OnEnterShutdown);

            base.AddTransition<_MBAdapterStartupRequestEvent>(MBAdapterState.Initialized, MBAdapterState.PreScanCheck, OnStartupRequest);
            // A pre-scan check request is accepted from any state, which also stops a running scan
            // through OnPreScanCheckRequestEvent.
            base.AddTransition<_MBAdapterPreScanCheckRequestEvent>(FiniteStateMachine.AnyState, MBAdapterState.PreScanCheck, OnPreScanCheckRequestEvent);
            base.AddTransition<_MBAdapterScanCompletedEvent>(MBAdapterState.Scanning, MBAdapterState.Idle, OnScanCompleted);
            // Connect requests are accepted from Idle and from Scanning; both paths stop the scan
            // thread in OnConnectRequest.
            base.AddTransition<_MBAdapterConnectRequestEvent>(MBAdapterState.Idle, MBAdapterState.Connecting, OnConnectRequest);
            base.AddTransition<_MBAdapterConnectRequestEvent>(MBAdapterState.Scanning, MBAdapterState.Connecting, OnConnectRequest);
            base.AddTransition<_MBAdapterConnectedEvent>(MBAdapterState.Connecting, MBAdapterState.Connected, OnConnectedEvent);
            base.AddTransition<_MBAdapterDisconnectingEvent>(MBAdapterState.Connected, MBAdapterState.Disconnecting, OnDisconnectingEvent);
            // A disconnect from Connecting, Connected or Disconnecting always returns to Idle,
            // whose enter action re-arms scanning.
            base.AddTransition<_MBAdapterDisconnectedEvent>(MBAdapterState.Disconnecting, MBAdapterState.Idle, OnDisconnectedEvent);
            base.AddTransition<_MBAdapterDisconnectedEvent>(MBAdapterState.Connected, MBAdapterState.Idle, OnDisconnectedEvent);
            base.AddTransition<_MBAdapterDisconnectedEvent>(MBAdapterState.Connecting, MBAdapterState.Idle, OnDisconnectedEvent);

            //set timeouts
            base.SetTimeout(new TimeSpan(0, 0, 5), MBAdapterState.PreScanCheck, MBAdapterState.Scanning, OnTimedPreScanStatusCheck);
            // Staying 15 seconds in Idle moves to Scanning, so an idle adapter rescans on a
            // repeating cycle.
            base.SetTimeout(new TimeSpan(0, 0, 15), MBAdapterState.Idle, MBAdapterState.Scanning, OnTimedScanRequest);
        }

        #endregion

        #region OverRidden Base Class Methods

        public override void Initialize(GenericAdapter adapter)
        {
            _log = new AppLog("", true);
            // The as cast yields null for any other adapter type; DoScan checks for that, but the
            // event handlers use _mbAdapter directly.
            _mbAdapter = adapter as MBAdapter;
        }

        public void UnInitialize()
        {
            _log.Info("renneVio: MB Adapter State Machine UnInitializing");
        }

        public void DoScan()
        {
            if (null != _mbAdapter)
            {
                _mbAdapter.InitiateAsyncScan();
            }
        }

        #endregion

        #region Virtual Event Handlers

        protected virtual bool OnStartupRequest(_MBAdapterStartupRequestEvent evt)
        {
            return true;
        }

        protected virtual bool OnScanRequest(_MBAdapterScanRequestEvent evt)
        {
            return true;
        }

        protected virtual bool OnScanCompleted(_MBAdapterScanCompletedEvent evt)
        {
            return true;
        }

        protected virtual bool OnConnectRequest(_MBAdapterConnectRequestEvent evt)
        {
            // Signals the adapter's scan thread to stop before the connection attempt begins.
            _mbAdapter._StopScanThread.Set();
            return true;
        }

        protected virtual bool OnDisconnectRequest(_MBAdapterDisconnectRequestEvent evt)
        {
            return true;
        }

        protected virtual bool OnConnectedEvent(_MBAdapterConnectedEvent evt)
        {
            return true;
        }

        protected virtual bool OnTimedScanRequest()
        {
            //Recurring timer to scan MB networks
            return true;
        }

      
        /// <summary>
        /// Gates the five-second move from PreScanCheck to Scanning; the result is true when a scan
        /// may go ahead. Scanning is considered only when the SIM status is SIM_ERROR, the SIM
        /// state is unhandled, or the device is CDMA. In that case a successful radio query
        /// requires both cached states to be On, and a failed query allows the scan. Example: a
        /// non-CDMA device whose SIM status is neither an error nor unhandled always gets false.
        /// </summary>
        protected virtual bool OnTimedPreScanStatusCheck()
        {
            //get initial radio state
            EnumRadioState initialRadioState = EnumRadioState.Off;
            EnumRadioState finalRadioState = EnumRadioState.Off;

            bool isRadioStateSuccess = false;

            // Both radio states come from the adapter's cache; they are read before the SIM test
            // so the branches below can use them.
            isRadioStateSuccess = _mbAdapter.GetCachedMBRadioStateEx(ref initialRadioState, ref finalRadioState);

            if ((SIMStatusEnum.SIM_ERROR == _mbAdapter.GetCachedSimStatus() || _mbAdapter.IsSIMStateUnHandled())
                || _mbAdapter.IsCDMAFamily) 
            {
                //check if radio state query returned success  
                if (isRadioStateSuccess)
                {
                    //check if radio state is On
                    if (EnumRadioState.On == initialRadioState && EnumRadioState.On == finalRadioState)
                    {                       
                        //radio is on, device can be scanned
                        return true;
                    }
                    else
                    {
                        //radio is not on, device cannot be scanned
                        return false;
                    }
                }
                else
                {
                    // A failed radio state query does not block the scan.
                    return true;
                }
            }
            else
            {
                //sim state does not allow scanning yet
                return false;
            }
        }

        protected virtual bool OnDisconnectingEvent(_MBAdapterDisconnectingEvent evt)
        {
            return true;
        }

        protected virtual bool OnDisconnectedEvent(_MBAdapterDisconnectedEvent evt)
        {
            return true;
        }

        protected virtual bool OnPreScanCheckRequestEvent(_MBAdapterPreScanCheckRequestEvent evt)
        {
            _mbAdapter._StopScanThread.Set();
            return true;
        }

        #endregion

        #region Transitions Methods

        /// <summary>
        /// Clearing the stop signal here lets the next scan, started by the 15-second timeout, run.
        /// </summary>
        void OnEnterIdle()
        {
            _log.Info("renneVio: Resetting StopScanThread event");
            _mbAdapter._StopScanThread.Reset();
        }

        /// <summary>
        /// Opens the named event "_scanCompleteEvent" and resets it, then starts the asynchronous
        /// scan. The reset must come before DoScan so the scan's completion is not confused with an
        /// earlier one.
        /// </summary>
        void OnEnterScanning()
        {
            EventWaitHandle hScanCompleteEvent = EventWaitHandle.OpenExisting("_scanCompleteEvent");
            if (hScanCompleteEvent != null)
            {
                _log.Info("renneVio: Resetting scanCompleteEvent");
                hScanCompleteEvent.Reset();
            }
            
            DoScan();
        }

        /// <summary>
        /// On entering Exit, dispatches a networks-available event with a null list and this
        /// adapter's device ID.
        /// </summary>
        void OnEnterShutdown()
        {
            _log.Info("renneVio: entering OnEnterShutdown");

            List<MBNetwork> eventNetworkStructs = null;   //null as no networks are passed back with this event because radio is switching off
            MBNetworksAvailableEvent eventMBNetworksAvailable = new MBNetworksAvailableEvent(eventNetworkStructs, this._mbAdapter.DeviceInfo.Id);
            MobilityEngineEventDispatcher.DispatchEvent(eventMBNetworksAvailable);

            _log.Info("renneVio: exiting OnEnterShutdown");
        }


        #endregion
       
    }
}
