using System;
using System.ServiceModel;
using System.Collections.Generic;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.EventSDK;
using EventDispSink = sydeTix.EventDispatchAndSink;
using System.Threading;


namespace sydeTix.DeviceSDK
{
    /// <summary>
    /// Manages Network Component and device operations
    /// </summary>
    public class DeviceManager : IDeviceManager, IDisposable
    {
        /// <summary>
        /// Logger instance
        /// </summary>
        private static readonly IAppLog _log = new AppLog("", true);

        /// <summary>
        /// The signal event that waits for the polling interval or forcefully awakens the polling thread.
        /// </summary>
        AutoResetEvent _signal;
        /// <summary>
        /// Refresh Mode - EventDriven or Polling
        /// </summary>
        private static int _refreshMode = -1;
        /// <summary>
        /// Number of statistics subscriptions made in polling mode
        /// </summary>
        private static int _statsSubscribers = 0;
        #region Polling Code

        /// <summary>
        /// Indicates that a thread has been already started or not.
        /// </summary>
        Thread _pollingThread;
        /// <summary>
        /// Shared instance used for polling
        /// </summary>
        private static DeviceManager _instance = new DeviceManager(); 
        /// <summary>
        /// Starts active adapter statistics polling. Do nothing if the polling is already started.
        /// </summary>
        public void Start()
        {

            // A fresh event is created on every call, even when a polling thread is already
            // running; the running thread keeps waiting on whichever event the field holds when it
            // reaches WaitOne.
            _signal = new AutoResetEvent(true);
            if (_pollingThread == null)
            {
                // The thread is created before the exchange below, so a call that loses the race
                // leaves its thread unstarted and it is simply dropped.
                var newThread = ManagedThread.CreateThread("device polling Timer", Continue);
                // Ensure that there is only a single thread.
                if (Interlocked.CompareExchange(ref _pollingThread, newThread, null) == null)
                {
                    // Only the caller whose CompareExchange stored its thread into the empty field
                    // reaches this point, so at most one polling thread is started per
                    // Start/StopThread cycle.
                    _log.Info("Starting device stats polling");

                    // A background thread does not keep the process alive, so a missed StopThread
                    // does not block process exit.
                    newThread.IsBackground = true;
                    newThread.SetApartmentState(ApartmentState.MTA);
                    newThread.Start();
                    // The event was created signalled and is set again here, so the first WaitOne
                    // in the loop returns at once instead of waiting out the interval.
                    _signal.Set();

                }
            }
        }
        /// <summary>
        /// Performs polling of network adapter statistics 
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private void Continue()
        {

            // The thread captures itself so the loop can tell when StopThread has cleared or
            // replaced the field.
            var thread = Thread.CurrentThread;
            while (true)
            {
                // Exit condition: StopThread sets the field to null, and a later Start may install
                // a different thread; either way this thread stops after finishing its current
                // pass.
                if (thread != _pollingThread) break;
                // Every exception is swallowed so the loop keeps running; an exception thrown
                // before WaitOne skips the wait, so the next pass starts at once.
                try
                {
                    // Statistics always come from the shared static instance, not from this, so
                    // every caller shares one poller and one set of results.
                    var currentStats = _instance.GetAdapterNetworkStatistics();
                    // The result can be null when the service call fails after the retry; it is
                    // dispatched as returned.
                    EventDispSink.MobilityEngineEventDispatcher.DispatchEvent(currentStats);
                    // Waits up to 6000 ms (6 seconds) between polls; StopThread sets the event so
                    // the wait ends early and the loop can observe the cleared field.
                    _signal.WaitOne(6000);
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Stops polling the drop stats. Do nothing if the polling is already stopped.
        /// </summary>
        private void StopThread(double joinWaitInterval = 1)
        {
            // Every failure here is swallowed, so stopping never throws to the caller.
            try
            {
                // Atomically takes ownership of the running thread and clears the field in one
                // step, so two concurrent stops cannot both join and abort the same thread.
                var thread = Interlocked.Exchange(ref _pollingThread, null);
                if (thread != null)
                {
                    // Wakes the thread from its interval wait so it can see the cleared field and
                    // leave the loop without waiting out the 6 seconds.
                    _signal.Set();
                    //wait for exit..if it doesn't exit within the intervl then abort the thread
                    if (!thread.Join(TimeSpan.FromSeconds(joinWaitInterval)))
                    {
                        // Abort is the fallback only when the thread has not ended within
                        // joinWaitInterval seconds; default 1 second, 7 seconds from
                        // UnsubscribeNetworkStatisticsUpdates.
                        try
                        {
                            thread.Abort();
                        }
                        catch { }
                    }
                }
                // The event is closed even when no thread was running; the next Start creates a
                // new one before it is used.
                if (_signal != null)
                {
                    _signal.Close();
                }

            }
            catch(Exception )
            {}
        }


        #endregion

        #region IDeviceManager Interface Implementation


        /// <summary>
        /// Subscribes for any events updates.
        /// </summary>
        /// <param name="handler">Event to be subscribed</param>
        public void SubscribeDeviceUpdates(Action<CDeviceEventArg> handler)
        {
            EventDispSink.MobilityEngineEventDispatcher.RegisterEvent(handler);
        }

        /// <summary>
        /// Unsubscribes any events updates.
        /// </summary>
        /// <param name="handler">Event to be un-subscribed</param>
        public void UnsubscribeDeviceUpdates(Action<CDeviceEventArg> handler)
        {
            EventDispSink.MobilityEngineEventDispatcher.UnregisterEvent(handler);
        }

        /// <summary>
        /// Subscribes for device stats updates. Starts the polling if
        /// the refresh mode is polling.
        /// </summary>
        /// <param name="handler">Event to be subscribed</param>
      
        public void SubscribeNetworkStatisticsUpdates(Action<CNetworkStatisticsEventArg> handler)
        {
            // The handler is registered before the mode is known, so it is in place before the
            // first polled statistics are dispatched.
            EventDispSink.MobilityEngineEventDispatcher.RegisterEvent(handler);
            // -1 means the refresh mode has not been read yet; it is fetched once and then cached
            // for every instance in the static field.
            if(_refreshMode == -1)
            {
                _refreshMode = EventManager.Instance.GetRefreshMode();
                _log.Info("RefreshMode = {0}", _refreshMode);
            }
            // Mode 1 is the only value that starts polling; any other value relies on the handler
            // registration alone.
            if (_refreshMode == 1)
            {
                // Start does nothing more when a polling thread already runs, so repeated
                // subscriptions share one thread.
                Interlocked.Increment(ref _statsSubscribers);
                _instance.Start();
            }
        }

        /// <summary>
        /// Unsubscribes from device stats upates. Stops the polling if
        /// the refresh mode is polling.
        /// </summary>
        /// <param name="handler">Event to be un-subscribed</param>
       
        public void UnsubscribeNetworkStatisticsUpdates(Action<CNetworkStatisticsEventArg> handler)
        {
            // Polling is stopped only when the last polling-mode statistics subscription is
            // removed.
            if(_refreshMode == 1 && Interlocked.Decrement(ref _statsSubscribers) <= 0)
            {
                Interlocked.Exchange(ref _statsSubscribers, 0);
                // Gives the thread up to 7 seconds to finish its current service call before it is
                // aborted.
                _instance.StopThread(7);
            }
            EventDispSink.MobilityEngineEventDispatcher.UnregisterEvent(handler);
        }

        /// <summary>
        /// Gets the available adapter list. This functions 
        /// returns CNetworkAdapterInfo of all network adapters.
        /// </summary>
        /// <param name="adapterList">List of Adapter Info.</param>
        /// <returns>
        /// true: If success
        /// false: If failed to retrieve the adapter list
        /// </returns>
        public bool GetAdapterList(out List<CDeviceInfo> adapterList)
        {

            var hResult = false;

            // The out value is null unless a call actually sets it, so callers see null on
            // failure.
            adapterList = null;

            try
            {
                // Each service call follows the same pattern: one attempt, and on any exception a
                // rebuilt proxy and exactly one retry; a failed retry is handed to
                // HandleCommunicationException and the result stays false.
                hResult = DeviceServiceFactory.Instance.ServiceProxy.GetAdapterList(out adapterList);
            }
            catch (Exception )
            {
                // Reinitialize proxy
                if(ReInitializeProxy())
                {
                    try
                    {
                        hResult = DeviceServiceFactory.Instance.ServiceProxy.GetAdapterList(out adapterList);
                    }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                }
            }
            // If ReInitializeProxy fails, no retry is made and false is returned with no further
            // handling of the first exception.
            return hResult;

        }

        /// <summary>
        /// Gets the adapters of the passed media type
        /// </summary>
        /// <param name="mediaType">Media type</param>
        /// <param name="adapterList">List of Adapter Info.</param>
        /// <returns>
        /// true: If success
        /// false: If failed to retrieve the adapter list
        /// </returns>
        public bool GetAdaptersByMedia(EnumMediaType mediaType, out List<CDeviceInfo> adapterList)
        {
            bool hResult = false;
            adapterList = null;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.GetAdaptersByMedia(mediaType, out adapterList);
            }
            catch (Exception )
            {
                // Reinitialize proxy
                if(ReInitializeProxy())
                {
                    try
                    {
                        hResult = DeviceServiceFactory.Instance.ServiceProxy.GetAdaptersByMedia(mediaType, out adapterList);
                    }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                }
            }
            return hResult;
        }


        /// <summary>
        /// Gets the wifi adapter list        
        /// </summary>
        /// <param name="adapterList">List of Wifi adapter infos</param>
        /// <returns>
        /// true: If success
        /// false: If failed to retrieve wifi adapter info
        /// </returns>
        public bool GetWifiAdapterList(out List<CWifiDeviceInfo> adapterList)
        {
            bool hResult = false;
            List<sydeTix.ClientDefinitions.CDeviceInfo> infoList = null;
            adapterList = null;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.GetWifiAdapterList(out infoList);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.GetWifiAdapterList(out infoList);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                    }
                }
            // The service list is converted only on success with a non-null list; an entry that is
            // not a CWifiDeviceInfo becomes a null element, so the list length always matches the
            // service list.
            if (hResult && infoList != null)
            {
                adapterList = new List<CWifiDeviceInfo>();
                foreach (var item in infoList)
                {
                    adapterList.Add(item as CWifiDeviceInfo);
                }
            }

            return hResult;

        }

