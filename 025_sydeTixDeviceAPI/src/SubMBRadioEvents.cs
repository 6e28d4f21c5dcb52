/*
 * Turns raw mobile broadband radio state updates into engine radio events carrying device info and
 * software and hardware radio states. The constructor registers OnUpdateMBRadioStateEvent with
 * MobilityEngineEventDispatcher, then calls FireUpdateMBRadioStateEvent, which dispatches an
 * UpdateMBRadioStateEvent naming the preferred mobile data adapter. The handler resolves that
 * adapter through MSMediaManager, reads its radio states and dispatches an EngineMBRadioEventArg.
 * The finalizer unregisters the handler.
 */
using sydeTix.AdapterCommon.Events;
using sydeTix.EventDispatchAndSink;
using sydeTix.MB;
using sydeTix.EngineDefinitions;
using sydeTix.WiFi;
using sydeTix.MobilityServiceMediaManager;
using sydeTix.Logger;

namespace sydeTix.DeviceAPI
{
    /// <summary>
    /// SubMBRadioEvents class is designed to get MB(Mobile Broadband) Radio and subscribe
    /// MB Radio State changed events.
    /// </summary>
    public class SubMBRadioEvents : ISubMBRadioEvents
    {
        private static readonly IAppLog _log = new AppLog("", true);
        /// <summary>
        /// Building this instance runs the constructor, so the handler is registered and the first
        /// update fired when the type initializes; the constructor is public, so every other new
        /// instance registers a handler of its own as well.
        /// </summary>
        private static readonly SubMBRadioEvents _instance = new SubMBRadioEvents();

        /// <summary>
        /// GetInstance to return ISubMBRadioEvents object
        /// </summary>
        /// <returns></returns>
        public static ISubMBRadioEvents GetInstance()
        {
            return SubMBRadioEvents._instance;
        }

        /// <summary>
        /// SubMBRadioEvents constructor 
        /// </summary>
        public SubMBRadioEvents()
        {
            SubscribeMBRadioStateUpdates();
        }

        /// <summary>
        /// Passes a new delegate for the same method and instance as the one registered.
        /// </summary>
        ~SubMBRadioEvents()
        {
            // Unregister event
            MobilityEngineEventDispatcher.UnregisterEvent(
                new MBRadioStateEventDelegate(OnUpdateMBRadioStateEvent));
        }

        /// <summary>
        /// OnUpdateMBRadioStateEvent callback
        /// </summary>
        /// <param name="evt"></param>
        protected void OnUpdateMBRadioStateEvent(UpdateMBRadioStateEvent evt)
        {
            if (evt != null)
            {
                sydeTix.AdapterCommon.GenericAdapter adapter;
                // The adapter comes from the GUID carried by the event, not from the preferred
                // adapter lookup.
                MSMediaManager.GetInstance.GetAdapterByID(evt.AdapterGUID, out adapter);
                if (adapter == null)
                {
                    return;
                }

                // Updates for adapters that are not MBAdapter instances are dropped without any
                // event.
                MBAdapter mbAdapter = adapter as MBAdapter;
                if (mbAdapter == null)
                {
                    return;
                }
                
                var stMBRadioEvent = new EngineMBRadioEventArg();
                Constants.EnumRadioState eSW = 0;
                Constants.EnumRadioState eHW = 0;

                ProcessDeviceEvents pdevt = new ProcessDeviceEvents();
                DeviceInfo deviceInfo;
                pdevt.ConvertAdapterToDeviceInfo(adapter, out deviceInfo);
                stMBRadioEvent.DeviceInfo = deviceInfo;

                // If the read fails, the radio states are never assigned, yet the event is still
                // dispatched with device info.
                if (mbAdapter.GetMBRadioStateEx(ref eSW, ref eHW))
                {
                    stMBRadioEvent.SWRadioState = eSW;
                    stMBRadioEvent.HWRadioState = eHW;
                }

                stMBRadioEvent.Name = "MBRadioEventArg";

                MobilityEngineEventDispatcher.DispatchEvent(stMBRadioEvent);
            }
        }

        /// <summary>
        /// MBRadioStateEventDelegate delegate type
        /// </summary>
        /// <param name="evt"></param>
        private delegate void MBRadioStateEventDelegate(UpdateMBRadioStateEvent evt);

        /// <summary>
        /// Subscribe MBRadioState updates
        /// </summary>
        private void SubscribeMBRadioStateUpdates()
        {
            MobilityEngineEventDispatcher.RegisterEvent(
                new MBRadioStateEventDelegate(OnUpdateMBRadioStateEvent));

            // Sends an initial update right after registering, so the current radio state goes out
            // without waiting for a change.
            FireUpdateMBRadioStateEvent();
        }

        /// <summary>
        /// FireUpdateMBRadioStateEvent function
        /// </summary>
        public void FireUpdateMBRadioStateEvent()
        {
            IMSMediaManager mediaManager = MSMediaManager.GetInstance;
            sydeTix.AdapterCommon.GenericAdapter adapter = null;
            // No event is dispatched when the lookup fails or yields no adapter.
            if (mediaManager.GetPreferredAdapterByMedia(Constants.EnumMediaType.MobileData, out adapter) == true && adapter != null)
            {
                UpdateMBRadioStateEvent mbRadioEvent = new UpdateMBRadioStateEvent(
                    "UpdateMBRadioState",
                    adapter.DeviceInfo.Id,
                    adapter.DeviceInfo.FriendlyName
                    );
                MobilityEngineEventDispatcher.DispatchEvent(mbRadioEvent);
            }
        }
    }
}
