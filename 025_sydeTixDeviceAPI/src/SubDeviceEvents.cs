/*
 * Listens for device changes from two sources and re-dispatches converted events through the
 * engine dispatcher. One source is media manager events delivered by the dispatcher, the other is
 * the media manager's link-change callback. Both paths end in OnDeviceEvent, which uses
 * ProcessDeviceEvents to resolve the device against a cached adapter list read from the media
 * manager. The list is refreshed around each event. A single instance is created when the type
 * initializes, and its constructor subscribes to both sources before loading the first list.
 */
using System.Collections.Generic;
using sydeTix.AdapterCommon;
using sydeTix.Logger;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.MobilityServiceMediaManager;


namespace sydeTix.DeviceAPI
  {
      public class SubDeviceEvents
      {
            #region Fields
            private static readonly SubDeviceEvents _instance = new SubDeviceEvents();
            /// <summary>
            /// The cached adapter list is replaced wholesale by each GetAllAdapters call.
            /// ProcessDeviceEvents uses it to resolve device GUIDs.
            /// </summary>
            private List<GenericAdapter> _adapters;
            private readonly IAppLog _log = new AppLog("", true);
            #endregion
            #region private constructors
            protected SubDeviceEvents()
            {
                  SinkDeviceEvents();
                  MSMediaManager.GetInstance.GetAllAdapters(out _adapters);
            }
            /// <summary>
            /// The finalizer undoes both registrations made in SinkDeviceEvents.
            /// </summary>
            ~SubDeviceEvents()
            {
                  StopDeviceEvents();
            }
            #endregion
            #region Public & Protected Methods
            /// <summary>
            /// Instance of SubDeviceEvents class
            /// </summary>
            /// <returns></returns>
            public static SubDeviceEvents GetInstance()
            {
                  return _instance;
            }
            #endregion
            #region Internal Methods
            /// <summary>
            /// Sink Device changes
            /// </summary>
            internal void SinkDeviceEvents()
            {
                  // Media manager events arrive through the dispatcher and are filtered in
                  // OnMSMediaManagerEvent.
                  MobilityEngineEventDispatcher.RegisterEvent(new HandleMediaManagerEventDelegate(OnMSMediaManagerEvent));
                  IMSMediaManager _instance = MSMediaManager.GetInstance;
                  // Link-change callbacks call OnDeviceEvent directly.
                  _instance.RegisterLinkchangeNotification(OnDeviceEvent);
            }
            /// <summary>
            /// Stop Device changes
            /// </summary>
            internal void StopDeviceEvents()
            {
                  MobilityEngineEventDispatcher.UnregisterEvent(new HandleMediaManagerEventDelegate(OnMSMediaManagerEvent));
                  IMSMediaManager _instance = MSMediaManager.GetInstance;
                  _instance.UnRegisterLinkChangeNotification(OnDeviceEvent);
            }
            /// <summary>
            /// Handle the device changes
            /// </summary>
            /// <param name="eventParam"></param>
            internal void OnDeviceEvent(DeviceEventArg eventParam)
            {
                  DeviceEventsArg deviceArgs = new DeviceEventsArg();
                  ProcessDeviceEvents pDevEvent = new ProcessDeviceEvents();
                  // For every event except LinkConnected, the list is reloaded before conversion.
                  // This lets, for example, a DeviceArrived event find the new adapter.
                  if (eventParam.DeviceEvent != EnumDeviceEvent.LinkConnected)
                    MSMediaManager.GetInstance.GetAllAdapters(out _adapters);                    
                  // ConvertDeviceEventArg reassigns deviceArgs, so the object created above is
                  // discarded.
                  bool status = pDevEvent.ConvertDeviceEventArg(eventParam, out deviceArgs, _adapters);
                  // Events are dispatched only when the device was found in the list and its media
                  // type was converted.
                  if (status)
                  {
                        MobilityEngineEventDispatcher.DispatchEvent(deviceArgs);
                  }
                  // For LinkConnected, the lookup used the list from before this event, and the
                  // reload happens only afterwards.
                  if (eventParam.DeviceEvent==EnumDeviceEvent.LinkConnected)
                      MSMediaManager.GetInstance.GetAllAdapters(out _adapters);
            }
            /// <summary>
            /// Handle Deviceevents
            /// </summary>
            /// <param name="evt"></param>
            private void OnMSMediaManagerEvent(MSMediaManagerEvent evt)
            {
                  // Null events and events that are not MSMediaHandlerDeviceEvent are ignored.
                  if (evt == null)
                        return;
                  if (evt is MSMediaHandlerDeviceEvent)
                  {
                        MSMediaHandlerDeviceEvent _event = evt as MSMediaHandlerDeviceEvent;
                        OnDeviceEvent(_event.DeviceEvent);
                  }
            }
            #endregion
      }
}