        /// <summary>
        /// Gets the Ethernet Adapter List
        /// </summary>
        /// <param name="adapterList">List of ethernet adapter infos</param>
        /// <returns>
        /// true: If success
        /// false: If failed to retrieve wifi adapter info
        /// </returns>
        public bool GetEthernetAdapterList(out List<CEtherNetDeviceInfo> adapterList)
        {
            bool hResult = false;
            List<sydeTix.ClientDefinitions.CDeviceInfo> infoList = null;
            adapterList = null;

            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.GetEthernetAdapterList(out infoList);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.GetEthernetAdapterList(out infoList);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                    }
                }
            if (hResult && infoList != null)
            {
                adapterList = new List<CEtherNetDeviceInfo>();
                foreach (var item in infoList)
                {
                    adapterList.Add(item as CEtherNetDeviceInfo);
                }
            }

            return hResult;
        }

        /// <summary>
        /// Retrieves the active wifi adapter of the machine
        /// </summary>
        /// <param name="activeAdapter">On success returns the details of the wifi adapter, otherwise nothing</param>
        /// <returns>
        /// true: if success
        /// false: if failure
        /// </returns>
        public bool GetActiveWiFiAdapter(out CWifiDeviceInfo activeAdapter)
        {
            bool hResult = false;
            sydeTix.ClientDefinitions.CDeviceInfo adapter = null;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.GetActiveWiFiAdapter(out adapter);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.GetActiveWiFiAdapter(out adapter);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                    }
                }
            // A direct cast: on success, an adapter of another derived type throws
            // InvalidCastException here, outside any try block, so it reaches the caller.
            activeAdapter = hResult ? (CWifiDeviceInfo)adapter : null;
            return hResult;
        }

        /// <summary>
        /// Retrieves the active ethernet adapter of the machine
        /// </summary>
        /// <param name="activeAdapter">On success returns the details of the ethernet adapter, otherwise nothing</param>
        /// <returns>
        /// true: if success
        /// false: if failure
        /// </returns>
        public bool GetActiveEthernetAdapter(out CEtherNetDeviceInfo activeAdapter)
        {
            bool hResult = false;
            // This initial object is replaced by the out argument of a successful call; on failure
            // the ternary below still yields null.
            sydeTix.ClientDefinitions.CDeviceInfo adapter = new sydeTix.ClientDefinitions.CDeviceInfo();
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.GetActiveEthernetAdapter(out adapter);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.GetActiveEthernetAdapter(out adapter);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                    }
                }

            activeAdapter = hResult ? (CEtherNetDeviceInfo)adapter : null;
            return hResult;
        }

        /// <summary>
        /// Sets the passed wifi adapter as active adapter 
        /// </summary>
        /// <param name="activeAdapter">Wifi adapter to be activated</param>
        /// <returns>
        /// true: If success
        /// false: If failed to set the active wifi adapter
        /// </returns>
        public bool SetActiveWiFiAdapter(CDeviceInfo activeAdapter)
        {
            bool hResult = false;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.SetActiveWiFiAdapter(activeAdapter);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.SetActiveWiFiAdapter(activeAdapter);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                    }
                }
            return hResult;
        }

        /// <summary>
        /// Sets the passed Mobile broadband adapter as active adapter. 
        /// </summary>
        /// <param name="activeAdapter">Mobile broadband adapter to be activated</param>
        /// <returns>
        /// true: If success
        /// false: If failed to set the active Mobile adapter
        /// </returns>
        public bool SetActiveMobileDataAdapter(CDeviceInfo activeAdapter)
        {
            bool hResult = false;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.SetActiveMobileDataAdapter(activeAdapter);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.SetActiveMobileDataAdapter(activeAdapter);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                    }
                }
            return hResult;
        }

        /// <summary>
        /// Sets the passed ethernet adapter as active adapter
        /// </summary>
        /// <param name="activeAdapter">Ethernet adapter to be activated</param>
        /// <returns>
        /// true: If success
        /// false: If failed to set the active wifi adapter
        /// </returns>
        public bool SetActiveEthernetAdapter(CDeviceInfo activeAdapter)
        {
            bool hResult = false;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.SetActiveEthernetAdapter(activeAdapter);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.SetActiveEthernetAdapter(activeAdapter);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                    }
                }
            return hResult;

        }

        /// <summary>
        /// Retrieves supported device list
        /// </summary>
        /// <param name="adapterList">List of supported devices such as GSM, CDMA, Cellular Umts, ethernet, 
        /// wifi, etc.</param>
        /// <returns>
        /// true: If success
        /// false: If failed to retrieve the supported device list
        /// </returns>

        public bool GetSupportedDeviceList(out List<CDeviceInfo> adapterList)
        {
            bool hResult = false;
            adapterList = null;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.GetSupportedDeviceList(out adapterList);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.GetSupportedDeviceList(out adapterList);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                    }
                }
            return hResult;
        }

        /// <summary>
        /// Retrieves supported media list
        /// </summary>
        ///<param name="mediaList">List of media supported such as GSM, CDMA, Cellular Umts, ethernet,
        /// wifi, etc.</param>
        /// <returns>
        /// true: If success
        /// false: If failed to retrieve the supported media list
        /// </returns>
        public bool GetSupportedMediaList(out List<EnumMediaType> mediaList)
        {
            bool hResult = false;
            mediaList = null;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.GetSupportedMediaList(out mediaList);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.GetSupportedMediaList(out mediaList);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                    }
                }
            return hResult;
        }

        /// <summary>
        /// Gets the list of modems installed on the system
        /// </summary>
        /// <param name="adapterList">List of Modem details of modems installed on systems</param>
        /// <returns>
        /// true: if successful
        /// false: otherwise
        /// </returns>
        public bool GetDialAdapterList(out List<CDialupDeviceInfo> adapterList)
        {
            bool hResult = false;
            List<sydeTix.ClientDefinitions.CDeviceInfo> infoList = null;
            adapterList = null;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.GetModemList(out infoList);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.GetModemList(out infoList);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                    }
                }
            // Same conversion rule as the Wi-Fi list: entries of another type become nulls,
            // keeping the count.
            if (hResult && infoList != null)
            {
                adapterList = new List<CDialupDeviceInfo>();
                foreach (var item in infoList)
                {
                    adapterList.Add(item as CDialupDeviceInfo);
                }
            }            
            return hResult;

        }

        /// <summary>
        /// Gets the list of DSL modems
        /// </summary>
        /// <param name="adapterList">List of adapters details</param>
        /// <returns>
        /// true: If successful
        /// false: otherwise
        /// </returns>
        public bool GetDSLAdapterList(out List<CDSLDeviceInfo> adapterList)
        {
            bool hResult = false;
            List<sydeTix.ClientDefinitions.CDeviceInfo> infoList = null;
            adapterList = null;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.GetDSLModemList(out infoList);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.GetDSLModemList(out infoList);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                    }
                }
            if (hResult && infoList != null)
            {
                adapterList = new List<CDSLDeviceInfo>();
                foreach (var item in infoList)
                {
                    adapterList.Add(item as CDSLDeviceInfo);
                }
            }
            return hResult;
        }
        /// <summary>
        /// Retrieves the available count of adpaters for a particular media type
        /// </summary>
        /// <param name="mediaType">Media type</param>
        /// <param name="adapterCount">Count of available adapters</param>
        ///<returns>
        /// true: If success
        /// false: If failed
        /// </returns>
        public bool GetAdapterCount(EnumMediaType mediaType, out int adapterCount)
        {
            bool hResult = false;
            adapterCount = 0;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.GetAdapterCount(mediaType, out adapterCount);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.GetAdapterCount(mediaType, out adapterCount);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                    }
                }
            return hResult;
        }


        /// <summary>
        /// Sets the radio status of the selected adapter        
        /// </summary>
        /// <param name="adapter">Adapter</param>
        /// <param name="radioState">Radio state to be set</param>
        /// <returns>
        /// true: if successful
        /// false: otherwise
        /// </returns>
        public bool SetRadioStatus(CDeviceInfo adapter, EnumRadioState radioState)
        {

            bool hResult = false;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.SetRadioStatus(adapter, radioState);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.SetRadioStatus(adapter, radioState);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                    }
                }
            return hResult;
        }

        /// <summary>
        /// Retrieves the radio status of the selected adapter
        /// </summary>
        /// <param name="adapter">Adapter whose radio state to be retrieved</param>
        /// <param name="radioState">Radio state to be retrieved</param>
        /// <returns>
        /// true: if successful
        /// false: otherwise
        /// </returns>
        public bool GetRadioStatus(CDeviceInfo adapter, out EnumRadioState radioState)
        {
            bool hResult = false;
            radioState = EnumRadioState.Undefined;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.GetRadioStatus(adapter, out radioState);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.GetRadioStatus(adapter, out radioState);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                    }
                }
            return hResult;
        }

      
        /// <summary>
        /// Retrieves the active mobile data device
        /// </summary>
        /// <param name="activeAdapter">Active mobile broadband device</param>
        /// <returns>
        /// true: If successful
        /// false: otherwise
        /// </returns>
        public bool GetActiveMobileDataAdapter(out CMobileBroadbandDeviceInfo activeAdapter)
        {
            bool hResult = false;            
            sydeTix.ClientDefinitions.CDeviceInfo adapter = null;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.GetActiveMobileDataDeviceInfo(out adapter);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.GetActiveMobileDataDeviceInfo(out adapter);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                    }
                }
            // On failure the result is always null, whatever the out argument held.
            activeAdapter = (hResult) ? (CMobileBroadbandDeviceInfo)adapter : null;            
            return hResult;
        }
       /// <summary>
       /// Reset the active adapter statistics. If passed adapter info is null current active adapter
       /// statistics will be reset
       /// </summary>
       /// <param name="adapter">Adapter whose statistics is to be reset. If passed null
       /// statistics of current active adapter will be reset.</param>
        public void ResetAdapterNetworkStatistics(CDeviceInfo adapter)
        {
            try
            {
                 DeviceServiceFactory.Instance.ServiceProxy.ResetAdapterNetworkStatistics(adapter);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            DeviceServiceFactory.Instance.ServiceProxy.ResetAdapterNetworkStatistics(adapter);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                    }
                }
        }

        /// <summary>
        /// Refreshes avilable adapters with new ones.
        /// </summary>
        public void RefreshAvailableAdapters()
        {
            try
            {
                 DeviceServiceFactory.Instance.ServiceProxy.RefreshAvailableAdapters();
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            DeviceServiceFactory.Instance.ServiceProxy.RefreshAvailableAdapters();
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                    }
                }
        }

        
        /// <summary>
        /// Ejects the passed device    
        /// </summary>
        /// <param name="adapter">Adapter to be ejected from system</param>
        /// <returns>
        /// true: if success 
        /// false: if failed
        /// </returns>
        public bool EjectDevice(CDeviceInfo adapter)
        {
            try
            {
                 // The service call returns nothing, so success here means only that no exception
                 // reached this method.
                 DeviceServiceFactory.Instance.ServiceProxy.EjectDevice(adapter);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            DeviceServiceFactory.Instance.ServiceProxy.EjectDevice(adapter);
                        }
                    catch (Exception ex1) { DeviceServiceFactory.Instance.HandleCommunicationException(ex1); return false;}
                    }
                    else
                    {
                        return false;
                    }
                }
            // Reached only when the first call or the retry completed without an exception.
            return true;
        }

        /// <summary>
        /// Retrieves the current DSL service name
        /// </summary>
        /// <param name="serviceName">Service Name</param>
        /// <returns>
        /// true: If success
        /// false: If failed
        /// </returns>
        public bool GetDSLServiceName(out string serviceName)
        {
            bool hResult = false;
            // Starts as an empty string, so a failure that never reaches the service leaves
            // serviceName empty rather than null.
            serviceName = "";
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.GetDSLServiceName(out serviceName);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.GetDSLServiceName(out serviceName);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); return false; }
                    }
                }
            return hResult;
        }

        /// <summary>
        /// Sets the DSL service name
        /// </summary>
        /// <param name="serviceName">Service Name</param>
        /// <returns>
        /// true: if successful
        /// false: otherwise
        /// </returns>
        public bool SetDSLServiceName(string serviceName)
        {
            bool hResult = false;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.SetDSLServiceName(serviceName);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                             hResult =  hResult = DeviceServiceFactory.Instance.ServiceProxy.SetDSLServiceName(serviceName);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); return false; }
                    }
                }
            return hResult;
        }

        /// <summary>
        /// Gets the active adapter
        /// </summary>
        /// <param name="activeAdapter">Active DSL adapter</param>
        /// <returns>
        /// true: if success
        /// false: if failed
        /// </returns>
        public bool GetActiveDSLAdapter(out CDSLDeviceInfo activeAdapter)
        {
            bool hResult = false;
            sydeTix.ClientDefinitions.CDeviceInfo adapter = null;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.GetActiveDSLAdapter(out adapter);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.GetActiveDSLAdapter(out adapter);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); }
                    }
                }
            activeAdapter = (hResult) ? (CDSLDeviceInfo)adapter : null;
            return hResult;
        }

         ///<summary>          
         ///Sets the passed DSL/PPPoE adapter as active adapter. 
         ///</summary>
         ///<param name="activeAdapter">Adapter</param>
         ///<returns>
         ///true: if success
         ///false: if failed
         ///</returns>
        public bool SetActiveDSLAdapter(CDeviceInfo activeAdapter)
        {
            bool hResult = false;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.SetActiveDSLAdapter(activeAdapter);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                             hResult =  hResult = DeviceServiceFactory.Instance.ServiceProxy.SetActiveDSLAdapter(activeAdapter);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); return false; }
                    }
                }
            return hResult;
        }


        /// <summary>
        /// Checks if the passed media is initialized
        /// </summary>
        /// <param name="mediaType">Media type to be checked for initialization</param>
        /// <returns>
        /// true: If the passed media is initialized
        /// false: if the passed media is NOT initialized
        /// </returns>
        public bool IsMediaInitialized(EnumMediaType mediaType)
        {
            bool hResult = false;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.IsMediaInitialized(mediaType);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.IsMediaInitialized(mediaType);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); return false; }
                    }
                }
            return hResult;
        }
        /// <summary>
        /// Calls DeviceServiceFactory to ReInitialize the proxy
        /// </summary>
        /// <returns>
        /// true: if success
        /// false: if failed
        /// </returns>
        private bool ReInitializeProxy()
        {
            bool hResult = false;
            try
            {
                // An exception from the rebuild is logged and counted as failure, so callers never
                // see it and skip their retry.
                hResult = DeviceServiceFactory.Instance.ReInitializeProxy();
                _log.Info("ReInitializing DeviceManagerSDK Proxy. Result : {0}", hResult);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return hResult;

        }

        /// <summary>
        /// Disable the active device and sets the next device from the list
        /// of devices of any given media type
        /// </summary>
        /// <param name="mediaType">Mediatype from which the next device is to be set</param>
        /// <returns>
        /// true: On successfully enabling a device
        /// false: If a device cannot be enabled
        /// </returns>
        public bool SetNextAdapter(EnumMediaType mediaType)
        {
            bool hResult = false;
            try
            {
                hResult = DeviceServiceFactory.Instance.ServiceProxy.SetNextAdapter(mediaType);
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                            hResult = DeviceServiceFactory.Instance.ServiceProxy.SetNextAdapter(mediaType);
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); return false; }
                    }
                }
            return hResult;
        }

        /// <summary>
        /// Gets the active adapter statistics
        /// </summary>
        /// <returns>
        /// null: In case of error
        /// CAdapterNetworkStatisticsEventArg: On Success
        /// </returns>
        public CAdapterNetworkStatisticsEventArg GetAdapterNetworkStatistics()
        {
            CAdapterNetworkStatisticsEventArg currentNetworkStatistics = null;
            try
            {
                currentNetworkStatistics = DeviceServiceFactory.Instance.ServiceProxy.GetAdapterNetworkStatistics();
            }
             catch (Exception )
                {
                    // Reinitialize proxy
                    if(ReInitializeProxy())
                    {
                        try
                        {
                             currentNetworkStatistics = DeviceServiceFactory.Instance.ServiceProxy.GetAdapterNetworkStatistics();
                        }
                    catch (Exception ex) { DeviceServiceFactory.Instance.HandleCommunicationException(ex); return null; }
                    }
                }

            // The service already returns this type, so the as-cast only passes the value through,
            // including null.
            return currentNetworkStatistics as CAdapterNetworkStatisticsEventArg;          
        }

        #endregion
        /// <summary>
        /// Uninitialize the DeviceManager
        /// </summary>
        public static void Uninitialize()
        {
            // Only polling mode ever starts the thread, so only then is there something to stop.
            if(_refreshMode == 1)
            { 
                Interlocked.Exchange(ref _statsSubscribers, 0);
                _instance.Dispose();
            }
            // Dispatcher shutdown comes after the polling thread is stopped, so the thread does
            // not dispatch into a torn-down dispatcher.
            EventDispSink.MobilityEngineEventDispatcher.Uninitialize();

        }

        public void Dispose()
        {
            // Uses the default 1 second join before aborting the polling thread.
            StopThread();
        }
    }
}
