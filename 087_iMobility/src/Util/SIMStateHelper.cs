/*
 * Reads the active mobile-data adapter, its SIM status and MEP support from SdkCache, each through
 * a CachedVariable built with its loader and a shared three-second interval. The public getters
 * assert that they are not on the UI dispatcher thread and then return the cached value. The SIM
 * status loader itself calls IsSIMSupported and GetActiveMDDevice, so it depends on the device
 * cache and its thread rule. SetSIMStatusCache pushes a known status into the cache directly.
 * InvalidateCache clears all three cached values together, and IsSimStateUnHandled classifies
 * whichever status is cached.
 */
using System;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.galroLor;

namespace iMobility.Util
{
    static class SIMStateHelper
    {
        private static readonly AppLog _log = new AppLog();
        /// <summary>
        /// This one interval is shared by the device, SIM status and MEP caches.
        /// </summary>
        private static readonly TimeSpan _cacheInterval = TimeSpan.FromSeconds(3);

        private static readonly CachedVariable<CMobileBroadbandDeviceInfo> _mdDeviceInfoCached
                = new CachedVariable<CMobileBroadbandDeviceInfo>(_GetActiveMDDevice, _cacheInterval);

        private static readonly CachedVariable<SIMStatus> _simStatusCached
                = new CachedVariable<SIMStatus>(_GetSIMStatus, _cacheInterval);

        private static readonly CachedVariable<bool> _isMEPSupportedCached
                = new CachedVariable<bool>(_IsMEPSupported, _cacheInterval);

        /// <summary>
        /// Keeps state and lock flag as one immutable value, so a single cache entry can serve both
        /// outputs of GetSIMStatus.
        /// </summary>
        private class SIMStatus
        {
            public SIMStatus(EnumSIMState simState,bool isLockEnabled)
            {
                SIMState = simState;
                IsLockEnabled = isLockEnabled;
            }
            public EnumSIMState SIMState { get; private set; }
            public bool IsLockEnabled { get; private set; }
        }

        private static CMobileBroadbandDeviceInfo _GetActiveMDDevice()
        {
            CMobileBroadbandDeviceInfo deviceInfo;
            // A failed adapter query yields null, and whatever the out parameter holds is then
            // discarded.
            return (SdkCache.Device.GetActiveMobileDataAdapter(out deviceInfo) ? deviceInfo : null);
        }

        public static CMobileBroadbandDeviceInfo GetActiveMDDevice()
        {
            // Because the cached value may be loaded here, this call must happen off the UI
            // dispatcher thread.
            Logic.Assert(!App.UiDispatcher.CheckAccess(), "Must not be called from UI Thread");

            return _mdDeviceInfoCached.Value;
        }

        public static void InvalidateCache()
        {
            _mdDeviceInfoCached.InvalidateCache();
            _simStatusCached.InvalidateCache();
            _isMEPSupportedCached.InvalidateCache();
        }

