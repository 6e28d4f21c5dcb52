/*
 * Opens one of the SIM PIN dialogs for a mobile broadband device and returns its result to the
 * caller. Each public method only picks which view model to build. ShowDialog queues the work onto
 * App.MbDispatcher and waits for it inside a nested dispatcher frame. ShowDialogHelper then
 * resolves the device, builds the view model, records it in _dlg and shows it. The single shared
 * instance and _dlg together allow only one of these dialogs at a time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using sydeTix.EventSDK;
using sydeTix.Constants;
using sydeTix.ClientUtilitySDK;
using System.Windows.Threading;
using iMobility.Util;
using iMobility.Model;
using sydeTix.Logger;
using sydeTix.NetworkSDK;
using sydeTix.Util;
using sydeTix.ClientDefinitions;

namespace iMobility.ViewModel
{
    class SIMPinHelper
    {
        private static readonly IAppLog _log = new AppLog("", true);
        /// <summary>
        /// Created eagerly; the private constructor keeps it the only instance, so the _dlg check
        /// applies across all callers.
        /// </summary>
        private static readonly SIMPinHelper _instance = new SIMPinHelper();
        /// <summary>
        /// The dialog now showing, or null; ShowDialogHelper verifies it is on App.MbDispatcher
        /// before touching it.
        /// </summary>
        private BaseSimPinViewModel _dlg;


        private SIMPinHelper()
        {
        }

        public static SIMPinHelper Instance { get { return _instance; } }


        private bool ShowDialog(Window parent, CDeviceInfo device, Func<Window, BaseSimPinViewModel> initVM)
        {
            var result = false;

            // The frame keeps the calling thread's dispatcher pumping messages while the queued
            // helper runs; the closure carries the result back.
            var f = new DispatcherFrame();
            App.MbDispatcher.BeginInvoke(
                new Action<DispatcherFrame>(o =>
                {
                    result = ShowDialogHelper(parent, device, initVM);
                    // Clearing Continue ends the PushFrame loop below, and only after that does
                    // ShowDialog read result.
                    o.Continue = false;
                }),
                f);
            Dispatcher.PushFrame(f);
            return result;
        }


        private bool ShowDialogHelper(Window parent, CDeviceInfo device, Func<Window, BaseSimPinViewModel> initVM)
        {
            App.MbDispatcher.VerifyAccess();

            var result = false;
            if (null == _dlg)
            {
                // A device that is null or not a CMobileBroadbandDeviceInfo falls back to the
                // active device from SIMStateHelper.
                var mdDevice = device as CMobileBroadbandDeviceInfo ?? SIMStateHelper.GetActiveMDDevice();
                if (null != mdDevice)
                {
                    _dlg = initVM(parent);
                    _dlg.DeviceInfo = mdDevice;

                    _log.Info("Showing SIM dialog '{0}', Device='{1}'.", _dlg.GetType(), mdDevice.DeviceName);

                    try
                    {
                        result = _dlg.ShowDialog();
                    }
                    finally
                    {
                        // Cleared in finally, so an exception from ShowDialog does not leave every
                        // later request refused as already open.
                        _dlg = null;
                    }
                }
                else
                {
                    _log.Info("Not showing SIM dialog, no MB device found.");
                }
            }
            else
            {
                _log.Info("Not showing SIM dialog, '{0}' is already open.", _dlg.GetType());
            }
            return result;
        }


        public bool UnlockSIMDialog(Window parent, CDeviceInfo deviceInfo)
        {
            // The lambda defers construction, so the view model is built on App.MbDispatcher
            // inside ShowDialogHelper, and only when no other dialog is open.
            return ShowDialog(parent, deviceInfo, o => new UnlockPinViewModel(o));
        }


        public bool UnlockMEPDialog(Window parent, CDeviceInfo deviceInfo)
        {
            return ShowDialog(parent, deviceInfo, o => new UnlockMEPViewModel(o));
        }


        public bool UnPUKMEPDialog(Window parent, CDeviceInfo deviceInfo)
        {
            return ShowDialog(parent, deviceInfo, o => new UnPUKMEPViewModel(o));
        }


        public bool UnPUKSIMDialog(Window parent, CDeviceInfo deviceInfo)
        {
            return ShowDialog(parent, deviceInfo, o => new UnPUKSIMPinViewModel(o));
        }


        public bool EnablePINDialog(Window parent, CDeviceInfo deviceInfo)
        {
            return ShowDialog(parent, deviceInfo, o => new EnablePinViewModel(o));
        }


        public bool DisablePINDialog(Window parent, CDeviceInfo deviceInfo)
        {
            return ShowDialog(parent, deviceInfo, o => new DisablePinViewModel(o));
        }


        public bool ChangePINDialog(Window parent, CDeviceInfo deviceInfo)
        {
            return ShowDialog(parent, deviceInfo, o => new ChangePinViewModel(o));
        }
    }
}
