/*
 * Maps engine-side event argument objects into their client-side counterparts. Each Convert
 * overload handles one event kind: it allocates a new client object and copies fields across one
 * by one. Nested device or adapter data is not mapped here. It is passed to the static
 * Translate2ClientContract converters, so device-type dispatch lives in one place. The class has
 * no fields, so one instance can serve any number of conversions in any order.
 */
using System;
using System.Linq;
using System.Text;
using sydeTix.EventDispatchAndSink;
using sydeTix.EngineDefinitions;
using sydeTix.ClientDefinitions;
using sydeTix.TranslationBase;

namespace sydeTix.DeviceTranslation
{
    public class EventTranslator : IEventTranslator
    {
        /// <summary>
        /// Convert from engine event arg object type to client event arg object type
        /// </summary>
        public CDeviceEventArg Convert(DeviceEventsArg eArgs)
        {
            CDeviceEventArg deviceEventsArg = new CDeviceEventArg();

            // eArgs must be non-null, because every field is read from it without a check and a
            // null argument throws a NullReferenceException.
            deviceEventsArg.AdapterChangeType = eArgs.AdapterChangeType;
            // The nested adapter data goes through Translate2ClientContract's matching overload,
            // so it gets the same media-type handling as device data elsewhere.
            deviceEventsArg.AdapterInfo = Translate2ClientContract.Convert(eArgs.AdapterInfo);
            deviceEventsArg.Name = eArgs.Name;

            return deviceEventsArg;
        }
    
        public CSMSEventArg Convert(SMSEventArg eArgs)
        {
            CSMSEventArg smsArg = new CSMSEventArg()
            {
                SMSEventName = eArgs.SMSEventName
            };
            
            return smsArg;

        }

        /// <summary>
        /// Only the AdapterNetworkStatisticsArg subtype is recognised. For any other
        /// NetworkStatisticsArg, networkArg stays null, the copy block is skipped and the method
        /// returns null.
        /// </summary>
        public CNetworkStatisticsEventArg Convert(NetworkStatisticsArg eArgs)
        {
            CNetworkStatisticsEventArg networkArg = null;
            if (eArgs is AdapterNetworkStatisticsArg)
            {
                // The object is created as the adapter subtype so DeviceInfo can be set. It is
                // still returned through the base type, so callers downcast to reach DeviceInfo.
                networkArg = new CAdapterNetworkStatisticsEventArg();
                (networkArg as CAdapterNetworkStatisticsEventArg).DeviceInfo = Translate2ClientContract.Convert((eArgs as AdapterNetworkStatisticsArg).DeviceInfo);
                              
            }

            if (networkArg != null)
            {
                // Counters and rates are copied as they stand, with no unit conversion or
                // recomputation.
                networkArg.BytesSent = eArgs.BytesSent;
                networkArg.BytesReceived = eArgs.BytesReceived;
                networkArg.Speed = eArgs.Speed;
                networkArg.TotalBytesSent = eArgs.TotalBytesSent;
                networkArg.TotalBytesReceived = eArgs.TotalBytesReceived;

                networkArg.MaxUploadDataRate = eArgs.MaxUploadDataRate;
                networkArg.MaxDownloadDataRate = eArgs.MaxDownloadDataRate;
                networkArg.UploadDataRate = eArgs.UploadDataRate;
                networkArg.DownloadDataRate = eArgs.DownloadDataRate;

                networkArg.Name = eArgs.Name;
            }
            return networkArg;
        }

        /// <summary>
        /// The SIM, radio and MBSS overloads differ from the network overload: their object is
        /// created before any check, so they always return a new object for a non-null eArgs.
        /// </summary>
        public CSIMEventArg Convert(EngineSIMEventArg eArgs)
        {
            CSIMEventArg eventArgs = new CSIMEventArg();
            if (eventArgs != null)
            {
                eventArgs.DeviceInfo = Translate2ClientContract.Convert(eArgs.DeviceInfo);
                eventArgs.IsSIMDevice = eArgs.IsSIMDevice;
                eventArgs.IsSIMLockEnabled = eArgs.IsSIMLockEnabled;
                eventArgs.SIMState = eArgs.SIMState;
                eventArgs.Name = eArgs.Name;

            }
            return eventArgs;
        }

        public CMBRadioEventArg Convert(EngineMBRadioEventArg eArgs)
        {
            CMBRadioEventArg eventArgs = new CMBRadioEventArg();
            if (eventArgs != null)
            {
                eventArgs.DeviceInfo = Translate2ClientContract.Convert(eArgs.DeviceInfo);
                eventArgs.SWRadioState = eArgs.SWRadioState;
                eventArgs.HWRadioState = eArgs.HWRadioState;
                eventArgs.Name = eArgs.Name;
            }
            return eventArgs;
        }

        public CMBSSCallbackEventArg Convert(MBSSCallbackEventArg eArgs)
        {
            CMBSSCallbackEventArg eventArgs = new CMBSSCallbackEventArg();
            if (eventArgs != null)
            {
                eventArgs.MBSSCallbackEventName = eArgs.MBSSCallbackEventName;
                eventArgs.CauseCode = eArgs.CauseCode;
                eventArgs.Category = eArgs.Category;
            }
            return eventArgs;
        }

        /// <summary>
        /// Copies the same three fields as the MBSS callback overload, plus Error.
        /// </summary>
        public CMBSSProfileCallBackArg Convert(MBSSProfileCallBackEventArg eArgs)
        {
            CMBSSProfileCallBackArg eventArgs = new CMBSSProfileCallBackArg();
            if (eventArgs != null)
            {
                eventArgs.MBSSProfileCallbackEventName = eArgs.MBSSProfileCallbackEventName;
                eventArgs.CauseCode = eArgs.CauseCode;
                eventArgs.Category = eArgs.Category;
                eventArgs.Error = eArgs.Error;
            }
            return eventArgs;
        }
    }
}
