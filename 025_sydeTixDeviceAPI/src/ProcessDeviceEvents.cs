/*
 * Translates a raw device notification into the DeviceEventsArg that gets dispatched. The event
 * kind is mapped to an adapter change type, and the device GUID is looked up in a caller-supplied
 * adapter list. The matching adapter is then copied into a media-specific DeviceInfo.
 * ConvertDeviceEventArg drives this path: it calls ConvertDeviceEvent, then GetDeviceInfoByGUID,
 * which in turn calls ConvertAdapterToDeviceInfo. Each step reports success as a bool and assigns
 * its out parameter a new object before any check, so callers never receive an unassigned value on
 * failure. No state is held beyond the logger, so a new instance per event carries nothing over
 * from earlier events.
 */
using System;
using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.AdapterCommon;
using sydeTix.EngineDefinitions;
using sydeTix.BasicStructs;
using sydeTix.MB;
using sydeTix.WiFi;
using sydeTix.MobilityServiceMediaManager;



namespace sydeTix.DeviceAPI
{
      public class ProcessDeviceEvents
      {
            #region variables
            private readonly IAppLog _log = new AppLog("", true);
            #endregion
            #region Function
            
            /// <summary>
            /// To convert a device event into DeviceEventsArg
            /// </summary>
            public bool ConvertDeviceEventArg(DeviceEventArg eventParam,out DeviceEventsArg deviceArgs, List<GenericAdapter> adapters)
            {
                  bool status = false;
                  deviceArgs = new DeviceEventsArg();
                  // The change type is set before the lookup, so AdapterChangeType is filled in
                  // even when the lookup fails or throws.
                  deviceArgs.AdapterChangeType = ConvertDeviceEvent(eventParam.DeviceEvent);
                  DeviceInfo objDeviceInfo = new DeviceInfo();
                  try
                  {
                        // The returned status reflects only the GUID lookup. A false result means
                        // there was no matching adapter or the media type is not handled, whatever
                        // the change type was.
                        status = GetDeviceInfoByGUID(eventParam.DeviceGUID, out objDeviceInfo, adapters);
                        // On a failed lookup this stores the blank DeviceInfo created inside
                        // GetDeviceInfoByGUID, not null.
                        deviceArgs.AdapterInfo = objDeviceInfo;

                  }
                  catch (Exception ex)
                  {
                        // The exception is logged at Info level and swallowed. The caller only
                        // sees false, and AdapterInfo keeps whatever value it had before the
                        // throw.
                        _log.Info("Exception thrown in DeviceAPI.ProcessEvents.ConvertDeviceEventArg: {0}", ex.Message);
                        status = false;
                  }

                  return status;

            }
            /// <summary>
            /// To convert EnumDeviceEvent to EnumAdapterChangeType
            /// </summary>
            private EnumAdapterChangeType ConvertDeviceEvent(EnumDeviceEvent deviceEvent)
            {
                  // Undefined is the result for DeviceStateChanged, NoopEvent and any enum value
                  // not listed in the switch.
                  EnumAdapterChangeType adapterChangetype = EnumAdapterChangeType.Undefined;
                  switch (deviceEvent)
                  {
                        case EnumDeviceEvent.DeviceRemoved:
                              adapterChangetype = EnumAdapterChangeType.DEVICE_REMOVED;
                              break;
                        // Such events still reach the lookup. If the device is found, the caller
                        // gets true with an Undefined change type.
                        case EnumDeviceEvent.DeviceStateChanged:
                              adapterChangetype = EnumAdapterChangeType.Undefined;
                              break;
                        case EnumDeviceEvent.LinkDisconnected:
                              adapterChangetype = EnumAdapterChangeType.DEVICE_LINK_DOWN;
                              break;
                        case EnumDeviceEvent.LinkConnected:
                              adapterChangetype = EnumAdapterChangeType.DEVICE_LINK_UP;
                              break;
                        case EnumDeviceEvent.DeviceArrived:
                              adapterChangetype = EnumAdapterChangeType.DEVICE_ARRIVED;
                              break;
                        case EnumDeviceEvent.NoopEvent:
                              adapterChangetype = EnumAdapterChangeType.Undefined;
                              break;
                  }
                  return adapterChangetype;
            }
            /// <summary>
            /// To get DeviceInfo by using device GUID
            /// </summary>
            private bool GetDeviceInfoByGUID(AdapterId guid, out DeviceInfo deviceInfo, List<GenericAdapter> adapters)
            {
                  bool status = false;
                  deviceInfo = new DeviceInfo();
                  // A null GUID returns false together with an empty DeviceInfo.
                  if (guid != null)
                  {
                        IMSMediaManager _instance = MSMediaManager.GetInstance;
                        // Find compares using the == operator on AdapterId and returns the first
                        // match, or null when none matches. With duplicate Ids, only the first
                        // adapter is ever used.
                        GenericAdapter tempAdapter = adapters.Find(o => guid == o.DeviceInfo.Id);
                        if (tempAdapter != null)
                        {
                              // Status becomes true only when the adapter's media type is one that
                              // ConvertAdapterToDeviceInfo handles.
                              if (ConvertAdapterToDeviceInfo(tempAdapter, out deviceInfo))
                              {
                                    status = true;
                              }
                        }
                  }
                  return status;
            }
            /// <summary>
            /// To convert Adapter info into DeviceInfo
            /// </summary>
            public bool ConvertAdapterToDeviceInfo(GenericAdapter adapter, out DeviceInfo deviceInfo)
            {
                  _log.TraceEnter();
                  bool status = false;
                  deviceInfo = new DeviceInfo();
                  // A null adapter skips the switch and returns false with a base DeviceInfo.
                  if (null != adapter)
                  {
                        // WiFi, Ethernet, MobileData and DSL are converted. Any other media type
                        // falls to default and returns false.
                        switch (adapter.DeviceInfo.Media)
                        {
                              case EnumMediaType.WiFi:
                                    WifiDeviceInfo wifiInfo = new WifiDeviceInfo();
                                    wifiInfo.AdapterType = adapter.DeviceInfo.Media;
                                    wifiInfo.DeviceName = adapter.DeviceInfo.Description;
                                    wifiInfo.FriendlyName = adapter.DeviceInfo.FriendlyName;
                                    wifiInfo.IsActive = adapter.IsPreferred;
                                    wifiInfo.IsAllowed = adapter.IsSupported;
                                    wifiInfo.Id = adapter.DeviceInfo.Id;
                                    // The MAC address is read by viewing the adapter's DeviceInfo
                                    // as LANDeviceInfo. The Ethernet branch does the same.
                                    wifiInfo.MacAddress = (adapter.DeviceInfo as LANDeviceInfo).MacAddress;
                                    EnumRadioState radState = EnumRadioState.Undefined;
                                    // RadioState is copied only when GetRadioState reports
                                    // success. Otherwise it keeps the default of the new
                                    // WifiDeviceInfo.
                                    if ((adapter as WifiAdapter).GetRadioState(ref radState))
                                    {
                                          wifiInfo.RadioState = radState;
                                    }
                                    deviceInfo = wifiInfo;
                                    status = true;
                                    break;
                              case EnumMediaType.Ethernet:
                                    EtherNetDeviceInfo eDevInfo = new EtherNetDeviceInfo();
                                    eDevInfo.AdapterType = adapter.DeviceInfo.Media;
                                    eDevInfo.DeviceName = adapter.DeviceInfo.Description;
                                    eDevInfo.FriendlyName = adapter.DeviceInfo.FriendlyName;
                                    eDevInfo.IsActive = adapter.IsPreferred;
                                    eDevInfo.IsAllowed = adapter.IsSupported;
                                    eDevInfo.Id = adapter.DeviceInfo.Id;
                                    eDevInfo.MacAddress = (adapter.DeviceInfo as LANDeviceInfo).MacAddress;

                                    deviceInfo = eDevInfo;
                                    status = true;
                                    break;
                              case EnumMediaType.MobileData:
                                    // The mobile data branch reads most fields from the adapter's
                                    // DeviceInfo viewed as MBDeviceInfo, rather than from the
                                    // adapter itself.
                                    MBDeviceInfo mbDeviceInfo = adapter.DeviceInfo as MBDeviceInfo;

                                    MobileBroadbandDeviceInfo mbDevInfo = new MobileBroadbandDeviceInfo();
                                    mbDevInfo.AdapterType = mbDeviceInfo.Media;
                                    mbDevInfo.DeviceID = mbDeviceInfo.DeviceID;

                                    // Description
                                    if (mbDeviceInfo.nFlags[(int)EnumMBFlags.MB_DEVICE_FLAG_REAL_DEVICE] == 1)
                                    {
                                          // Real H/W MB device
                                          mbDevInfo.DeviceName = mbDeviceInfo.Manufacturer + " " + mbDeviceInfo.Model;
                                    }
                                    else if (mbDeviceInfo.nFlags[(int)EnumMBFlags.MB_DEVICE_FLAG_REAL_DEVICE] == 2)
                                    {
                                          // Virutal MB Device
                                          mbDevInfo.DeviceName = mbDeviceInfo.Manufacturer + " " + mbDeviceInfo.Model + "( WWAN )";
                                    }
                                    else if (mbDeviceInfo.nFlags[(int)EnumMBFlags.MB_DEVICE_FLAG_REAL_DEVICE] == 4)
                                    {
                                          // ODF HardWare MB Device
                                          mbDevInfo.DeviceName = mbDeviceInfo.Manufacturer + " " + mbDeviceInfo.Model + "( ODF )";
                                    }
                                    // DeviceName above is set only when the REAL_DEVICE flag is 1,
                                    // 2 or 4. For example, flag 2 with Manufacturer "A" and Model
                                    // "B" gives "A B( WWAN )", and any other flag value leaves
                                    // DeviceName unset.
                                    mbDevInfo.DevicePort = mbDeviceInfo.DevicePort;
                                    mbDevInfo.FriendlyName = mbDeviceInfo.FriendlyName;
                                    mbDevInfo.Id = mbDeviceInfo.Id;
                                    mbDevInfo.Manufacturer = mbDeviceInfo.Manufacturer;
                                    mbDevInfo.Model = mbDeviceInfo.Model;
                                    // IsAllowed comes from the adapter, while IsActive below comes
                                    // from MBDeviceInfo.IsPreferred, not adapter.IsPreferred as in
                                    // the other branches.
                                    mbDevInfo.IsAllowed = adapter.IsSupported;
                                    mbDevInfo.IsExternal = mbDeviceInfo.IsExternal;
                                    mbDevInfo.IsActive = mbDeviceInfo.IsPreferred;

                                    deviceInfo = mbDevInfo;
                                    status = true;
                                    break;
                              case EnumMediaType.DSL:
                                    // This is null when the adapter's DeviceInfo is not a
                                    // RASDeviceInfo. In that case the DSL result is still returned
                                    // as success, but without an Id.
                                    RASDeviceInfo rasDeviceInfo = adapter.DeviceInfo as RASDeviceInfo;

                                    DSLDeviceInfo dslDevInfo = new DSLDeviceInfo();
                                    dslDevInfo.AdapterType = adapter.DeviceInfo.Media;
                                    dslDevInfo.DeviceName = adapter.DeviceInfo.Description;
                                    dslDevInfo.FriendlyName = adapter.DeviceInfo.FriendlyName;
                                    dslDevInfo.IsActive = adapter.IsPreferred;
                                    if (null != rasDeviceInfo)
                                    {
                                          dslDevInfo.Id = rasDeviceInfo.Id;
                                    }
                                    deviceInfo = dslDevInfo;
                                    status = true;
                                    break;
                              default:
                                    break;
                        }
                  }
                  // TraceExit runs on every path, pairing with the TraceEnter at the top.
                  _log.TraceExit();
                  return status;

            }
            #endregion
      }
}
