/*
 * Opens a single mobile-data diagnostics window on demand, passing work between two dispatchers.
 * Show moves itself onto the MB dispatcher, asks the device cache how many mobile-data adapters
 * exist, and only logs and returns when the count is zero or less. Otherwise it queues DoShow on
 * the UI dispatcher. DoShow either brings the open window to the front or builds a new window and
 * view model pair. The window field is cleared when the window closes, so the next call creates a
 * fresh pair.
 */
namespace iMobility.ViewModel
{
    #region using
    using System;

    using iMobility.Util;
    using iMobility.View;
    using sydeTix.Constants;
    using sydeTix.Logger;
    #endregion using

    class MBDiagnosticsVMHelper
    {
        #region Data member

        #region Static
        private static readonly IAppLog _log;

        public static MBDiagnosticsVMHelper Instance { get; private set; }
        #endregion

        MBDiagnosticsViewModel _mbDiagnosticVM;
        MBDiagnosticWindow _mbDiagnosticWindow;
        int _adapterCount;
        #endregion Data member

        #region Constructors

        static MBDiagnosticsVMHelper()
        {
            _log = new AppLog("", true);
            Instance = new MBDiagnosticsVMHelper();
        }

        private MBDiagnosticsVMHelper() { }
        #endregion Constructors

        public void Show()
        {
            // When called from any other thread, Show re-posts itself and returns, so the adapter
            // query always runs on the MB dispatcher.
            if(!App.MbDispatcher.CheckAccess())
            {
                App.MbDispatcher.BeginInvoke(new Action(Show));
                return;
            }

            App.MbDispatcher.VerifyAccess();
            SdkCache.Device.GetAdapterCount(EnumMediaType.MobileData, out _adapterCount);
            if (_adapterCount <= 0)
            {
                _log.Info("No Device Present");
                return;
            }

            App.UiDispatcher.BeginInvoke(new Action(DoShow));
        }

        private void DoShow()
        {
            App.UiDispatcher.VerifyAccess();
            // At most one window is kept open: a repeated Show only brings the existing one to the
            // front.
            if (_mbDiagnosticWindow != null)
            {
                UIHelpers.SetForegroundWindow(_mbDiagnosticWindow);
                return;
            }

            _mbDiagnosticWindow = new MBDiagnosticWindow();
            _mbDiagnosticVM = new MBDiagnosticsViewModel();
            _mbDiagnosticVM.AddWindowToClose(_mbDiagnosticWindow, true);
            _mbDiagnosticWindow.DataContext = _mbDiagnosticVM;
            _mbDiagnosticWindow.Closed += (sender, e) => { _mbDiagnosticWindow = null; };
            _mbDiagnosticWindow.Show();
        }

    }
}
