/*
 * Provides SMS operations for the preferred mobile broadband adapter and passes the adapter's SMS
 * notifications on to clients. The singleton registers OnSMSNotificationEvent, which turns
 * MBSMSRecieved and MBSIMFull into SMSEventArg events named "SMSRecieved" and "SIMFull". Each
 * ISMSUtility method fetches the preferred mobile-data adapter at the moment of the call through
 * GetActiveMBAdapter and forwards to it. When no MB adapter is available, each method falls back
 * to a default: false, nothing, or null for ReadSMS.
 */
using System.Collections.Generic;
using BasicStructs = sydeTix.BasicStructs;
using sydeTix.MobilityService;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using GenericAdapter = sydeTix.AdapterCommon.GenericAdapter;
using MBAdapter = sydeTix.MB.MBAdapter;
using MSMediaManager = sydeTix.MobilityServiceMediaManager.MSMediaManager;
using MobilityServiceLib = sydeTix.MobilityService;
using EngineDefinitions = sydeTix.EngineDefinitions;
using sydeTix.MB.Events;
using sydeTix.Constants;
using sydeTix.ConfigMgr;

namespace sydeTix.DeviceAPI
{
    public class SubSMSEvents : ISubSMSEvents
    {
        private static readonly IAppLog log = new AppLog("", true);
        private delegate void SMSNotificationEventDelegate(AbstractNotificationEvents evt);

        /// <summary>
        /// Built by the static initializer, so the notification handler is registered the first
        /// time this type is used.
        /// </summary>
        private static readonly SubSMSEvents _instance = new SubSMSEvents();
        public static ISubSMSEvents GetInstance()
        {
            return _instance;
        }
       
        private SubSMSEvents()
        {
            SubscribeSMSUpdates();
        }

		~SubSMSEvents()
		{
            EventDispatchAndSink.MobilityEngineEventDispatcher.UnregisterEvent(new SMSNotificationEventDelegate(OnSMSNotificationEvent));
		}

        private void SubscribeSMSUpdates()
        {
            EventDispatchAndSink.MobilityEngineEventDispatcher.RegisterEvent(new SMSNotificationEventDelegate(OnSMSNotificationEvent));
        }

        /// <summary>
        /// The two checks are independent, so a type matching both would raise both events; any
        /// other notification is ignored.
        /// </summary>
        protected void OnSMSNotificationEvent(AbstractNotificationEvents evt)
        {
            if (evt is MBSMSRecieved)
            {
                EventDispatchAndSink.MobilityEngineEventDispatcher.DispatchEvent(new EngineDefinitions.SMSEventArg { SMSEventName = "SMSRecieved" });
            }
            
            if (evt is MBSIMFull)
            {
                EventDispatchAndSink.MobilityEngineEventDispatcher.DispatchEvent(new EngineDefinitions.SMSEventArg { SMSEventName = "SIMFull" });
            }
        }

        /// <summary>
        /// Returns true whenever a preferred mobile-data adapter exists, even if it is not an
        /// MBAdapter. In that case mbAdapter is set to null, which is why every caller also checks
        /// it for null. On false it is left as the caller passed it.
        /// </summary>
        private bool GetActiveMBAdapter(ref MBAdapter mbAdapter)
        {
            MobilityServiceMediaManager.IMSMediaManager mediaManager = MSMediaManager.GetInstance;
            GenericAdapter adapter = null;
            bool ret = false;

            if (mediaManager.GetPreferredAdapterByMedia(Constants.EnumMediaType.MobileData, out adapter) == true && adapter != null)
            {
                mbAdapter = adapter as MBAdapter;
                ret = true;
            }

            return ret;

        }
        
        #region ISMSUtility implementation
        /// <summary>
        /// To find out if the SMS feature is allowed. 
        /// </summary>
        /// <returns></returns>
        public bool EnableSMSFeature()
        {
            // Reflects the configuration setting only; IsDeviceSMSCapable is the device-side
            // check.
            return ConfigMgr.ConfigManager.ConfigManagerInstance.IsSMSAllowed();
        }

        /// <summary>
        /// False when there is no preferred MB adapter, not only when the device lacks SMS support.
        /// </summary>
        public bool IsDeviceSMSCapable()
        {
            bool ret = false;
            MBAdapter mbAdapter = null;

            if (GetActiveMBAdapter(ref mbAdapter) && mbAdapter != null)
            {
                ret = mbAdapter.IsSMSCapable();
            }

            return ret;
        }

        /// <summary>
        /// To find out SMS Send and Recieve properties of a device
        /// </summary>
        /// <param name="mtCapable"></param>
        /// <param name="moCapable"></param>
        public void GetSMSCapabilities(out bool mtCapable, out bool moCapable)
        {
            // Both flags stay false when there is no MB adapter, so callers cannot tell that case
            // apart from a device with neither capability.
            mtCapable = false;
            moCapable = false;
            MBAdapter mbAdapter = null;
            if (GetActiveMBAdapter(ref mbAdapter) && mbAdapter != null)
            {
                mbAdapter.GetSMSCapabilities(out mtCapable, out moCapable);
            }
        }

        /// <summary>
        ///  To send sms
        /// </summary>
        /// <param name="targetMobileNumber"></param>
        /// <param name="smsMessage"></param>
        public bool SendSMS(string targetMobileNumber, string smsMessage)
        {
            bool ret = false;
            // A null or empty number or message is rejected before any adapter lookup, so nothing
            // is sent.
            if(string.IsNullOrEmpty(targetMobileNumber) || string.IsNullOrEmpty(smsMessage) )
            {
                return ret;
            }
            MBAdapter mbAdapter = null;
            if (GetActiveMBAdapter(ref mbAdapter) && mbAdapter != null)
            {
                ret = mbAdapter.SendSMS(targetMobileNumber, smsMessage);
            }
            return ret;
        }
        /// <summary>
        /// To cancel an SMS send
        /// </summary>
        public void CancelSMSSend()
        {
            MBAdapter mbAdapter = null;
            if (GetActiveMBAdapter(ref mbAdapter) && mbAdapter != null)
            {
                mbAdapter.CancelSMSSend();
            }
        }
        /// <summary>
        /// To delete sms 
        /// </summary>
        /// <param name="sms"></param>
        public bool DeleteSMS(EngineDefinitions.SMSContent sms)
        {
            bool ret = false;
            // A null message returns false without looking up the adapter.
            if(sms == null)
            {
                return ret;
            }
            MBAdapter mbAdapter = null;
            if (GetActiveMBAdapter(ref mbAdapter) && mbAdapter != null)
            {
                ret = mbAdapter.DeleteSMS(sms);
            }
            return ret;
        }
        /// <summary>
        /// To read sms
        /// </summary>
        /// <param name="retrieveType">UNSENT or INBOX</param>
        /// <returns></returns>
        public List<EngineDefinitions.SMSContent> ReadSMS(EnumSMSRetrieveType retrieveType)
        {
            // Null, not an empty list, is returned when there is no MB adapter; callers must
            // handle null before iterating.
            List<EngineDefinitions.SMSContent> smsList = null;
            MBAdapter mbAdapter = null;
            if (GetActiveMBAdapter(ref mbAdapter) && mbAdapter != null)
            {
                smsList = mbAdapter.ReadSMS(retrieveType);
            }
            return smsList;
        }

       
        #endregion ISMSUtility implementation
    }
}
