/*
 * Wraps one native Wi-Fi interface so that all-user profiles, EAP user data and connect requests
 * are issued while impersonating the logged-on user. The constructor stores the device info and
 * calls SetAdapter, which finds the WLAN interface whose GUID matches DeviceGuid. Each public
 * operation then impersonates, creates a new WlanClient when the user name differs from the cached
 * one, waits for the interface to leave NotReady, and calls the interface. Impersonation is undone
 * in finally. _adapter is the shared state every operation depends on, and results are mapped to
 * EnumErrorCode rather than thrown.
 */
using sydeTix.AdapterCommon;
using NativeWifi;
using sydeTix.Logger;
using sydeTix.Constants;
using sydeTix.BasicStructs;
using System;
using System.Net.NetworkInformation;
using System.Threading;
using System.ComponentModel;
using sydeTix.galroLor;
using sydeTix.EngineDefinitions;
using System.Security.Principal;

namespace sydeTix.WiFi
{
    /// <summary>
    /// Use this to set only user profiles.
    /// </summary>
    public class NativeWifiUserContext : INativeWifiUserContext
    {
        #region DATA_MEMBERS
        /// <summary>
        /// Client bound to _adapter for the current user. Null means no user client has been
        /// created yet.
        /// </summary>
        private WlanClient _wlanClient = null;
        private IWlanInterface _adapter = null;
        private LANDeviceInfo _lanDeviceInfo = null;
        private IAppLog _log;
        /// <summary>
        /// User name the current client was created for. A different name passed to
        /// InitializeCurrentUserClient forces a new client.
        /// </summary>
        private string _currentUserLogonName = null;

        #endregion // DATA_MEMBERS

        #region PROPERTIES

        /// <summary>
        /// Built under the same lock that SetAdapter uses. It falls back to constructing the
        /// properties from the device GUID when the device info has no NetworkInterface.
        /// </summary>
        public INETAdapterAddressProperties AdapterAddressProperties
        {
            get
            {
                NETAdapterAddressProperties sysProps = null;
                NetworkInterface ni;

                lock (this)
                {
                    ni = _lanDeviceInfo.NetworkInterface;

                    if (ni == null)
                    {
                        sysProps = new NETAdapterAddressProperties(DeviceGuid);
                    }
                    else
                    {
                        sysProps = new NETAdapterAddressProperties(ni);
                    }
                }

                return sysProps;
            }
        }

        #endregion PROPERTIES

        #region CONSTRUCTION/DESTRUCTION

        public NativeWifiUserContext(LANDeviceInfo lanDeviceInfo)
        {
            // All later members read _lanDeviceInfo, so a null device info is rejected up front.
            Logic.Assert(lanDeviceInfo != null, "Device info cannot be null");

            _log = new AppLog("`telleNix: ");

            _lanDeviceInfo = lanDeviceInfo;

            // Make sure the adapter is properly set to refer to our
            // correct native adapter object.
            if(SetAdapter() != EnumErrorCode.ERROR_SUCCESS)
            {
                _log.Error("NativeWifiUserContext.SetAdapter failed.");
            }
        }   // NativeWifiUserContext()

        #endregion CONSTRUCTION/DESTRUCTION

        #region MEMBER_FUNCTIONS

        public AdapterId DeviceGuid
        {
            get
            {
                // Returns null when no device info is stored; SetAdapter dereferences the result
                // without checking.
                return (_lanDeviceInfo != null) ? _lanDeviceInfo.Id : null;
            }
        }

        #region PUBLIC_FUNCTIONS

        /// <summary>
        /// Reuses the existing client when one exists and the same user name is passed. Otherwise
        /// it creates a client and rebinds _adapter to it, which requires _adapter to be set
        /// already. It always reports success.
        /// </summary>
        public EnumErrorCode InitializeCurrentUserClient(string currentLoggedOnUserName)
        {
            if (_wlanClient == null || currentLoggedOnUserName != _currentUserLogonName)
            {
                _wlanClient = new WlanClient(WinVersion.XPOrAbove);
                _adapter.SetClient(_wlanClient);
                _currentUserLogonName = currentLoggedOnUserName;
                _log.Info("Current UserLogon Name={0}", _currentUserLogonName);
            }
            return EnumErrorCode.ERROR_SUCCESS;
        }