        /// <summary>
        /// Returns false when there is no active adapter, when the adapter lacks PIN lock support,
        /// or when the lookup throws. Exceptions are logged, not propagated.
        /// </summary>
        public static bool IsSIMSupported()
        {
            bool isSIMSupported = false;
            try
            {
                var deviceInfo = GetActiveMDDevice();
                if (deviceInfo != null)
                {
                    isSIMSupported = deviceInfo.SupportsPinLock;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return isSIMSupported;
        }

        /// <summary>
        /// Replaces the cached status without querying the SDK, so later reads return these values.
        /// </summary>
        public static void SetSIMStatusCache(EnumSIMState simState, bool isLockEnabled)
        {
            _log.Info("Setting SIMStatus Cache: simState={0}, isLockEnabled={1}", simState, isLockEnabled);
            _simStatusCached.Value = new SIMStatus(simState,isLockEnabled);
        }

        public static EnumSIMState GetSIMStatus(out bool isLockEnabled)
        {
            Logic.Assert(!App.UiDispatcher.CheckAccess(), "Must not be called from UI Thread");

            EnumSIMState SIMState = EnumSIMState.Unknown;

            var status = _simStatusCached.Value;
            // A null cache value yields Unknown with isLockEnabled set to false.
            if (status == null)
            {
                _log.Info("_simStatusCached.Value is null");
                isLockEnabled = false;
                return SIMState;
            }
            isLockEnabled = status.IsLockEnabled;
            SIMState = status.SIMState;
            return SIMState;
        }

        /// <summary>
        /// This function return whether the SIMState has been UNHANLDED
        /// </summary>
        public static bool IsSimStateUnHandled()
        {
            bool isSimStateUnHandled = false;
            EnumSIMState SIMState = EnumSIMState.Unknown;

            var status = _simStatusCached.Value;
            if (status == null)
            {
                _log.Info("_simStatusCached.Value is null");
            }
            else
            {
                SIMState = status.SIMState;
                // Exactly the seven listed states count as unhandled, and every other state falls
                // to the default. For example, PukRequired gives true and Unlocked gives false. A
                // null cache also leaves the result false.
                switch (SIMState)
                {
                    case EnumSIMState.SimRemoved:       //  PC SIM
                    case EnumSIMState.UnHandledSIMState:			//	Not able to read any SIM parameters
                    case EnumSIMState.KnownUnHandledSIMState:	//	PIN & PUK retries have been read
                    case EnumSIMState.PukRequired:				//	SIM card is blocked
                    case EnumSIMState.PHNETPuked:			//	MEP-ICC card is blocked
                    case EnumSIMState.PHNETLocked:		//	MEP lock is enabled
                    case EnumSIMState.NetworkReject:			//	SIM is defective or rejected by the MT
                        isSimStateUnHandled = true;
                        break;
                    default:
                        isSimStateUnHandled = false;
                        break;
                }
            }
            return isSimStateUnHandled;
        }

        /// <summary>
        /// Overload for callers that need only the state; the lock flag is discarded.
        /// </summary>
        public static EnumSIMState GetSIMStatus()
        {
            bool isLockEnabled;
            return GetSIMStatus(out isLockEnabled);
        }

        /// <summary>
        /// This is the cache loader. It returns Undefined with lock false when SIM is unsupported,
        /// when there is no device, or when the SDK call throws. That is distinct from the Unknown
        /// that GetSIMStatus returns for a null cache.
        /// </summary>
        private static SIMStatus _GetSIMStatus()
        {
            //  Default value 
            var status = new SIMStatus(EnumSIMState.Undefined, false);

            // Both this call and GetActiveMDDevice below assert that they are off the UI thread,
            // so the loader inherits that rule.
            bool isSIMSupported = IsSIMSupported();
            if (isSIMSupported)
            {
                try
                {
                    var deviceInfo = GetActiveMDDevice();
                    if (deviceInfo != null)
                    {
                        _log.InfoStackIx(2, "Calling simManager.GetSIMStatus()");
                        EnumSIMState simState;
                        bool isLockEnabled;
                        // The status is built from the out values whatever success reports;
                        // success is only logged.
                        bool success = SdkCache.SIM.GetSIMStatus(App.Cookie, deviceInfo, out isLockEnabled, out simState);
                        _log.InfoStackIx(2,
                                            string.Format(
                                                "SIMManager.GetSIMStatus() returned success = {0}, isLockEnabled = {1}, simState = {2}",
                                                success, isLockEnabled, simState));

                        status = new SIMStatus(simState, isLockEnabled);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            }

            return status;
        }

        private static bool _IsMEPSupported()
        {
            return SdkCache.SIM.IsMEPSupported();
        }

        /// <summary>
        /// Same off-UI-thread rule as the other public getters, since the cached value may load
        /// here.
        /// </summary>
        public static bool IsMEPSupported()
        {
            Logic.Assert(!App.UiDispatcher.CheckAccess(), "Must not be called from UI Thread");

            return _isMEPSupportedCached.Value;
        }

    }
}
