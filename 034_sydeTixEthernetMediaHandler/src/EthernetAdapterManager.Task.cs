/*
 * Runs a background task that turns OS device-change notifications into Ethernet adapter arrivals
 * and removals for the enclosing EthernetAdapterManager. OnOSDeviceChange is subscribed to
 * DeviceWatcher in Initialize. It screens each event by device class and a shared discard list,
 * and then only sets a volatile arrival or removal flag and wakes the task with ContinueNow.
 * Continue reads those flags and lists current devices through the manager's enumerator. It
 * compares that list with the manager's AvailableAdapters and hands new devices to
 * ProcessDeviceArrived and missing adapter ids to ProcessDeviceRemoved. A flag that finds no match
 * is kept for a bounded number of rescans, and Dispose unsubscribes from the watcher before
 * stopping the task.
 */
using System;
using System.Collections.Generic;
using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.BasicStructs;

using sydeTix.AdapterCommon;
using sydeTix.EventDispatchAndSink;
using sydeTix.GenericMediaHandler;
using sydeTix.galroLor;


namespace sydeTix.EthernetMediaHandler
{
    internal partial class EthernetAdapterManager : AbstractAdapterManager
    {
        protected class ENETAdapterManagerTask : MobilityEngineTask
        {
            EthernetAdapterManager _adapterManager;

            /// <summary>
            /// The two flags are volatile because the event handler sets them and Continue reads
            /// and clears them. Each retry counter counts consecutive passes in which its flag
            /// found nothing to report.
            /// </summary>
            int _arrivedScanRetry = 0;
            volatile bool _adaptersArrived;
            int _removedScanRetry = 0;
            volatile bool _adaptersRemoved;

            private AppLog _log = new AppLog("", true);
            /// <summary>
            /// Holds the device class GUID strings that count as Ethernet-related; while it is
            /// empty, no event is screened out by class.
            /// </summary>
            private OSDeviceChangeFilterData _EnetDeviceChangeFilterData;

            internal ENETAdapterManagerTask(AbstractAdapterManager adapterManager)
                : base("EthernetAdapterManagerTask")
            {
                _adapterManager = (EthernetAdapterManager)adapterManager;
                
                this.SleepInterval = 200;
            }

            public override void Initialize()
            {
                _EnetDeviceChangeFilterData = new OSDeviceChangeFilterData(EnumMediaType.Ethernet);
                _EnetDeviceChangeFilterData.LoadData();
                // The filter data is loaded before subscribing, so the class screening already
                // applies to the very first event.
                DeviceWatcher.Instance.DeviceChangeEvent += new DeviceEventHandler(OnOSDeviceChange);                
            }

            /// <summary>
            /// One pass turns pending flags into concrete device lists. It reports them to the
            /// manager, which adds or removes adapters and may change the active device.
            /// </summary>
            public override void Continue()
            {
                List<GenericDeviceInfo> arrivedDevices = new List<GenericDeviceInfo>();
                List<AdapterId> removedDevices = new List<AdapterId>();

                if (_adaptersArrived || _adaptersRemoved)
                {
                    _log.Info("Task processing device events: arrived {0}, removed {1}", _adaptersArrived, _adaptersRemoved);

                    List<GenericDeviceInfo> list = null;
                    IAbstractDeviceEnumerator enumerator = _adapterManager.GetDeviceEnumerator();
                    // The arrival flag is copied and cleared before GetDevices runs. An arrival
                    // reported while the listing is in progress therefore sets the flag again and
                    // is handled on the next pass instead of being lost.
                    bool arrivedPending = _adaptersArrived;
                    _adaptersArrived = false;
                    // EthernetDeviceEnumerator returns null when listing throws. In that case this
                    // pass reports nothing: the arrival flag stays cleared and the removal flag
                    // stays set.
                    list = enumerator.GetDevices();

                    Logic.Assert(null != list);

                    if (null != list)
                    {
                        if (arrivedPending)
                        {
                            foreach (GenericDeviceInfo device in list)
                            {
                                if (device.Media != EnumMediaType.WiFi)
                                {
                                    GenericAdapter adapter = null;
                                    // A device that already has an adapter in AvailableAdapters is
                                    // not new, so only unknown non-WiFi devices are collected.
                                    if (!_adapterManager.AvailableAdapters.GetAdapterByID(device.Id, out adapter))
                                    {
                                        arrivedDevices.Add(device);
                                        // The flag is raised again when no new device is seen, so
                                        // an event that precedes the OS listing is rescanned on
                                        // later passes.
                                        arrivedPending = false;
                                    }
                                }
                            }

                            // if we didnt find any arrived adapters keep scanning until retry count hit
                            if (arrivedPending)
                            {
                                _log.Info("Task did not find arrived adapter");
                                // The counter is compared before it is incremented. Values 0, 1
                                // and 2 re-raise the flag, so one arrival event gets its first
                                // scan plus three rescans. On the next unmatched pass the counter
                                // reads 3, is reset to 0, and the event is dropped.
                                if (3 <= _arrivedScanRetry++)
                                {
                                    _arrivedScanRetry = 0;
                                }
                                else
                                {
                                    _adaptersArrived = true;
                                }
                            }
                        }

                        // check for removed devices...
                        if (_adaptersRemoved)
                        {
                            // Any adapter whose DeviceInfo is missing from the fresh list is
                            // reported removed. List.Contains uses GenericDeviceInfo's Equals, so
                            // that type decides what counts as the same device. Unlike the arrival
                            // flag, the removal flag is cleared only once a missing adapter is
                            // found.
                            foreach (GenericAdapter adapter in _adapterManager.AvailableAdapters.AdapterList)
                            {
                                if (!list.Contains(adapter.DeviceInfo))
                                {
                                    removedDevices.Add(adapter.DeviceInfo.Id);
                                    _adaptersRemoved = false;
                                }
                            }
                            
                            // if we didnt find any removed adapters keep scanning until retry count hit
                            if (_adaptersRemoved)
                            {
                                _log.Info("Task did not find removed adapter");
                                // This uses the same bound as arrivals: counter values 0 to 2
                                // leave the flag set for another pass, and value 3 clears the flag
                                // and resets the counter.
                                if (3 <= _removedScanRetry++)
                                {
                                    _adaptersRemoved = false;
                                    _removedScanRetry = 0;
                                }
                            }
                        }                         
                    }
                }

                // call the adapter manager to process...
                if (arrivedDevices.Count > 0)
                {
                    // Both lists are rebuilt on every pass, so each call carries only what this
                    // pass found, and an empty list causes no call.
                    _adapterManager.ProcessDeviceArrived(arrivedDevices.ToArray());
                }

                if (removedDevices.Count > 0)
                {
                    _adapterManager.ProcessDeviceRemoved(removedDevices.ToArray());
                }
                
                base.Continue();
            }