        /// <summary>
        /// Clearing both fields makes the next InitializeCurrentUserClient create a new client,
        /// even for the same user name.
        /// </summary>
        public void UninitializeCurrentUserClient()
        {
            _currentUserLogonName = null;
            _wlanClient = null;
        }

        /// <summary>
        /// Writes the XML as an all-user profile. A non-success reason code or a Win32Exception
        /// gives ERROR_WIFI_SETTING_PROFILE, while any other exception leaves ERROR_FAIL.
        /// </summary>
        public EnumErrorCode SetProfile(string xml, string userName)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;
            CurrentUserUtils currentUserUtils = new CurrentUserUtils();

            try
            {
                // Impersonation begins before the client is created, so the client and the profile
                // call run under the logged-on user's token until finally reverts it.
                currentUserUtils.ImpersonateCurrentLoggedOnUser();
                InitializeCurrentUserClient(userName);
                WaitTilReady();

                // The trailing true lets an existing profile with the same name be overwritten.
                Wlan.WlanReasonCode code = _adapter.SetProfile(Wlan.WlanProfileFlags.AllUser, xml, true);

                if (code != Wlan.WlanReasonCode.Success)
                {
                    _log.Info("Could not set profile,  reason code{0}", code);
                    retVal = EnumErrorCode.ERROR_WIFI_SETTING_PROFILE;
                }
                else
                {
                    retVal = EnumErrorCode.ERROR_SUCCESS;
                    _log.Info("Successfully set the profile ");
                }

            }
            catch (Win32Exception w32e)
            {
                _log.Info("SetProfile Exception code: {0}; {1}", w32e.ErrorCode, w32e.StackTrace);
                retVal = EnumErrorCode.ERROR_WIFI_SETTING_PROFILE;
            }
            catch (Exception e)
            {
                _log.Info("SetProfile Exception : {0}; {1}", e.Message, e.StackTrace);
            }
            finally
            {
                currentUserUtils.UndoImpersonateCurrentLoggedOnUser();
            }

            return retVal;
        }

        // Set the user profile of the newly created network for the Current User
        public EnumErrorCode SetUserProfile(string userName, string profileName, string xml)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_FAIL;
            // Unlike SetProfile, this checks _adapter before impersonating and returns ERROR_FAIL
            // at once when no interface was found.
            if (_adapter == null)
            {
                _log.Error("NativeWifiUsercontext interface not initialized, cannot set user profile");
                return retVal;
            }

            CurrentUserUtils currentUserUtils = new CurrentUserUtils();

			try
			{
                currentUserUtils.ImpersonateCurrentLoggedOnUser();
                InitializeCurrentUserClient(userName);
                WaitTilReady();
                // Attaches EAP user data to the already stored profile named profileName. Only
                // Win32Exception is caught here, so other exceptions propagate after finally
                // undoes impersonation.
                Wlan.WlanReasonCode code = _adapter.SetProfileEapXmlUserData(Wlan.WlanProfileFlags.AllUser, profileName, xml);
                _log.Info("SetProfileEapXmlUserData returned {0}", code);

                if (code != Wlan.WlanReasonCode.Success)
                {
                    retVal = EnumErrorCode.ERROR_WIFI_SETTING_PROFILE;
                }
                else
                {
                    retVal = EnumErrorCode.ERROR_SUCCESS;
                }


			}
            catch (Win32Exception w32e)
            {
                _log.Info("SetProfile Exception code: {0}; {1}", w32e.ErrorCode, w32e.StackTrace);
                retVal = EnumErrorCode.ERROR_FAIL;
            }
            finally
            {
                currentUserUtils.UndoImpersonateCurrentLoggedOnUser();
            }

