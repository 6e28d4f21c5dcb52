/*
 * Shows traffic statistics for a user-chosen network adapter: sent, received and total bytes for
 * the current session, the cumulative counts and the data rate. Construction posts InitDevices to
 * the device dispatcher, which reads the adapter list and subscribes to statistics events. It then
 * hands off to DoInitDevices on the UI dispatcher, which builds the device list and starts a
 * three-second timer. Statistics events fill a DeviceStatistics per device, held in a dictionary.
 * FinishInit, reached from the timer or after each event, raises change notifications so the view
 * picks up values that were written without notification. UninitDevices drops the SDK
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Threading;
using System.Windows.Input;

using sydeTix.ClientDefinitions;
using sydeTix.NetworkSDK;
using sydeTix.Logger;
using sydeTix.DeviceSDK;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Presentation.Utils;
using iMobility.Resources;
using iMobility.Util;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    class UsageStatsViewModel : BaseWindowViewModel
    {
        /// <summary>
        /// One row of the statistics grid. Its setters raise no change notification, so updates
        /// become visible only when OnAllPropertiesChanged is called on the row.
        /// </summary>
        public class ConnectionStats : BaseNotifyPropertyChanged
        {
            public string Label { get; set; }
            public string Duration { get; set; }
            public string Sent { get; set; }
            public string Received { get; set; }
            public string Total { get; set; }
        }

        public class DeviceStatistics : BaseNotifyPropertyChanged
        {
            public DeviceStatistics()
            {
                // Labels come from the string table, with the given English text used as the
                // fallback.
                CurrentSession = new ConnectionStats() { Label = StringTable.Get(SRID.Stats_Session, "Current Session") };
                Cumulative = new ConnectionStats() { Label = StringTable.Get(SRID.Stats_Cumulative, "Cumulative") };
                DataRate = new ConnectionStats() { Label = StringTable.Get(SRID.Stats_DataRate, "Data Rate") };
            }

            public ConnectionStats CurrentSession { get; private set; }
            public ConnectionStats Cumulative { get; private set; }
            public ConnectionStats DataRate { get; private set; }

            /// <summary>
            /// Yields the three rows in a fixed order: session, cumulative, rate.
            /// </summary>
            public IEnumerable<ConnectionStats> All
            {
                get
                {
                    yield return CurrentSession;
                    yield return Cumulative;
                    yield return DataRate;
                }
            }

            public string CumulativeAsOf { get; set; }
        }


        #region Object model

        private readonly IAppLog _log = new AppLog("");
        private readonly DispatcherTimer _delayInitCompleteTimer;
        /// <summary>
        /// Keyed by adapter name. Holds the allowed adapters from DoInitDevices and any adapter
        /// that has raised a statistics event.
        /// </summary>
        private readonly Dictionary<string, DeviceStatistics> _deviceStatsDict = new Dictionary<string, DeviceStatistics>();
        private readonly ObservableCollection<string> _deviceList = new ObservableCollection<string>();

        private List<CDeviceInfo> _deviceInfoList;

        private DeviceStatistics _deviceStats = new DeviceStatistics();
        private string _selectedDevice = String.Empty;
        /// <summary>
        /// Set by the first statistics event, so only that event picks the initial device.
        /// </summary>
        private bool _selectedDeviceSet;

        #endregion


        #region Constructor

        public UsageStatsViewModel()
        {
            FormStatus = EnumFormStatus.INITIALIZING;

            InitCommands();

            // Fires on the UI dispatcher at idle priority three seconds after DoInitDevices starts
            // it, ending the loading state even if no statistics event arrives.
            _delayInitCompleteTimer = new DispatcherTimer(TimeSpan.FromSeconds(3),
                                                          DispatcherPriority.ApplicationIdle,
                                                          (sender, e) => FinishInit(),
                                                          BaseViewModel.Dispatcher);
            App.DeviceDispatcher.BeginInvoke(InitDevices);
        }

        #endregion


        #region Functions

        private void InitDevices()
        {
            // The adapter list is kept for DoInitDevices and later for ResetStats.
            SdkCache.Device.GetAdapterList(out _deviceInfoList);
            SdkCache.SubscribeNetworkStatisticsUpdates(OnNetworkStatisticsEvent);
            BaseViewModel.Dispatcher.BeginInvoke(DoInitDevices);
        }

        public void UninitDevices()
        {
            CleanUp();
        }

        private void DoInitDevices()
        {
            _deviceList.Clear();

            if (_deviceInfoList != null && _deviceInfoList.Count > 0)
            {
                // add adapters that are allowed
                foreach (var dev in _deviceInfoList)
                {
                    if (dev.IsAllowed)
                    {
                        _deviceList.Add(dev.DeviceName);
                        // Each allowed adapter gets fresh, empty statistics, replacing any entry
                        // an earlier event already created under that name.
                        _deviceStatsDict[dev.DeviceName] = new DeviceStatistics();
                    }
                }
            }
            _delayInitCompleteTimer.Start();
        }


        protected override void FinishInit()
        {
            _delayInitCompleteTimer.Stop();
            base.FinishInit();

            // Notify all subproperty changed
            DeviceStats.OnAllPropertiesChanged();
            // The rows are notified as well, because their own setters never notify.
            foreach (var connStats in DeviceStats.All)
            {
                connStats.OnAllPropertiesChanged();
            }
        }


        #endregion


        #region Event handlers

        public DeviceStatistics DeviceStats
        {
            get { return _deviceStats; }
            set { SetValue(ref _deviceStats, value); }
        }

        public ObservableCollection<string> DeviceList
        {
            get { return _deviceList; }
        }

        public string SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                SetValue(ref _selectedDevice, value);
                // The new name must already be a key in _deviceStatsDict, or the indexer throws.
                // The matching statistics then replace DeviceStats through its notifying setter.
                DeviceStats = _deviceStatsDict[_selectedDevice];
            }
        }

        #endregion


        #region Event

        void OnNetworkStatisticsEvent(CNetworkStatisticsEventArg eventParam)
        {
            // Events may arrive on another thread, so the call re-posts itself to the UI
            // dispatcher, and all dictionary and field access happens there.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => OnNetworkStatisticsEvent(eventParam)));
                return;
            }

            CAdapterNetworkStatisticsEventArg adapterEventArg = eventParam as CAdapterNetworkStatisticsEventArg;
            DeviceStatistics stats;
            var now = DateTime.Now;

            // An adapter not yet known, for example one left out as not allowed, gets its own
            // entry here, so the dictionary may hold more names than DeviceList.
            if (!(_deviceStatsDict.TryGetValue(adapterEventArg.DeviceInfo.DeviceName, out stats)))
            {
                stats = new DeviceStatistics();
                _deviceStatsDict[adapterEventArg.DeviceInfo.DeviceName] = stats;
            }

            // DataRate
            stats.DataRate.Sent = ByteHelper.ConvertByteRateToString(Math.Max(0, eventParam.UploadDataRate));
            stats.DataRate.Received = ByteHelper.ConvertByteRateToString(Math.Max(0, eventParam.DownloadDataRate));
            stats.DataRate.Total = ByteHelper.ConvertByteRateToString(Math.Max(0L, (long)eventParam.UploadDataRate + (long)eventParam.DownloadDataRate));

            // CurrentSession
            stats.CurrentSession.Duration = String.Empty;
            stats.CurrentSession.Sent = ByteHelper.ConvertBytesToString(Math.Max(0L, eventParam.BytesSent));
            stats.CurrentSession.Received = ByteHelper.ConvertBytesToString(Math.Max(0L, eventParam.BytesReceived));
            // The total clamps the raw sum as a whole. For example, sent 100 and received -20
            // shows received as 0 but the total as 80.
            stats.CurrentSession.Total = ByteHelper.ConvertBytesToString(Math.Max(0L, eventParam.BytesSent + eventParam.BytesReceived));

            // Cumulative
            stats.Cumulative.Sent = ByteHelper.ConvertBytesToString(Math.Max(0L, eventParam.TotalBytesSent));
            stats.Cumulative.Received = ByteHelper.ConvertBytesToString(Math.Max(0L, eventParam.TotalBytesReceived));
            stats.Cumulative.Total = ByteHelper.ConvertBytesToString(Math.Max(0L, eventParam.TotalBytesSent + eventParam.TotalBytesReceived));
            stats.CumulativeAsOf = string.Format("{0} {1}", now.ToShortDateString(), now.ToLongTimeString());

            // Select initial device
            if (!_selectedDeviceSet)
            {
                // The first event's adapter becomes the selected device. The backing field is
                // written directly, so no change notification is raised here.
                _selectedDeviceSet = true;
                _selectedDevice = adapterEventArg.DeviceInfo.DeviceName;
            }

            if (adapterEventArg.DeviceInfo.DeviceName == _selectedDevice)
            {
                // Writing the field instead of the DeviceStats property leaves the notification to
                // FinishInit.
                _deviceStats = stats;
            }

            //  OnNetworkStatisticsEvent() is called asynchronously, so we can't tell when all the stats are added to the _deviceStatsDict
            //  Therefore, the approach is to show the loading message for a few seconds before the proper stats are updated.
            Dispatcher.BeginInvoke(FinishInit);
        }

        void ResetStats()
        {
            // Does nothing when the adapter list read at start-up has no entry with the selected
            // name. The reset itself runs on the SDK dispatcher.
            var device = _deviceInfoList.Find(o => o.DeviceName == _selectedDevice);
            if (device != null)
            {
                App.SdkDispatcher.BeginInvoke(SdkCache.Device.ResetAdapterNetworkStatistics, device);
            }
        }

        protected override void CleanUp()
        {
            // Only removes the statistics subscription; the timer and collections are left as they
            // are.
            SdkCache.UnsubscribeNetworkStatisticsUpdates(OnNetworkStatisticsEvent);
        }

        #endregion


        #region Commands

        private void InitCommands()
        {
            ResetStatsCommand = new RelayCommand(o => ResetStats());
        }

        public ICommand ResetStatsCommand { get; private set; }

        #endregion

    }
}