            /// <summary>
            /// Builds a fresh LAN device list on every call and returns true when the lowercased
            /// event name contains the lowercased Id of any Ethernet device. For example, a name
            /// that embeds an Ethernet adapter's Id matches. Any exception, including one from a
            /// null name, is logged and yields false.
            /// </summary>
            private bool IsEthernetDevice(string dbcc)
            {
                try
                {
                    LANDeviceHelper lanDeviceHelper = new LANDeviceHelper();
                    List<GenericDeviceInfo> devices = lanDeviceHelper.GetDevices();
                    dbcc = dbcc.ToLower();
                    foreach (GenericDeviceInfo device in devices)
                    {
                        if (null != device.Id && EnumMediaType.Ethernet == device.Media && dbcc.Contains(device.Id.ToString().ToLower()))
                        {
                            return true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Info("Exception in IsEthernetDevice. Message = {0}", ex.Message);
                }
                return false;

            }

            // handle device watcher device changed event
            private void OnOSDeviceChange(object sender, DeviceEvent evt)
            {
                // An event is ignored when the filter has entries and the event's class GUID is
                // not among them. When the filter is null or empty, every event passes this check.
                if ((null != _EnetDeviceChangeFilterData) && (null != _EnetDeviceChangeFilterData) &&
                    (0 < _EnetDeviceChangeFilterData.GetCount()) &&
                    (!_EnetDeviceChangeFilterData.Contains(evt.eventData.dbcc_classguid.ToString())))
                {
                    _log.Info("Not an Ethernet related device change. Event type = {0}, Event name = {1}", evt.Type, evt.Name);
                    return;
                }

                // A name on the discard list is checked again, because the device may now be
                // listed as Ethernet. If it is, the name leaves the cache and the event is
                // processed; if not, the event is dropped here.
                if (DBCCDiscardList.GetInstance.Contains(EnumMediaType.Ethernet, evt.Name))
                {
                    if (IsEthernetDevice(evt.Name))
                    {
                        DBCCDiscardList.GetInstance.RemoveDBCCFromCache(EnumMediaType.Ethernet, evt.Name);
                    }
                    else
                    {
                        _log.Info("Found in ignorable device list hence returning without doing any device detection. Event type = {0}, Event name = {1}", evt.Type, evt.Name);
                        return;
                    }
                }
                // The name is cached as non-Ethernet, but the method does not return. This first
                // arrival still raises the flag and triggers a scan, and only later events with
                // that name stop at the discard-list check.
                if ((DeviceEventType.DeviceArrival == evt.Type) && !IsEthernetDevice(evt.Name))
                {
                    _log.Info("Not an Ethernet related device change. Adding to discard list. Event type = {0}, Event name = {1}", evt.Type, evt.Name);
                    DBCCDiscardList.GetInstance.AddDBCCToCache(EnumMediaType.Ethernet, evt.Name);
                }

                _log.Verbose("Task received device event - {0}, {1}", evt.Type, evt.Name);
                // Event types other than arrival and removal change nothing.
                switch (evt.Type)
                {
                    case DeviceEventType.DeviceArrival:
                        {
                            _adaptersArrived = true;
                            ContinueNow();
                        }
                        break;
                    case DeviceEventType.DeviceRemoval:
                        {
                            _adaptersRemoved = true;
                            ContinueNow();
                        }
                        break;
                }
            }

            /// <summary>
            /// Unsubscribing comes first so that no further device event sets a flag or calls
            /// ContinueNow while the task is stopping.
            /// </summary>
            public override void Dispose()
            {
                // unregister from event notification...
                DeviceWatcher.Instance.DeviceChangeEvent -= OnOSDeviceChange;
                Stop();
                base.Dispose();
            }
        }
    }
}