            return retVal;

        }

        /// <summary>
        /// Polls up to ten times, 500 ms apart, for the interface to leave NotReady. An interface
        /// that stays NotReady costs about five seconds and ends with retry at 11. A ready
        /// interface breaks out on the first check with retry at 1. When time runs out it only logs
        /// and returns, so the caller proceeds anyway. It throws only when _adapter is null.
        /// </summary>
        private void WaitTilReady()
        {
            int retry = 0;
            while(retry++ < 10 && _adapter != null)
            {
                try
                {
                    if (_adapter.InterfaceState != Wlan.WlanInterfaceState.NotReady)
                        break;
                }
                catch (Exception ex)
                {
                    _log.Info("Following exception occured while waiting for adapter to be ready {0}.", ex);
                }

                _log.Info("Waiting for adapter to be ready");
                Thread.Sleep(500);
            }
            if (_adapter == null)
            {
                throw new Exception("WiFi Adapter has been detached.");
            }

            if (retry >= 10)
            {
                _log.Info("WiFi Adapter not ready");
            }
        }

        /// <summary>
        /// Set the reference to the native Wi-Fi adapter object.
        /// </summary>
        /// <returns></returns>
        public EnumErrorCode SetAdapter()
        {
            // https://msdn.microsoft.com/en-us/library/windows/desktop/ms706716(v=vs.85).aspx
            // Explicitly initializing first is important for XP SP2 to make certain function calls succeed.

            WlanClient wlanClient = new WlanClient(WinVersion.XPOrAbove);
            // An unsupported host returns ERROR_FAIL before the lock, without changing _adapter.
            if (!wlanClient.IsSupported)
            {
                // Wifi is not supported on this host
                return EnumErrorCode.ERROR_FAIL;
                
            }
            lock (this)
            {
                // With no WLAN interfaces at all, the device is reported as not existing.
                if (wlanClient.Interfaces.GetLength(0) > 0)
                {
                    Logic.Assert(DeviceGuid.IsGuid, "Device Guid {0} is invalid", DeviceGuid.NativeId);
                    Guid adapterGuid = default(Guid);

                    if (DeviceGuid.IsGuid)
                    {
                        adapterGuid = DeviceGuid.Guid;
                    }

                    // The loop is skipped when _adapter is already set, keeping the existing
                    // interface. Only a Win32Exception during enumeration causes a retry, after
                    // 500 ms. A scan that completes without a GUID match breaks out with _adapter
                    // still null.
                    while (_adapter == null)
                    {
                    try
                    {
                        foreach (WlanClient.WlanInterface wlanIface in wlanClient.Interfaces)
                        {
                            if (wlanIface.InterfaceGuid == adapterGuid)
                            {
                                _adapter = wlanIface;
                                break;
                            }
                        }
                        break;
                    }
                    catch (Win32Exception e)
                    {
                        _log.Info("Caught exception when setting Adapter to Native WiFi: {0} {1}", e.Message, e.StackTrace);
                        // wait a bit to re-try
                        Thread.Sleep(500);
                    }
                    }

                    // A completed scan with no matching interface is reported the same way as
                    // having no interfaces.
                    if (_adapter == null)
                    {
                        _log.Info("Device doesn't exist");
                        return EnumErrorCode.ERROR_WIFI_DEVICE_NOT_EXIST;
                    }
                }
                else
                {
                    _log.Info("Device doesn't exist");
                    return EnumErrorCode.ERROR_WIFI_DEVICE_NOT_EXIST;
                }

            }
            _log.Info("SetAdapters() returns {0}", EnumErrorCode.ERROR_SUCCESS.ToString());
            return EnumErrorCode.ERROR_SUCCESS;
        }

        /// <summary>
        /// Starts a profile-mode connection with any BSS type. Success means only that Connect did
        /// not throw; the method does not wait for the association to finish.
        /// </summary>
        public EnumErrorCode Associate(string userName, string profileName)
        {
            EnumErrorCode retVal = EnumErrorCode.ERROR_SUCCESS;
            CurrentUserUtils currentUserUtils = new CurrentUserUtils();
            try
            {
                currentUserUtils.ImpersonateCurrentLoggedOnUser();
                InitializeCurrentUserClient(userName);
                WaitTilReady();
                _adapter.Connect(Wlan.WlanConnectionMode.Profile, Wlan.Dot11BssType.Any, profileName, Wlan.WlanConnectionFlags.None);
            }
            catch (Win32Exception w32e)
            {
                _log.Info("Associate() - Exception code: {0}", w32e.ErrorCode);
                retVal = EnumErrorCode.ERROR_FAIL;
            }
            catch (Exception e)
            {
                _log.Info("Associate Exception : {0}; {1}", e.Message, e.StackTrace);
                retVal = EnumErrorCode.ERROR_FAIL;
            }
            finally
            {
                currentUserUtils.UndoImpersonateCurrentLoggedOnUser();
            }
            // The outcome is logged after impersonation has been undone, covering both the success
            // and the failure paths.
            _log.Info("Associating to {0} returns {1}", profileName, retVal);
            return retVal;
        }
        #endregion PUBLIC_FUNCTIONS
        #endregion MEMBER_FUNCTIONS

    } // NativeWifiUserContext
}
