/*
 * Keeps SIM state in step with the preferred mobile broadband adapter and reports it to clients,
 * trying a saved PIN on the way when the card is PIN-locked. Building the singleton registers
 * OnUpdateSIMStateEvent with the engine dispatcher and then fires an UpdateSIMStateEvent for the
 * preferred mobile-data adapter. The handler resolves the adapter by GUID and runs the saved-PIN
 * unlock. It then dispatches an EngineSIMEventArg built from the adapter's state after that
 * attempt. A saved PIN is looked up by the hardware serial number read from the card, and the
 * record is cleared when the PIN no longer unlocks it. The helper methods swallow exceptions and
 * report failure instead.
 */
using System;
using BasicStructs = sydeTix.BasicStructs;
using MB = sydeTix.MB;
using Constants = sydeTix.Constants;
using MobilityServiceMediaManager = sydeTix.MobilityServiceMediaManager;
using System.Timers;
using sydeTix.ConfigMgr;
using EventDispatchAndSink = sydeTix.EventDispatchAndSink;
using IMSMediaManager = sydeTix.MobilityServiceMediaManager.IMSMediaManager;
using sydeTix.Logger;
using sydeTix.AdapterCommon.Events;
using AdapterCommon = sydeTix.AdapterCommon;
using EngineDefinitions = sydeTix.EngineDefinitions;

namespace sydeTix.DeviceAPI
{
    public class SubSIMEvents : ISubSIMEvents
    {
        private delegate void SIMStateEventDelegate(UpdateSIMStateEvent evt);
        private static readonly IAppLog _log = new AppLog("", true);

        /// <summary>
        /// Built by the static initializer, so the subscription and the first SIM update request
        /// happen the first time this type is used.
        /// </summary>
        private static readonly SubSIMEvents _instance = new SubSIMEvents();
        public static ISubSIMEvents GetInstance()
        {
            return _instance;
        }
       
        private SubSIMEvents()
        {
            SubscribeSIMStateUpdates();
        }

		~SubSIMEvents()
		{
            EventDispatchAndSink.MobilityEngineEventDispatcher.UnregisterEvent(new SIMStateEventDelegate(OnUpdateSIMStateEvent));
		}
        
