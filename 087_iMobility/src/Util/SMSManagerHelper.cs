/*
 * Singleton wrapper around SdkCache.SMS and SIMStateHelper. It caches SMS support, configuration,
 * send capability and the subscriber number for three seconds each, and passes reads, sends,
 * cancels and deletes straight through. Nearly every member and every cache loader verifies access
 * to App.MbDispatcher, so the cached properties must also be read on that thread whenever a value
 * needs loading. Messages that are read are converted by a shared SMSMessageBroker and stamped
 * with the cached subscriber number.
 */
using System;
using System.Collections.Generic;
using iMobility.Brokers;
using iMobility.Model;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.ConnectivitySDK;
using sydeTix.Logger;
using sydeTix.galroLor;


namespace iMobility.Util
{
    class SMSManagerHelper
    {
        private static readonly AppLog _log = new AppLog();

        /// <summary>
        /// One broker serves both directions: SDK content to SMSMessage when reading, and
        /// SMSMessage back when deleting.
        /// </summary>
        private static readonly SMSMessageBroker _smsMessageBroker = new SMSMessageBroker();

        /// <summary>
        /// Built once when the class is initialized; the private constructor leaves Instance as the
        /// only way in.
        /// </summary>
        private static readonly SMSManagerHelper _instance = new SMSManagerHelper();
        private static readonly TimeSpan _cacheLifetime = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Each loader below calls VerifyAccess on App.MbDispatcher, which throws when a load is
        /// triggered from another thread.
        /// </summary>
        private static readonly CachedVariable<bool> _isSMSSupportedCached
                = new CachedVariable<bool>(GetIsSMSSupported, _cacheLifetime);

        private static readonly CachedVariable<bool> _isSMSConfiguredCached
                = new CachedVariable<bool>(GetIsSMSConfigured, _cacheLifetime);

        private static readonly CachedVariable<bool> _isDeviceSMSSendCapableCached
                = new CachedVariable<bool>(GetIsDeviceSMSSendCapable, _cacheLifetime);

        private static readonly CachedVariable<string> _subscriberNumber
                = new CachedVariable<string>(GetSubscriberNumber, _cacheLifetime);

        private SMSManagerHelper()
        {
        }

        public static SMSManagerHelper Instance
        {
            get { return _instance; }
        }

        public bool IsSMSSupported
        {
            get { return _isSMSSupportedCached.Value; }
        }

        public bool IsDeviceSMSSendCapable
        {
            get { return _isDeviceSMSSendCapableCached.Value; }
        }

        public bool IsSMSConfigured
        {
            get { return _isSMSConfiguredCached.Value; }
        }

        public string SubscriberNumber
        {
            get { return _subscriberNumber.Value; }
        }

        /// <summary>
        /// True when SIM is unsupported, the state is Unlocked, or the state is unhandled. For
        /// example, PukRequired gives true through the last clause. Short-circuiting skips the
        /// status query when SIM is unsupported.
        /// </summary>
        public bool IsDeviceUnlocked
        {
            get
            {
                App.MbDispatcher.VerifyAccess();

                bool isLockEnabled;
                return !SIMStateHelper.IsSIMSupported() || SIMStateHelper.GetSIMStatus(out isLockEnabled) == EnumSIMState.Unlocked
                       || SIMStateHelper.IsSimStateUnHandled();
            }
        }
        
        /// <summary>
        /// True if the device does not support a SIM, or supports one and has a SIM installed.
        /// </summary>
        public bool IsSIMDeviceHaveSIM
        {
            get
            {
                App.MbDispatcher.VerifyAccess();

                bool isLockEnabled;
                // The status is read before the support check, unlike IsDeviceUnlocked. A device
                // without SIM support gives true whatever state is returned.
                var simState = SIMStateHelper.GetSIMStatus(out isLockEnabled);
                return !SIMStateHelper.IsSIMSupported() ||
                    (simState != EnumSIMState.NoSIM && simState != EnumSIMState.SimRemoved);
            }
        }

