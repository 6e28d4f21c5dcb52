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
    /// <summary>
    /// Singleton that reacts to SIM state updates, tries a saved PIN on locked cards and
    /// republishes the SIM state as an engine event.
    /// </summary>
    public class SubSIMEvents : ISubSIMEvents
    {
        private delegate void SIMStateEventDelegate(UpdateSIMStateEvent evt);
        private static readonly IAppLog _log = new AppLog("", true);

        private static readonly SubSIMEvents _instance = new SubSIMEvents();
        public static ISubSIMEvents GetInstance()
        {
            return _instance;
        }
       
        /// <summary>
        /// Subscribing also fires an initial update request, so the first SIM state event can be
        /// handled while the static instance is still being built.
        /// </summary>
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
        /// including the PIN-enable values, becomes SIM_UNDEFINED.
        /// </summary>
        public Constants.EnumSIMState ConvertPINState(MB.SIMStatusEnum pinLockState)
        {
            switch(pinLockState)
            {
                case MB.SIMStatusEnum.SIM_INITIALIZED_PIN_ENABLED:
                        return Constants.EnumSIMState.SIM_READY;
                case MB.SIMStatusEnum.SIM_ERROR:
                        return Constants.EnumSIMState.SIM_ERROR;
                case MB.SIMStatusEnum.SIM_INITIALIZING:
                        return Constants.EnumSIMState.SIM_INITIALIZING;
                case MB.SIMStatusEnum.SIM_NOT_INSERTED:
                        return Constants.EnumSIMState.SIM_NOT_PRESENT;
                case MB.SIMStatusEnum.SIM_PUK_REQUIRED:
                        return Constants.EnumSIMState.PUK_REQUIRED;
                case MB.SIMStatusEnum.SIM_PIN_REQUIRED:
                        return Constants.EnumSIMState.PIN_REQUIRED;
                case MB.SIMStatusEnum.SIM_PIN_OR_PUK_REQUIRED:
                        return Constants.EnumSIMState.SIM_PIN_OR_PUK_REQUIRED;
                case MB.SIMStatusEnum.SIM_INITIALIZED_FAILURES:
                        return Constants.EnumSIMState.SIM_NOT_INITIALIZED;
                case MB.SIMStatusEnum.SIM_PIN2_REQUIRED:
                        return Constants.EnumSIMState.PIN2_REQUIRED;
                case MB.SIMStatusEnum.SIM_PUK2_REQUIRED:
                        return Constants.EnumSIMState.PUK2_REQUIRED;
                case MB.SIMStatusEnum.SIM_SIMLOCK_REQUIRED:
                        return Constants.EnumSIMState.SIM_LOCK_REQUIRED;
                case MB.SIMStatusEnum.SIM_FIRST_SIM_UNLOCK_CODE_REQUIRED:
                        return Constants.EnumSIMState.SIM_FIRST_SIM_UNLOCK_CODE_REQUIRED;
                case MB.SIMStatusEnum.SIM_FIRST_SIM_UNLOCK_CODE_MAX_ATTEMPTS_FAIL:
                        return Constants.EnumSIMState.SIM_FIRST_SIM_UNLOCK_CODE_MAX_ATTEMPTS_FAIL;
                case MB.SIMStatusEnum.SIM_SIM_UNLOCK_NETWORK_SUBSET:
                        return Constants.EnumSIMState.SIM_UNLOCK_NETWORK_SUBSET;
                case MB.SIMStatusEnum.SIM_FIRST_SIM_UNLOCK_NETWORK_SUBSET_CODE_MAX_ATTEMPTS_FAIL:
                        return Constants.EnumSIMState.SIM_FIRST_SIM_UNLOCK_NETWORK_SUBSET_CODE_MAX_ATTEMPTS_FAIL;
                case MB.SIMStatusEnum.SIM_SECOND_SIM_UNLOCK_CODE_REQUIRED:
                        return Constants.EnumSIMState.SIM_SECOND_SIM_UNLOCK_CODE_REQUIRED;
                case MB.SIMStatusEnum.SIM_SECOND_SIM_UNLOCK_CODE_MAX_ATTEMPTS_FAIL:
                        return Constants.EnumSIMState.SIM_SECOND_SIM_UNLOCK_CODE_MAX_ATTEMPTS_FAIL;
                case MB.SIMStatusEnum.SIM_SIM_ILLEGAL:
                        return Constants.EnumSIMState.SIM_ILLEGAL;
                case MB.SIMStatusEnum.SIM_CORRUPTED:
                        return Constants.EnumSIMState.SIM_CORRUPTED;
                case MB.SIMStatusEnum.SIM_PERMANENTLY_UNLOCKABLE:
                        return Constants.EnumSIMState.SIM_PERMANENTLY_UNLOCKABLE;
                case MB.SIMStatusEnum.SIM_SECOND_SIM_UNLOCK_NETWORK_SUBSET:
                        return Constants.EnumSIMState.SIM_SECOND_SIM_UNLOCK_NETWORK_SUBSET;
                default:
                        return Constants.EnumSIMState.SIM_UNDEFINED;
            }
                
        }
        /// <summary>
        /// A null event, an unknown adapter GUID or a non mobile broadband adapter produces no SIM
        /// event at all.
        /// </summary>
        protected void OnUpdateSIMStateEvent(UpdateSIMStateEvent evt)
        {
            if (evt != null)
            {
                AdapterCommon.GenericAdapter adapter;
                MobilityServiceMediaManager.MSMediaManager.GetInstance.GetAdapterByID(evt.AdapterGUID, out adapter);
                if (adapter != null)
                {
                    MB.MBAdapter activeMBAdapter = adapter as MB.MBAdapter;
                    if (activeMBAdapter != null)
                    {
                        // The unlock attempt runs before the state is read, so the dispatched
                        // event reflects the state after a saved PIN was tried.
                        unlockIfLocked(activeMBAdapter);
                        EngineDefinitions.EngineSIMEventArg simEvent = new EngineDefinitions.EngineSIMEventArg();
                        ProcessDeviceEvents deviceEvent = new ProcessDeviceEvents();
                        EngineDefinitions.DeviceInfo deviceInfo;
                        deviceEvent.ConvertAdapterToDeviceInfo(adapter, out deviceInfo);
                        simEvent.DeviceInfo = deviceInfo;
                        simEvent.IsSIMDevice = activeMBAdapter.SupportsPinLock;
                        // Lock enabled is true only for the exact SIM_PIN_ENABLED value; every
                        // other enable state reports false.
                        simEvent.IsSIMLockEnabled = (activeMBAdapter.PinEnableState == MB.SIMStatusEnum.SIM_PIN_ENABLED);
                        simEvent.SIMState = ConvertPINState(activeMBAdapter.PinLockState);
                        simEvent.Name = "SIMEventArg";
                        EventDispatchAndSink.MobilityEngineEventDispatcher.DispatchEvent(simEvent);
                    }
                }
            }
        }
		/// <summary>
		/// Returns null when the adapter is null or the serial query throws; callers treat null and
		/// empty as no usable key.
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
        /// The out values are reset first, so on any failure the caller sees false, not saved and a
        /// null PIN.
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
                    ret = ConfigMgr.ConfigManager.ConfigManagerInstance.GetSIMPinRecord(IMEI, ref isSIMPINSaved, ref PIN);
                }
            }
            catch (Exception)
            { }
            return ret;
        }

        /// <summary>
        /// Does nothing for a null or empty key, and errors from the config store are swallowed.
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
		/// Success means the card left the PIN-required states; the lock states after a PIN, such
		/// as the unlock code states, still count as a good PIN. A thrown error counts as failure.
		/// </summary>
		protected bool UnlockSIMPIN(MB.MBAdapter mbAdapter, string PIN)
		{
			bool ret = false;
			if(mbAdapter != null)
			{
				try
				{
					mbAdapter.UnlockSIM(PIN);
                    switch (mbAdapter.PinLockState)
                    {
                        case MB.SIMStatusEnum.SIM_INITIALIZED_PIN_ENABLED:
                        case MB.SIMStatusEnum.SIM_SIMLOCK_REQUIRED:
                        case MB.SIMStatusEnum.SIM_FIRST_SIM_UNLOCK_CODE_REQUIRED:
                        case MB.SIMStatusEnum.SIM_FIRST_SIM_UNLOCK_CODE_MAX_ATTEMPTS_FAIL:
                        case MB.SIMStatusEnum.SIM_SIM_UNLOCK_NETWORK_SUBSET:
                        case MB.SIMStatusEnum.SIM_FIRST_SIM_UNLOCK_NETWORK_SUBSET_CODE_MAX_ATTEMPTS_FAIL:
                        case MB.SIMStatusEnum.SIM_SECOND_SIM_UNLOCK_CODE_REQUIRED:
                        case MB.SIMStatusEnum.SIM_SECOND_SIM_UNLOCK_CODE_MAX_ATTEMPTS_FAIL:
                        case MB.SIMStatusEnum.SIM_SIM_ILLEGAL:
                        case MB.SIMStatusEnum.SIM_CORRUPTED:
                        case MB.SIMStatusEnum.SIM_SECOND_SIM_UNLOCK_NETWORK_SUBSET:
                            ret = true;
                            break;
                        // Permanently unlockable is listed to make explicit that it counts as
                        // failure, like any state not named above.
                        case MB.SIMStatusEnum.SIM_PERMANENTLY_UNLOCKABLE: 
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

        public bool EnableMEPUnlockFeature()
        {
            return ConfigMgr.ConfigManager.ConfigManagerInstance.IsMEPUnlockAllowed(); ;
        }
        
        /// <summary>
        /// Succeeds only when the card ends in SIM_INITIALIZED_PIN_ENABLED; exceptions are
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
                    if (mbAdapter.PinLockState == MB.SIMStatusEnum.SIM_INITIALIZED_PIN_ENABLED)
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
            // Only a card reporting SIM_PIN_REQUIRED is touched, so PUK and other lock states
            // never consume a saved PIN attempt.
            if (mbAdapter.SupportsPinLock)
            {
                if (mbAdapter.PinLockState == MB.SIMStatusEnum.SIM_PIN_REQUIRED)
                {
                    string IMEI = GetIMEI(mbAdapter);
                    // if we have a valid IMEI and found a matching saved PIN record
                    bool isSIMPINSaved;
                    string PIN;
                    if (!string.IsNullOrEmpty(IMEI))
                    {
                        // The record is looked up whether or not isSIMPINSaved is set; only the
                        // return value gates the unlock attempt.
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
        /// Registration must come before the initial fire, otherwise the first update would be
        /// dispatched with no handler listening.
        /// </summary>
        private void SubscribeSIMStateUpdates()
        {
            // register for the update event so the SIM state is handled whenever it is updated
            EventDispatchAndSink.MobilityEngineEventDispatcher.RegisterEvent(new SIMStateEventDelegate(OnUpdateSIMStateEvent));

            // request an initial update
            FireUpdateSIMStateEvent();
        }

        /// <summary>
        /// Requests an update only for the preferred mobile broadband adapter; with none available
        /// nothing is dispatched.
        /// </summary>
        public void FireUpdateSIMStateEvent()
        {
            IMSMediaManager mediaManager = MobilityServiceMediaManager.MSMediaManager.GetInstance;
            AdapterCommon.GenericAdapter adapter = null;
            if (mediaManager.GetPreferredAdapterByMedia(Constants.EnumMediaType.MBMedia, out adapter) == true)
            {
                if (adapter != null)
                {
                    string eventName = "UpdateSIMState";
                    BasicStructs.AdapterId host = adapter.DeviceInfo.Id;
                    string adapterFriendlyName = adapter.DeviceInfo.FriendlyName;
                    EventDispatchAndSink.MobilityEngineEventDispatcher.DispatchEvent(new AdapterCommon.Events.UpdateSIMStateEvent(eventName, host, adapterFriendlyName));
                }
            }
        }
    }
}