        /// <summary>
        /// Maps the adapter's SIM status onto the engine's SIM state; any status not listed,
        /// including the PIN-enable values, becomes Undefined.
        /// </summary>
        public Constants.EnumSIMState ConvertPINState(MB.SIMStatusEnum pinLockState)
        {
            switch(pinLockState)
            {
                case MB.SIMStatusEnum.OK:
                        return Constants.EnumSIMState.Unlocked;
                case MB.SIMStatusEnum.LOCKED:
                        return Constants.EnumSIMState.Locked;
                case MB.SIMStatusEnum.PUK_REQUIRED:
                        return Constants.EnumSIMState.PukRequired;
                case MB.SIMStatusEnum.PUK2_REQUIRED:
                        return Constants.EnumSIMState.Puk2Required;
                case MB.SIMStatusEnum.REMOVED:
                        return Constants.EnumSIMState.SimRemoved;
                case MB.SIMStatusEnum.NO_SIM:
                        return Constants.EnumSIMState.NoSIM;
                case MB.SIMStatusEnum.NETWORK_REJECT:
                        return Constants.EnumSIMState.NetworkReject;
                case MB.SIMStatusEnum.UNKNOWN:
                case MB.SIMStatusEnum.SIMSTAT_BUSY:
                        return Constants.EnumSIMState.Unknown;
                case MB.SIMStatusEnum.PIN2_REQUIRED:
                        return Constants.EnumSIMState.Pin2Required;
                case MB.SIMStatusEnum.CUSTOM_PIN_REQUIRED:
                        return Constants.EnumSIMState.CustomPinRequired;
                case MB.SIMStatusEnum.DEVICE_SIM_PIN_REQUIRED:
                        return Constants.EnumSIMState.DeviceSIMPinRequired;
                case MB.SIMStatusEnum.DEVICE_FIRST_SIM_PIN_REQUIRED:
                        return Constants.EnumSIMState.DeviceFirstSIMPinRequired;
                case MB.SIMStatusEnum.NETWORK_PIN_REQUIRED:
                        return Constants.EnumSIMState.NetworkPinRequired;
                case MB.SIMStatusEnum.NETWORK_SUBSET_PIN_REQUIRED:
                        return Constants.EnumSIMState.NetworkSubsetPinRequired;
                case MB.SIMStatusEnum.SVC_PROVIDER_PIN_REQUIRED:
                        return Constants.EnumSIMState.SvcProviderPinRequired;
                case MB.SIMStatusEnum.CORPORATE_PIN_REQUIRED:
                        return Constants.EnumSIMState.CorporatePinRequired;
                case MB.SIMStatusEnum.SUBSIDY_PIN_REQUIRED:
                        return Constants.EnumSIMState.SubsidyPinRequired;
                case MB.SIMStatusEnum.UNHANDLED_SIM_STATE:
                case MB.SIMStatusEnum.SIM_ERROR:
                        return Constants.EnumSIMState.UnHandledSIMState;
                case MB.SIMStatusEnum.KNOWN_UNHANDLED_SIM_STATE:
                        return Constants.EnumSIMState.KnownUnHandledSIMState;
                default:
                        return Constants.EnumSIMState.Undefined;
            }
                
        }
        /// <summary>
        /// Only MB adapters are handled; a null event, an unresolved GUID or a non-MB adapter
        /// dispatches nothing.
        /// </summary>
        protected void OnUpdateSIMStateEvent(UpdateSIMStateEvent evt)
        {
            if (evt != null)
            {
                AdapterCommon.GenericAdapter adapter;
                // The lookup's return value is not used; the null check on the adapter decides
                // whether to go on.
                MobilityServiceMediaManager.MSMediaManager.GetInstance.GetAdapterByID(evt.AdapterGUID, out adapter);
                if (adapter != null)
                {
                    MB.MBAdapter activeMBAdapter = adapter as MB.MBAdapter;
                    if (activeMBAdapter != null)
                    {
                        // Runs before the event is built, so the reported SIMState already
                        // reflects any saved-PIN unlock, e.g. LOCKED becomes Unlocked when the
                        // card ends in OK.
                        unlockIfLocked(activeMBAdapter);
                        EngineDefinitions.EngineSIMEventArg simEvent = new EngineDefinitions.EngineSIMEventArg();
                        ProcessDeviceEvents deviceEvent = new ProcessDeviceEvents();
                        EngineDefinitions.DeviceInfo deviceInfo;
                        deviceEvent.ConvertAdapterToDeviceInfo(adapter, out deviceInfo);
                        simEvent.DeviceInfo = deviceInfo;
                        simEvent.IsSIMDevice = activeMBAdapter.SupportsPinLock;
                        // Lock enabled is true only for the exact LOCK_ENABLED value; every
                        // other enable state reports false.
                        simEvent.IsSIMLockEnabled = (activeMBAdapter.PinEnableState == MB.SIMStatusEnum.LOCK_ENABLED);
                        simEvent.SIMState = ConvertPINState(activeMBAdapter.PinLockState);
                        simEvent.Name = "SIMEventArg";
                        EventDispatchAndSink.MobilityEngineEventDispatcher.DispatchEvent(simEvent);
                    }
                }
            }
        }
		/// <summary>
		/// Returns null when the adapter is null or the serial query throws; callers treat null or
		/// empty as no record.
		/// </summary>
		protected string GetIMEI(MB.MBAdapter mbAdapter)
		{
            string IMEI=null;

			if(mbAdapter != null)
			{
				try
				{
					IMEI = mbAdapter.QueryHwSerialNumber();
				}
				catch(Exception)
				{
				}
			}

            return IMEI;
		}

        /// <summary>
        /// The out values are always assigned, false and null, before the lookup, so on an empty
        /// IMEI or an exception the caller gets false with no PIN.
        /// </summary>
        protected bool GetSIMPinRecord(string IMEI, out bool isSIMPINSaved, out string PIN)
        {
            bool ret = false;
            isSIMPINSaved = false;
            PIN = null;
            try
            {
                if (!string.IsNullOrEmpty(IMEI))
                {
                    ret = ConfigMgr.ConfigManager.ConfigManagerInstance.GetSIMPinRecord(IMEI, out isSIMPINSaved, out PIN);
                }
            }
            catch (Exception)
            { }
            return ret;
        }

        /// <summary>
        /// Skipped for a null or empty IMEI; failures to clear are ignored, so a stale record can
        /// survive and be tried again on the next LOCKED update.
        /// </summary>
        protected void ClearSIMPinRecord(string IMEI)
        {
            if (!string.IsNullOrEmpty(IMEI))
            {
                try
                {
                    ConfigMgr.ConfigManager.ConfigManagerInstance.ClearSIMPIN(IMEI);
                }
                catch (Exception)
                { }
            }
        }

