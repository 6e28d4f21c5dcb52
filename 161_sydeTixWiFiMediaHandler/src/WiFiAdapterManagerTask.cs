/*
 * Runs beside the WiFi adapter manager and turns OS device-change events into adapter add and
 * remove calls. OnOSDeviceChange filters events by a class-guid list and a discard list of event
 * names. It then sets a volatile arrival or removal flag and calls ContinueNow. On the next pass,
 * Continue lists the devices again, compares them with AvailableAdapters, and calls
 * ProcessDeviceArrived or ProcessDeviceRemoved with the differences. Retry counters keep a flag
 * pending for a few more passes when the device list does not yet show the change. Dispose
 * unsubscribes from DeviceWatcher before stopping.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using sydeTix.EventDispatchAndSink;
using sydeTix.AdapterCommon;
using sydeTix.Constants;
using sydeTix.WiFi;
using sydeTix.BasicStructs;
using sydeTix.Logger;
using sydeTix.galroLor;
using sydeTix.GenericMediaHandler;

namespace sydeTix.WiFiMediaHandler
{
    internal partial class WiFiAdapterManager
    {
        protected class WiFiAdapterManagerTask : MobilityEngineTask
        {
            /// <summary>
            /// The owning manager: Continue reads its adapter collection and calls its device
            /// handlers.
            /// </summary>
            private WiFiAdapterManager _adapterManager;

            private AppLog _log = new AppLog("", true);

            /// <summary>
            /// Counts the extra passes made after an arrival signal that found no new device. With
            /// the "&gt;= 3" test, a fourth miss in a row resets it and drops the pending arrival.
            /// </summary>
            private int _arrivedScanRetry = 0;
            /// <summary>
            /// Volatile because OnOSDeviceChange sets it and Continue reads and clears it.
            /// </summary>
            private volatile bool _adaptersArrived = false;

            private int _removedScanRetry = 0;
            private volatile bool _adaptersRemoved = false;

            /// <summary>
            /// Class-guid filter for WiFi device events, loaded in Initialize. When it has no
            /// entries, it filters nothing.
            /// </summary>
            OSDeviceChangeFilterData _WiFiDeviceChangeFilterData = null;

            internal WiFiAdapterManagerTask(AbstractAdapterManager adapterManager)
                : base("WiFiAdapterManagerTask")
            {
                _adapterManager = (WiFiAdapterManager)adapterManager;
                SleepInterval = 200;
            }

            public override void Initialize()
            {
                _WiFiDeviceChangeFilterData = new OSDeviceChangeFilterData(Constants.EnumMediaType.WiFi);
                _WiFiDeviceChangeFilterData.LoadData();

                DeviceWatcher.Instance.DeviceChangeEvent += new DeviceEventHandler(OnOSDeviceChange);
            }

            /// <summary>
            /// Arrival: any listed device that is not MobileData and has no adapter in the
            /// collection counts as new and settles the pending arrival. Removal: any adapter whose
            /// DeviceInfo is missing from the list (compared with Contains) is reported as removed.
            /// The manager is called only after both checks.
            /// </summary>
            public override void Continue()
            {
                List<GenericDeviceInfo> newDevices = new List<GenericDeviceInfo>();
                List<AdapterId> removedDevices = new List<AdapterId>();

                if (_adaptersArrived || _adaptersRemoved)
                {
                    _log.Info("Task Processing device events: arrived {0}, removed {1}", _adaptersArrived, _adaptersRemoved);

                    IAbstractDeviceEnumerator enumerator = _adapterManager.GetDeviceEnumerator();
                    // The flag is captured and cleared before enumerating, so an arrival event
                    // that comes in during GetDevices sets it again and is not lost.
                    bool arrivedPending = _adaptersArrived;
                    _adaptersArrived = false;
                    List<GenericDeviceInfo> currentDevices = enumerator.GetDevices();

                    Logic.Assert(null != currentDevices);
                    if (null != currentDevices)
                    {
                        if (arrivedPending)
                        {
                            foreach (GenericDeviceInfo device in currentDevices)
                            {
                                if (device.Media != EnumMediaType.MobileData)
                                {
                                    // only process media independent devices, that may be added to this device
                                    GenericAdapter adapter = null;
                                    if (false == _adapterManager.AvailableAdapters.GetAdapterByID(device.Id, out adapter))
                                    {
                                        newDevices.Add(device);
                                        arrivedPending = false;
                                    }
                                }
                            }

                            if (arrivedPending)
                            {
                                _log.Info("Task did not find arrived adapter");
                                // Example: misses with the counter at 0, 1 and 2 re-arm the flag;
                                // the next miss sees 3, resets the counter and gives up.
                                if (_arrivedScanRetry++ >= 3)
                                {
                                    _arrivedScanRetry = 0;
                                }
                                else
                                {
                                    _adaptersArrived = true;
                                }
                            }
                        }

                        // The removal flag is not cleared up front. It stays set after a miss, so
                        // the next pass compares again, until the fourth miss clears it.
                        if (_adaptersRemoved)
                        {
                            foreach (GenericAdapter adapter in _adapterManager.AvailableAdapters.AdapterList)
                            {
                                if (false == currentDevices.Contains(adapter.DeviceInfo))
                                {
                                    removedDevices.Add(adapter.DeviceInfo.Id);
                                    _adaptersRemoved = false;
                                }
                            }

                            if (_adaptersRemoved)
                            {
                                _log.Info("Task did not find removed adapter");
                                if (_removedScanRetry++ >= 3)
                                {
                                    _adaptersRemoved = false;
                                    _removedScanRetry = 0;
                                }
                            }
                        }
                    }
                }

                if (newDevices.Count > 0)
                {
                    _adapterManager.ProcessDeviceArrived(newDevices.ToArray());
                }

                if (removedDevices.Count > 0)
                {
                    _adapterManager.ProcessDeviceRemoved(removedDevices.ToArray());
                }

                base.Continue();
            }

            /// <summary>
            /// Returns true when LANDeviceHelper lists a WiFi device whose id string appears,
            /// ignoring case, in the event name. An exception is logged and counts as false.
            /// </summary>
            private bool IsWiFiDevice(string dbcc)
            {
                try
                {
                    LANDeviceHelper helper = new LANDeviceHelper();
                    List<GenericDeviceInfo> devices = helper.GetDevices();
                    dbcc = dbcc.ToLower();
                    foreach (GenericDeviceInfo device in devices)
                    {
                        if (null != device.Id && EnumMediaType.WiFi == device.Media && dbcc.Contains(device.Id.ToString().ToLower()))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Info("Exception in IsWiFiDevice: {0}", ex);
                }

                return false;
            }

            /// <summary>
            /// Filters in order: first the class-guid filter, then the discard list, where a name
            /// is dropped unless it now matches a WiFi device (in which case it is taken off the
            /// list). Arrival and removal events set their flag and wake the task; other event
            /// types fall through the switch.
            /// </summary>
            private void OnOSDeviceChange(object sender, DeviceEvent evt)
            {
                if (null != _WiFiDeviceChangeFilterData && _WiFiDeviceChangeFilterData.GetCount() > 0 && //<-- important: if there is not filter entry, then it should not mean that there is 0 Wi-Fi device change events
                    !_WiFiDeviceChangeFilterData.Contains(evt.eventData.dbcc_classguid.ToString()))
                {
                    _log.Info("Not a WiFi related device change. Event type = {0}, Event name = {1}", evt.Type, evt.Name);
                    return;
                }

                if (DBCCDiscardList.GetInstance.Contains(EnumMediaType.WiFi, evt.Name))
                {
                    if (IsWiFiDevice(evt.Name))
                    {
                        DBCCDiscardList.GetInstance.RemoveDBCCFromCache(EnumMediaType.WiFi, evt.Name);
                    }
                    else
                    {
                        _log.Info("Found in ignorable device list hence returning without doing any device detection. Event type = {0}, Event name = {1}", evt.Type, evt.Name);
                        return;
                    }
                }

                // The event is still processed this time; only later events with the same name are
                // dropped by the discard-list check.
                if (evt.Type == DeviceEventType.DeviceArrival && !IsWiFiDevice(evt.Name))
                {
                    _log.Info("Not a WiFi related device change. Adding to discard list. Event type = {0}, Event name = {1}", evt.Type, evt.Name);
                    DBCCDiscardList.GetInstance.AddDBCCToCache(EnumMediaType.WiFi, evt.Name); 
                }

                _log.Verbose("Task received device event - {0}, {1}", evt.Type, evt.Name);

                switch (evt.Type)
                {
                    case DeviceEventType.DeviceArrival:
                        {
                            _adaptersArrived = true;
                            base.ContinueNow();
                        }
                        break;

                    case DeviceEventType.DeviceRemoval:
                        {
                            _adaptersRemoved = true;
                            base.ContinueNow();
                        }
                        break;
                }
            }

            /// <summary>
            /// Unsubscribes first, so no device event can call ContinueNow while the task is
            /// stopping.
            /// </summary>
            public override void Dispose()
            {
                DeviceWatcher.Instance.DeviceChangeEvent -= new DeviceEventHandler(OnOSDeviceChange);
                Stop();
                base.Dispose();
            }
        }
    }
}
