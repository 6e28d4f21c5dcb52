/*
 * Exposes a fixed set of static RelayCommands that prompt UI can bind to, each pairing an execute
 * handler with a can-execute check. Most checks start from IsRunning, which needs a main window
 * and the service in Running mode, and then add option or network state read from singleton view
 * models captured once at type initialization. Most execute handlers flip an option flag or raise
 * a main window event, and several then ask the main view model to refresh network status. The
 * radio command defers its SDK calls to a separate dispatcher, and the bearer-type command expects
 * an EnumBearerType parameter.
 */
using System;
using System.Windows.Threading;
using iMobility.Util;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.Logger;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    public static class PromptCommands
    {
        private static readonly IAppLog _log = new AppLog("`Commands:", true);
        /// <summary>
        /// These singletons are read when the class is first used, so their Instance values must
        /// already exist then; later replacements are not seen here.
        /// </summary>
        private static readonly MainWindowViewModel _mainVM = MainWindowViewModel.Instance;
        private static readonly OptionsPanelVM _optionsVM = OptionsPanelVM.Instance;
        private static readonly ConnectionDetailsVM _detailsVM = ConnectionDetailsVM.Instance;
        private static readonly MBNetworksVM _mbNetworksVM = MBNetworksVM.Instance;

        public static readonly RelayCommand ManageMobileBroadband = new RelayCommand(ManageMobileBroadband_Executed, ManageMobileBroadband_CanExecute);
        public static readonly RelayCommand ManageWifi = new RelayCommand(ManageWifi_Executed, ManageWifi_CanExecute);
        public static readonly RelayCommand RefreshNetworks = new RelayCommand(RefreshNetworks_Executed, IsRunning);
        public static readonly RelayCommand ShowDial = new RelayCommand(ShowDial_Executed, ShowDial_CanExecute);
        public static readonly RelayCommand ShowDSL = new RelayCommand(ShowDSL_Executed, ShowDSL_CanExecute);
        public static readonly RelayCommand ShowNetworks = new RelayCommand(ShowNetworks_Executed, IsRunning);
        /// <summary>
        /// Reuses the main view model's own command object, so its enablement is whatever that
        /// command defines.
        /// </summary>
        public static readonly RelayCommand ShowOptions = _mainVM.ShowOptionsCommand;
        public static readonly RelayCommand TurnMBRadioOn = new RelayCommand(TurnMBRadioOn_Executed, TurnMBRadioOn_CanExecute);
        public static readonly RelayCommand SetBearerType = new RelayCommand(SetBearerType_Executed, SetBearerType_CanExecute);

        /// <summary>
        /// The parameter is ignored; the null-conditional access covers the cases where there is no
        /// application object or no main window yet.
        /// </summary>
        private static bool IsRunning(object param = null)
        {
            var mainWindow = App.Current?.MainWindow;
            return mainWindow != null && _mainVM.SystemMode == EnumMobilityServiceMode.Running;
        }

        private static bool ManageMobileBroadband_CanExecute(object param = null)
        {
            // Enabled only while the user may change the setting and it is still off, so after it
            // runs and sets the flag, this check returns false.
            return IsRunning(param) && _optionsVM.AllowModifyMobileDataManagement && !_optionsVM.IsMobileDataManagementEnabled;
        }
        private static void ManageMobileBroadband_Executed(object param = null)
        {
            _log.Info("Executing Manage Mobile Broadband...");
            _optionsVM.IsMobileDataManagementEnabled = true;
            Refresh();
        }
        private static bool ManageWifi_CanExecute(object param = null)
        {
            return IsRunning(param) && _optionsVM.AllowModifyWiFiManagement && !_optionsVM.IsWiFiManagementEnabled;
        }
        private static void ManageWifi_Executed(object param = null)
        {
            _log.Info("Executing Manage Wifi...");
            _optionsVM.IsWiFiManagementEnabled = true;
            Refresh();
        }
        private static void RefreshNetworks_Executed(object param = null)
        {
            _log.Info("Executing RefreshNetworks...");
            // Raises the same event as ShowNetworks, but additionally refreshes network status
            // afterwards.
            App.Current.MainWindow.RaiseShowFullNetworksEvent();
            Refresh();
        }
        private static void Refresh()
        {
            // Shared by the manage, refresh and radio handlers, always passing false.
            _mainVM.RefreshNetworkStatus(false);
        }
        private static bool ShowDial_CanExecute(object param = null)
        {
            return IsRunning(param) && _optionsVM.IsDialSupported;
        }
        private static void ShowDial_Executed(object param = null)
        {
            _log.Info("Executing Show Dial...");
            App.Current.MainWindow.RaiseShowDialEvent();
            // Dial and DSL both update the connectivity prompt with true after raising their show
            // event.
            _detailsVM.UpdateConnectivityPrompt(true);
        }
        private static bool ShowDSL_CanExecute(object param = null)
        {
            // Also defers to the main view model's DSL connect command, so this prompt is disabled
            // whenever that command cannot run with the same parameter.
            return IsRunning(param) && _optionsVM.IsDSLSupported && _mainVM.DSLConnectCommand.CanExecute(param);
        }
        private static void ShowDSL_Executed(object param = null)
        {
            _log.Info("Executing Show DSL...");
            App.Current.MainWindow.RaiseShowDSLEvent();
            _detailsVM.UpdateConnectivityPrompt(true);
        }
        private static void ShowNetworks_Executed(object param = null)
        {
            _log.Info("Executing Show Networks...");
            App.Current.MainWindow.RaiseShowFullNetworksEvent();
        }
        private static bool TurnMBRadioOn_CanExecute(object param = null)
        {
            // Offered only while flight mode is on.
            return IsRunning(param) && _mainVM.IsFlightModeOn;
        }
        private static void TurnMBRadioOn_Executed(object param = null)
        {
            _log.Info("Turning MB radios on");
            // Queued at Send priority on App.MbDispatcher rather than run inline, so this method
            // returns before the radio calls happen.
            App.MbDispatcher.BeginInvoke(DispatcherPriority.Send, new Action(TurnMBRadioOn_Handler));
        }
        private static void TurnMBRadioOn_Handler()
        {
            // Sets the hardware radio of the active mobile data device, then the software radio,
            // and only then refreshes, so the refresh follows both changes.
            SdkCache.Device.SetRadioStatus((CDeviceInfo)SIMStateHelper.GetActiveMDDevice(), EnumRadioState.On);
            SdkCache.MobileData.SetSoftwareRadioStatus(EnumRadioState.On);
            Refresh();
        }
        private static bool SetBearerType_CanExecute(object param)
        {
            var result = false;
            // Any other parameter type, including null, leaves the result false.
            if (param is EnumBearerType)
            {
                var bt = (EnumBearerType)param;
                // Example: with BearerTypes holding two types and the second one selected, only
                // the first enables the command; BearerTypes is checked for null before Contains
                // is called.
                result = !_mbNetworksVM.IsOperationInProgress
                    && _mbNetworksVM.IsBearerTypeEnabled
                    && _mbNetworksVM.BearerTypes != null
                    && _mbNetworksVM.BearerTypes.Contains(bt)
                    && _mbNetworksVM.SelectedBearerType != bt;
            }
            return result;
        }
        private static void SetBearerType_Executed(object param)
        {
            // The cast takes the parameter as the same EnumBearerType that
            // SetBearerType_CanExecute accepts.
            _mbNetworksVM.SelectedBearerType = (EnumBearerType)param;
        }
    }
}