		/// <summary>
		/// Returns false for a null adapter or when UnlockSIM throws; otherwise the outcome is
		/// judged from the lock state read after the call.
		/// </summary>
		protected bool UnlockSIMPIN(MB.MBAdapter mbAdapter, string PIN)
		{
			bool ret = false;
			if(mbAdapter != null)
			{
				try
				{
					mbAdapter.UnlockSIM(PIN);
                    // Besides OK, the device, network, provider, corporate and subsidy
                    // PIN-required states count as success, so a PIN that was accepted is kept
                    // even if the card now asks for a different PIN; any other state, such as
                    // still LOCKED or PUK_REQUIRED, is a failure.
                    switch (mbAdapter.PinLockState)
                    {
                        case MB.SIMStatusEnum.OK:
                        case MB.SIMStatusEnum.DEVICE_SIM_PIN_REQUIRED:
                        case MB.SIMStatusEnum.DEVICE_FIRST_SIM_PIN_REQUIRED:
                        case MB.SIMStatusEnum.NETWORK_PIN_REQUIRED:
                        case MB.SIMStatusEnum.NETWORK_SUBSET_PIN_REQUIRED:
                        case MB.SIMStatusEnum.SVC_PROVIDER_PIN_REQUIRED:
                        case MB.SIMStatusEnum.CORPORATE_PIN_REQUIRED:
                        case MB.SIMStatusEnum.SUBSIDY_PIN_REQUIRED:
                            ret = true;
                            break;
                        default:
                            ret = false;
                            break;
                    }
				}
				catch(Exception)
				{
				}
			}
            return ret;
		}

        /// <summary>
        /// Reflects the configuration setting only; the device is not queried.
        /// </summary>
        public bool EnableMEPUnlockFeature()
        {
            return ConfigMgr.ConfigManager.ConfigManagerInstance.IsMEPUnlockAllowed();
        }
        
        /// <summary>
        /// Succeeds only when the card ends in OK; exceptions are
        /// swallowed and reported as false.
        /// </summary>
        protected bool UnlockMEPCode(MB.MBAdapter mbAdapter, string PIN)
        {
            bool ret = false;
            if (mbAdapter != null)
            {
                try
                {
                    mbAdapter.UnlockMEP(PIN);
                    if (mbAdapter.PinLockState == MB.SIMStatusEnum.OK)
                    {
                        ret = true;
                    }
                }
                catch (Exception)
                { 
                }
            }
            return ret; 
        }

        /// <summary>
        /// To unlock the SIM if it requires a PIN, asks the ConfigManager for a
        /// previously saved PIN code and uses it to unlock
        /// </summary>
        /// <param name="mbAdapter">Mobile broadband device which supports PIN unlock</param>
        protected void unlockIfLocked(MB.MBAdapter mbAdapter)
        {
            // Only a card reporting LOCKED (its PIN required) is touched, so PUK and other lock states
            // never consume a saved PIN attempt.
            if (mbAdapter.SupportsPinLock)
            {
                if (mbAdapter.PinLockState == MB.SIMStatusEnum.LOCKED)
                {
                    string IMEI = GetIMEI(mbAdapter);
                    // if we have a valid IMEI and found a matching saved PIN record
                    bool isSIMPINSaved;
                    string PIN;
                    if (!string.IsNullOrEmpty(IMEI))
                    {
                        // Only the lookup's return value gates the unlock attempt; the
                        // isSIMPINSaved flag it also returns is not checked here.
                        if (GetSIMPinRecord(IMEI, out isSIMPINSaved, out PIN))
                        {
                            // try to unlock the SIM with the PIN
                            if (!UnlockSIMPIN(mbAdapter, PIN))
                            {
                                //remove the settings since the PIN code is no longer good -- maybe it changed!
                                ClearSIMPinRecord(IMEI);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Registration comes before the request so the handler is already in place when the
        /// initial update event is dispatched.
        /// </summary>
        private void SubscribeSIMStateUpdates()
        {
            // register for the update event so the SIM state is handled whenever it is updated
            EventDispatchAndSink.MobilityEngineEventDispatcher.RegisterEvent(new SIMStateEventDelegate(OnUpdateSIMStateEvent));

            // request an initial update
            FireUpdateSIMStateEvent();
        }

        /// <summary>
        /// Targets only the preferred mobile-data adapter; when none is found, no event is
        /// dispatched and no SIM state is reported.
        /// </summary>
        public void FireUpdateSIMStateEvent()
        {
            IMSMediaManager mediaManager = MobilityServiceMediaManager.MSMediaManager.GetInstance;
            AdapterCommon.GenericAdapter adapter = null;
            if (mediaManager.GetPreferredAdapterByMedia(Constants.EnumMediaType.MobileData, out adapter) == true)
            {
                if (adapter != null)
                {
                    string eventName = "UpdateSIMState";
                    BasicStructs.AdapterId host = adapter.DeviceInfo.Id;
                    string adapterFriendlyName = adapter.DeviceInfo.FriendlyName;
                    // The event carries the adapter id and friendly name; OnUpdateSIMStateEvent
                    // looks the adapter up again by GUID rather than holding this reference.
                    EventDispatchAndSink.MobilityEngineEventDispatcher.DispatchEvent(new AdapterCommon.Events.UpdateSIMStateEvent(eventName, host, adapterFriendlyName));
                }
            }
        }
    }
}
