/*
 * Runs as a periodic engine task that owns the list of network monitors. It creates monitors when
 * adapters connect and removes them when adapters disconnect or are removed. Initialize seeds the
 * list from adapters whose link is already up and registers handlers for link, connection and
 * media manager events; Terminate unregisters them. Each Continue refreshes every monitor, which
 * makes it publish its statistics, and after a set number of calls saves them all. Reset requests
 * are wrapped as callbacks for PostCallback, and a monitor's statistics are saved when it leaves
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using sydeTix.Constants;
using sydeTix.AdapterCommon;
using sydeTix;
using sydeTix.EngineDefinitions;
using sydeTix.BasicStructs;
using sydeTix.AdapterCommon.Events;
using sydeTix.WiFi;
using sydeTix.Ethernet;
using sydeTix.MobilityService.Events;
using sydeTix.EventDispatchAndSink;
using sydeTix.MobilityServiceMediaManager;
using sydeTix.MobilityServiceDataAccess;
using sydeTix.Shared.VenueDiscovery;

namespace sydeTix.NetworkMonitor
{
    public class NetworkMonitorTask: MobilityEngineTask
    {
        #region Delegates
        private delegate void ConnectedEventDelegate(sydeTix.MobilityService.Events.ConnectedEvent evt);
        private delegate void DisconnectEventDelegate(sydeTix.AdapterCommon.Events.AbstractLinkDisconnectedEvent evt);
        private delegate void LinkConnectedEventDelegate(sydeTix.AdapterCommon.Events.AbstractLinkConnectedEvent evt);
        #endregion
        /// <summary>
        /// Singleton instance
        /// </summary>
        private static volatile IMobilityEngineTask currentInstance;
        /// <summary>
        /// Creates and starts the task on first access. After a previous creation or
        /// SetMockedInstance, it returns the stored instance without starting it again.
        /// </summary>
        public static IMobilityEngineTask Current
        {
            get
            {
                if (currentInstance == null)
                {
                    currentInstance = new NetworkMonitorTask();
                    // This Start is the instance method of IMobilityEngineTask, not the static
                    // Start below.
                    currentInstance.Start();
                }
                return currentInstance;
            }
        }
        /// <summary>
        /// Forces creation and start through the Current getter.
        /// </summary>
        public static void Start()
        {
            if (Current == null)
            {
                throw new Exception("NetworkMonitorTask failed to initialize");
            }
        }
        /// <summary>
        /// Stops the running instance and clears it, so the next Current access builds and starts a
        /// fresh task.
        /// </summary>
        public static void Stop()
        {
            if (currentInstance != null)
            {
                currentInstance.Stop();
                currentInstance = null;
            }
        }
        /// <summary>
        /// This function is useful for Unit Testing, where the calls to NetworkMonitorTask
        /// need to be mocked with an object of type IMobilityEngineTask
        /// </summary>
        /// <param name="mockInstance"></param>
        public static void SetMockedInstance(IMobilityEngineTask mockInstance)
        {
            // Swaps the instance in without stopping the previous one or starting the new one.
            currentInstance = mockInstance;
        }

        // Data
        private List<AbstractNetworkMonitor> networkMonitors = new List<AbstractNetworkMonitor>();
        private int StoreInterval = 120000; // Store statistics every 2 minutes
        /// <summary>
        /// Counts Continue calls since the last save; Continue holds the threshold.
        /// </summary>
        private int SaveCount = 0; 
        sydeTix.Logger.IAppLog logger = new sydeTix.Logger.AppLog("", true);

        /// <summary>
        /// Default Constructor
        /// </summary>
        protected NetworkMonitorTask() : base("NetworkMonitor")
        {
            // StoreInterval divided by this value gives the save threshold of 20 used in Continue.
            SleepInterval = 6000;
        }
        
        /// <summary>
        /// Initializes the event sink with the list of Adapters and adds handlers for events
        /// </summary>
        public override void Initialize()
        {
            List<GenericAdapter> adapters;
            // If the adapter list cannot be fetched, no monitors are created, but the handlers
            // below are still registered.
            if (MSMediaManager.GetInstance.GetAllAdapters(out adapters))
            {
                foreach (GenericAdapter ga in adapters)
                {
                    // Only adapters whose link is already up get monitors here; the others are
                    // picked up later through the connect events.
                    if (ga.LinkState == EnumAdapterLinkState.LinkUp)
                    {
                        String NetworkName = null;
                        // For Wi-Fi the SSID is fetched as the network name; for any other adapter
                        // it stays null.
                        if (ga is WifiAdapter)
                        {
                            (ga as WifiAdapter).GetConnectionSSID(out NetworkName);
                        }
                        AddMonitoringForAdapter(ga, NetworkName);
                    }
                }                
            }

            MobilityEngineEventDispatcher.RegisterEvent(new LinkConnectedEventDelegate(OnLinkConnectedEvent));
            MobilityEngineEventDispatcher.RegisterEvent(new ConnectedEventDelegate(OnConnectedEvent));
            MobilityEngineEventDispatcher.RegisterEvent(new DisconnectEventDelegate(OnDisconnectedEvent));
            MobilityEngineEventDispatcher.RegisterEvent(new HandleMediaManagerEventDelegate(OnMSMediaManagerEvent));
        }

        public override void Terminate()
        {
            MobilityEngineEventDispatcher.UnregisterEvent(new LinkConnectedEventDelegate(OnLinkConnectedEvent));
            MobilityEngineEventDispatcher.UnregisterEvent(new ConnectedEventDelegate(OnConnectedEvent));
            MobilityEngineEventDispatcher.UnregisterEvent(new DisconnectEventDelegate(OnDisconnectedEvent));
            MobilityEngineEventDispatcher.UnregisterEvent(new HandleMediaManagerEventDelegate(OnMSMediaManagerEvent));
            base.Terminate();
        }
        
        private void AddMonitoringForAdapter(GenericAdapter adapter, string NetworkName)
        {
            logger.TraceEnter();
            try
            {
                // An adapter that already has an AdapterNetworkMonitor is left alone, and venue
                // discovery is skipped too. Repeated connected and link-connected events for one
                // adapter therefore add no duplicate monitors.
                foreach (var m in networkMonitors)
                {
                    if(m is AdapterNetworkMonitor)
                    {
                        var adapterMonitor = m as AdapterNetworkMonitor;
                        if (adapterMonitor.AdapterID == adapter.DeviceInfo.Id)
                        {
                            logger.Info("Monitoring for Adapter {0} already exists. Returning..", adapter.DeviceInfo.Id);
                            return;
                        }
                    }
                }

                AdapterNetworkMonitor newAdapterMonitor = new AdapterNetworkMonitor(adapter, adapter.DeviceInfo.FriendlyName);
                // Saved totals are loaded before the monitor joins the list, so the first refresh
                // in Continue adds to them instead of starting from zero.
                newAdapterMonitor.Read();
                networkMonitors.Add(newAdapterMonitor);

                { // Venue Monitoring
                    string venueId, venueName, transitionType;
                    // Venue monitors are tried only for Ethernet and Wi-Fi adapters, using the
                    // adapter's own network name and address properties. A monitor is added only
                    // when discovery reports SUCCEEDED.
                    if (adapter is ENetAdapter)
                    {
                        ENetAdapter enet = adapter as ENetAdapter;
                        if (VenueManager.VenueManagerInstance.DiscoverVenue(adapter.DeviceInfo.Media,enet.AdapterAddressProperties, enet.NetworkName, out venueId, out venueName, out transitionType, false) == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                        {
                            VenueNetworkMonitor venueMonitor = new VenueNetworkMonitor(adapter, venueName, venueId);
                            venueMonitor.Read();
                            networkMonitors.Add(venueMonitor);
                        }
                    }
                    else if (adapter is WifiAdapter)
                    {
                        WifiAdapter wifi = adapter as WifiAdapter;
                        if (VenueManager.VenueManagerInstance.DiscoverVenue(adapter.DeviceInfo.Media, wifi.AdapterAddressProperties, wifi.NetworkName, out venueId, out venueName, out transitionType, false) == VENUE_DISCOVERY_RETURN_CODES.SUCCEEDED)
                        {
                            VenueNetworkMonitor venueMonitor = new VenueNetworkMonitor(adapter, venueName, venueId);
                            venueMonitor.Read();
                            networkMonitors.Add(venueMonitor);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed; monitors added before the failure stay in
                // the list.
                logger.Info(ex);
            }

            logger.TraceExit();
        }
        private void RemoveMonitoringForAdapter(AdapterId adapterId)
        {
            logger.TraceEnter();
            
            // Matches are collected first, because removing from networkMonitors inside a foreach
            // over it would throw InvalidOperationException.
            List<AbstractNetworkMonitor> toRemove = new List<AbstractNetworkMonitor>();
            foreach (AbstractNetworkMonitor monitor in networkMonitors)
            {
                // Every monitor of any kind whose ParentID matches is removed, not just the
                // AdapterNetworkMonitor.
                if(monitor.ParentID == adapterId)
                {
                    toRemove.Add(monitor);
                }
            }
            foreach(AbstractNetworkMonitor monitor in toRemove)
            {
                networkMonitors.Remove(monitor);
                // Store runs after removal, so the last totals of each departing monitor are
                // written.
                monitor.Store();
            }
            logger.TraceExit();
        }
        public override void Continue()
        {
            try
            {
                // Each refresh reads the adapter counters and publishes an event. An exception
                // from one monitor stops the remaining refreshes and any save for this call, and
                // the catch below logs it.
                networkMonitors.ForEach(monitor => monitor.Refresh());
                // The post-increment compares the old count. With 120000 / 6000 = 20, counts 0
                // through 20 fail the test, so the save happens on the 22nd call, after which the
                // count restarts at 0.
                if (SaveCount++ > (StoreInterval / SleepInterval))
                {
                    SaveCount = 0;
                    networkMonitors.ForEach(monitor => monitor.Store());
                }
            }
            catch (System.Exception ex)
            {
                logger.Error("NetworkMonitorTask.Run() caught exception of type {0}, message: {1}, {2}", ex.GetType().Name, ex.Message, ex.StackTrace);
            }
        }

        public void ResetAdapterStatistics(AdapterId adapterId)
        {
            // This callback ignores its state argument and uses the captured adapterId instead.
            SendOrPostCallback resetDisplayCallback = new SendOrPostCallback(
                delegate(object o)
                {
                    foreach (var monitor in networkMonitors)
                    {
                        // Only AdapterNetworkMonitor instances are reset; other monitors with the
                        // same ParentID keep their totals.
                        if (monitor is AdapterNetworkMonitor && (monitor as AdapterNetworkMonitor).AdapterID == adapterId)
                        {
                            monitor.ResetTotals();
                        }
                    }
                }
            );
            PostCallback(resetDisplayCallback, adapterId);            
        }
        public void ResetVenueStatistics(string venueId)
        {
            SendOrPostCallback resetDisplayCallback = new SendOrPostCallback(
                delegate(object o)
                {
                    // The venue id comes back as the callback state given to PostCallback below.
                    string vId = o as string;
                    foreach (var monitor in networkMonitors)
                    {
                        if (monitor is VenueNetworkMonitor && (monitor as VenueNetworkMonitor).VenueID == vId)
                        {
                            monitor.ResetTotals();
                        }
                    }
                }
            );
            PostCallback(resetDisplayCallback, venueId);
        }
        public void ResetNamedNetworkStatistics(string networkName, EnumMediaType media)
        {
            SendOrPostCallback resetDisplayCallback = new SendOrPostCallback(
                delegate(object o)
                {
                    string name = o as string;
                    foreach (var monitor in networkMonitors)
                    {
                        // Matching uses NetworkName alone, so a named monitor with this name is
                        // reset whatever its media type.
                        if (monitor is NamedNetworkMonitor && (monitor as NamedNetworkMonitor).NetworkName == name)
                        {
                            monitor.ResetTotals();
                        }
                    }
                }
            );
            PostCallback(resetDisplayCallback, networkName);
        }

        private void OnMSMediaManagerEvent(MSMediaManagerEvent evt)
        {
            // Null events are ignored, and only device events from the media handler are passed
            // on; all others are dropped.
            if (evt == null)
            {
                return;
            }
            if (evt is MSMediaHandlerDeviceEvent)
            {
                MSMediaHandlerDeviceEvent mediaEvent = evt as MSMediaHandlerDeviceEvent;
                OnDeviceEvent(mediaEvent.DeviceEvent);
            }
        }

        /// <summary>
        /// SourceRevision NetworkMonitorTask::OnConnectedEvent_v1.1
        /// </summary>
        /// <param name="evt"></param>
        protected void OnConnectedEvent(sydeTix.MobilityService.Events.ConnectedEvent evt)
        {
            logger.TraceEnter();
            GenericAdapter adapter = evt.ConnectedAdapter;
            if (adapter != null)
            {
                if (adapter.DeviceInfo != null)
                {
                    logger.Info("Adding Monitoring for Adapter {0} {1}", adapter.DeviceInfo.Id, adapter.DeviceInfo.FriendlyName);
                }
                // The mobile network name is passed when the event carries one; otherwise an empty
                // string is passed.
                AddMonitoringForAdapter(adapter, evt.OpenMobileNetwork != null? evt.OpenMobileNetwork.NetworkName : String.Empty);
            }
            else
            {
                logger.Error("NetworkMonitorTask.OnConnectedEvent(): Adapter is null");
            }
            logger.TraceExit();
        }

        /// <summary>
        /// This is also needed for Wi-Fi Networks, not just for Ethernet, to enable 
        /// monitoring of venues even when not connected to a profile
        /// </summary>
        /// <param name="evt"></param>
        protected void OnLinkConnectedEvent(AbstractLinkConnectedEvent evt)
        {
            logger.TraceEnter();
            GenericAdapter adapter = null;
            // The event carries only the adapter id and name, so the adapter object is looked up;
            // if it is not found, nothing is monitored.
            if (MSMediaManager.GetInstance.GetAdapterByID(evt.AdapterGUID, out adapter))
            {
                logger.Info("Adding Monitoring for Adapter {0} {1}", evt.AdapterGUID, evt.AdapterName);
                AddMonitoringForAdapter(adapter, evt.NetworkName);
            }
            else
            {
                logger.Error("NetworkMonitorTask.OnLinkConnectedEvent(): Adapter {0} {1} not found", evt.AdapterGUID, evt.AdapterName);
            }
            logger.TraceExit();
        }
        /// <summary>
        /// SourceRevision NetworkMonitorTask::OnDisconnectedEvent_v1.1
        /// </summary>
        /// <param name="evt"></param>
        protected void OnDisconnectedEvent(AbstractLinkDisconnectedEvent evt)
        {
            logger.TraceEnter();
            // Removes every monitor tied to this adapter and saves its statistics.
            RemoveMonitoringForAdapter(evt.AdapterGUID);
            logger.TraceExit();
        }

        protected void OnDeviceEvent(DeviceEventArg eventParam)
        {
            logger.TraceEnter();

            // Only DeviceRemoved has an effect; state changes and any other device events leave
            // the monitors as they are.
            switch (eventParam.DeviceEvent)
            {
                case EnumDeviceEvent.DeviceRemoved:
                    RemoveMonitoringForAdapter(eventParam.DeviceInfo.Id);
                    break;
                case EnumDeviceEvent.DeviceStateChanged:
                    break;
            }

            logger.TraceExit();
        }
    }
}
