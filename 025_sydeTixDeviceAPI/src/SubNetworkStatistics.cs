/*
 * Turns adapter network-monitoring events from the engine dispatcher into adapter statistics for
 * clients, and keeps the latest set for polling. The single instance registers OnStatisticsEvent
 * when it is created. Each adapter-scoped event is matched to its adapter through the media
 * manager, converted to DeviceInfo and copied into an AdapterNetworkStatisticsArg. That argument
 * is dispatched back through the same dispatcher unless the refresh mode turns dispatching off. It
 * is then stored for GetAdapterNetworkStatistics. The refresh mode is read once, at construction,
 * from galroLor.SharedRegkeyHelper.
 */
using System.Timers;
using BasicStructs = sydeTix.BasicStructs;
using sydeTix.Constants;
using EngineDefinitions = sydeTix.EngineDefinitions;
using EventDispatchAndSink = sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using NetworkMonitoringEvent = sydeTix.MobilityService.Events.NetworkMonitoringEvent;
using MSMediaManager = sydeTix.MobilityServiceMediaManager.MSMediaManager;
using AdapterMonitoringEvent = sydeTix.MobilityService.Events.AdapterMonitoringEvent;
using GenericAdapter = sydeTix.AdapterCommon.GenericAdapter;

namespace sydeTix.DeviceAPI
{
    public class SubNetworkStatistics
    {
        /// <summary>
        /// Fixed for the lifetime of the singleton, so later changes to the stored setting are not
        /// seen; 1 means statistics are only cached, never dispatched.
        /// </summary>
        private readonly int _refreshMode;
        private delegate void StatisticsEventDelegate(NetworkMonitoringEvent evt);
        /// <summary>
        /// Holds the most recent statistics from whichever adapter reported last, with no
        /// per-adapter separation. It starts as an empty argument and is only ever replaced by a
        /// newly built one, so GetAdapterNetworkStatistics never returns null.
        /// </summary>
        private EngineDefinitions.AdapterNetworkStatisticsArg _adapterStatsEvent;
        private static readonly IAppLog log = new AppLog("", true);
        public static SubNetworkStatistics GetInstance()
        {
            return _instance;
        }
        
        #region Private_Fields
        private readonly IAppLog _log = new AppLog("", true);
        #endregion Private_Fields
        private static readonly SubNetworkStatistics _instance = new SubNetworkStatistics();
        private SubNetworkStatistics()
        {
            EventDispatchAndSink.MobilityEngineEventDispatcher.RegisterEvent(new StatisticsEventDelegate(OnStatisticsEvent));
            _adapterStatsEvent = new EngineDefinitions.AdapterNetworkStatisticsArg();
            _refreshMode = galroLor.SharedRegkeyHelper.GetRefreshMode();
            _log.Info("RefreshMode={0}", _refreshMode);
        }
       ~SubNetworkStatistics()
	   {
		EventDispatchAndSink.MobilityEngineEventDispatcher.UnregisterEvent(new StatisticsEventDelegate(OnStatisticsEvent));
	   }
       protected void OnStatisticsEvent(NetworkMonitoringEvent evt)
       {
            bool ret = false; 
            EngineDefinitions.NetworkStatisticsArg statsEvent = null;
			// Events that are not adapter-scoped, and GUIDs the media manager cannot resolve to an
			// adapter, are dropped without touching the cached statistics.
			AdapterMonitoringEvent adapterEvent = evt as AdapterMonitoringEvent;
			if (adapterEvent != null)
			{
				GenericAdapter adapter = null;
                ret = MSMediaManager.GetInstance.GetAdapterByID(adapterEvent.AdapterGUID, out adapter);
				if ((ret) && (adapter != null))
				{
		            // The local is typed as the base NetworkStatisticsArg, so the adapter-specific
		            // DeviceInfo has to be set through a cast.
		            statsEvent = new EngineDefinitions.AdapterNetworkStatisticsArg();
                    ProcessDeviceEvents deviceEvent = new ProcessDeviceEvents();
                    EngineDefinitions.DeviceInfo deviceInfo;
                    deviceEvent.ConvertAdapterToDeviceInfo(adapter, out deviceInfo);
                    (statsEvent as EngineDefinitions.AdapterNetworkStatisticsArg).DeviceInfo = deviceInfo;
                    statsEvent.BytesReceived = evt.BytesReceived;
                    statsEvent.BytesSent = evt.BytesSent;
                    statsEvent.DownloadDataRate = evt.DownloadDataRate;
                    statsEvent.ParentID = adapterEvent.AdapterGUID;
                    statsEvent.Speed = evt.Speed;
                    statsEvent.TotalBytesReceived = evt.TotalBytesReceived;
                    statsEvent.TotalBytesSent = evt.TotalBytesSent;
                    statsEvent.UploadDataRate = evt.UploadDataRate;
                    statsEvent.DownloadDataRate = evt.DownloadDataRate;
                    statsEvent.MaxDownloadDataRate = evt.MaxDownloadDataRate;
                    statsEvent.MaxUploadDataRate = evt.MaxUploadDataRate;

                    bool dispatchStatisticsEvent = true;
                    // With refresh mode 1 no event goes out, and clients are expected to poll
                    // GetAdapterNetworkStatistics instead; every other value dispatches.
                    if (_refreshMode == 1)
                    {
                        dispatchStatisticsEvent = false;
                    }
                    if (dispatchStatisticsEvent)
                    {
                        EventDispatchAndSink.MobilityEngineEventDispatcher.DispatchEvent(statsEvent);
                    }
                    // The cache is updated whether or not the event was dispatched, which keeps
                    // polled values current in refresh mode 1.
                    _adapterStatsEvent = statsEvent as EngineDefinitions.AdapterNetworkStatisticsArg;
				}
			}
       }

        /// <summary>
        /// Returns the shared cached object itself, so callers see the last adapter that reported,
        /// not necessarily the one they care about.
        /// </summary>
        public EngineDefinitions.AdapterNetworkStatisticsArg GetAdapterNetworkStatistics()
        {
            return _adapterStatsEvent;
        }
    }
}