        /// <summary>
        /// Returns an empty string when there is no active adapter or when the lookup throws.
        /// </summary>
        public string SMSAccountID
        {
            get
            {
                App.MbDispatcher.VerifyAccess();

                var deviceID = string.Empty;
                try
                {
                    var deviceInfo = SIMStateHelper.GetActiveMDDevice();
                    if (deviceInfo != null)
                    {
                        //  If pin locking is supported, then the device ID is IMEI; else it is the 
                        //  HW Serial Number
                        deviceID = deviceInfo.SupportsPinLock ? deviceInfo.IMEI : deviceInfo.HWSerialNumber;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
                return deviceID;
            }
        }


        /// <summary>
        /// Clears only this class's four caches; SIMStateHelper keeps its own.
        /// </summary>
        internal static void InvalidateCache()
        {
            _isSMSSupportedCached.InvalidateCache();
            _isSMSConfiguredCached.InvalidateCache();
            _isDeviceSMSSendCapableCached.InvalidateCache();
            _subscriberNumber.InvalidateCache();
        }

        private static bool GetIsSMSSupported()
        {
            App.MbDispatcher.VerifyAccess();

            return SdkCache.SMS.IsDeviceSMSCapable();
        }

        private static bool GetIsSMSConfigured()
        {
            App.MbDispatcher.VerifyAccess();

            bool enabled;
            // A failed read of Engine.xml is treated as not configured.
            return SMSEngineSettingHelper.ReadEngineSMSValue(out enabled)
                       ? enabled
                       : false;
        }

        private static bool GetIsDeviceSMSSendCapable()
        {
            App.MbDispatcher.VerifyAccess();

            // Only the second capability flag is used.
            bool dummy, sendCapable;
            SdkCache.SMS.GetSMSCapabilities(out dummy, out sendCapable);
            return sendCapable;
        }

        private static string GetSubscriberNumber()
        {
            App.MbDispatcher.VerifyAccess();

            var subscriberNumber = string.Empty;

            try
            {
                // A new manager is created on every cache load. The master account name selects
                // the account, and its username value becomes the number. A missing account or
                // username, or any exception, leaves an empty string.
                IConnectivityManager connectivityManager = new ConnectivityManager();
                string masterAccountName = connectivityManager.GetMasterAccountName(false, App.Cookie);
                var accountData = connectivityManager.GetAccount(masterAccountName, App.Cookie);
                if (accountData != null && accountData.Username != null)
                {
                    subscriberNumber = accountData.Username.Value;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return subscriberNumber;
        }

        public List<SMSMessage> ReadSMS()
        {
            App.MbDispatcher.VerifyAccess();

            var getSMSType = EnumSMSRetrieveType.ALL;
            // A null first read triggers exactly one repeat. If both reads return null, the method
            // returns null rather than an empty list.
            var smsContentList = SdkCache.SMS.ReadSMS(getSMSType) ?? SdkCache.SMS.ReadSMS(getSMSType);
            return smsContentList != null ? smsContentList.ConvertAll(ConvertMessage) : null;
        }

        private SMSMessage ConvertMessage(CSMSContent src)
        {
            var result = _smsMessageBroker.Convert(src);
            // Every converted message gets the device's own subscriber number as its recipient.
            result.ToPhoneNumber = SubscriberNumber;
            return result;
        }

        public bool SendSMS(string targetMobileNumber, string smsMessage)
        {
            App.MbDispatcher.VerifyAccess();

            return SdkCache.SMS.SendSMS(targetMobileNumber, smsMessage);
        }

        public void CancelSMSSend()
        {
            App.MbDispatcher.VerifyAccess();

            SdkCache.SMS.CancelSMSSend();
        }

        public bool DeleteSMSMessage(SMSMessage msg)
        {
            App.MbDispatcher.VerifyAccess();

            var deleted = false;

            var deleteSms = _smsMessageBroker.Convert(msg);
            // A null message gives false without calling the SDK.
            if (msg != null)
            {
                deleted = SdkCache.SMS.DeleteSMS(deleteSms);
            }

            return deleted;
        }
        
    }
}
