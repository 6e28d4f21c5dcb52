/*
 * Handles UI requests from the presentation server inside the WPF app, such as message boxes,
 * toasts, credential prompts, cache invalidation and main-window actions. One private instance is
 * started from the UI thread through StartServerThread. The base class then calls the overrides,
 * running each one on the dispatcher that GetDispatcherForCommand picks for its command id. Most
 * handlers fetch App.Current.MainWindow and do nothing, returning false or null, when it is
 * absent. The static _topMostCount is shared by every MessageBoxEx call and keeps the main window
 * topmost while any topmost message box is still open.
 */
using sydeTix.Logger;
using sydeTix.PluginConstants;
using sydeTix.Presentation.Documents;
using sydeTix.Presentation.Server;
using iMobility.Util;
using iMobility.View;
using iMobility.ViewModel;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace iMobility
{
    /// <summary>
    /// Singleton adapter between the base PresentationServer's command callbacks and the app's
    /// windows, view models and helper caches.
    /// </summary>
    internal class MainWindowUIServer : PresentationServer
    {
        private static MainWindowUIServer _instance;
        /// <summary>
        /// Number of topmost message boxes open right now. The main window stays Topmost while this
        /// is above zero, so nested boxes don't drop it too early.
        /// </summary>
        private static int _topMostCount = 0;
        private static readonly IAppLog _log = new AppLog("`UIServer:", true);
        private static readonly MainWindowViewModel _viewModel = MainWindowViewModel.Instance;
        private static readonly object _lock = new object();
        private MainWindowUIServer()
        {
        }

        public static void StartServerThread()
        {
            // The singleton is created and started here only from the WPF UI thread.
            Logic.Assert(Thread.CurrentThread == Application.Current.Dispatcher.Thread, "Must be called on UI thread");
            // Created lazily on the first call and then reused, so a later start after
            // StopServerThread restarts the same instance.
            if (_instance == null)
            {
                _log.Info("Starting ServerThread...");
                _instance = new MainWindowUIServer();
            }

            _instance.Start();
        }

        public static void StopServerThread()
        {
            // _instance is kept after stopping, so StartServerThread can call Start on it again.
            if (_instance != null)
            {
                _log.Info("Stopping ServerThread...");
                _instance.Stop();
            }
        }

        protected override System.Windows.Threading.Dispatcher GetDispatcherForCommand(ServerCommandId id)
        {
            // Picks the dispatcher each command id runs on. The listed UI and cache commands use
            // this server's own Dispatcher, and credential prompts use the credentials view
            // model's dispatcher. Every other id gets null.
            switch (id)
            {
                case ServerCommandId.OnAppsChanged:
                case ServerCommandId.OnCblChanged:
                case ServerCommandId.OnConflictDetectorChanged:
                case ServerCommandId.OnEventActionsChanged:
                case ServerCommandId.ShowGenericWindow:
                case ServerCommandId.MessageBoxEx:
                case ServerCommandId.MessageToast:
                case ServerCommandId.ShowHelp:
                case ServerCommandId.ShowMainWindow:
                case ServerCommandId.ShowOptions:
                case ServerCommandId.ShutdownForUpdate:
                    return Dispatcher;
                case ServerCommandId.PromptCredentials:
                    return CredentialsVM.CredentialsDispatcher;
                default:
                    return null;

            }
        }

        protected override MessageBoxResult? MessageBoxEx(MessageBoxExArg arg)
        {
            MessageBoxResult? result = null;
            // The non-blocking toast route is used only for a plain toast: not topmost and without
            // a "don't show again" checkbox. Any other combination falls through to the modal
            // window below.
            if (!arg.Topmost && arg.Toast && !arg.ShowAgainCheck)
            {
                // It's safe to call the toast api directly because it is exactly the same as the messagebox api
                result = MessageBoxToast.ShowDialog(
                    arg.Message, arg.Title, arg.Buttons, arg.Icon, arg.DefaultResult, arg.Lifetime, arg.NoAutoReset);
            }
            else
            {
                // Show messagebox
                MainWindow win = App.Current.MainWindow;

                // With no main window the result stays null and arg.ShowAgainResult is left
                // unchanged.
                if (win != null)
                {
                    win.VerifyLoaded();

                    if (arg.Topmost)
                    {
                        // Example of two nested topmost boxes: the counter goes 0→1 (Topmost
                        // true), 1→2 (true), then back 2→1 (still true) and 1→0, and only then
                        // does Topmost become false.
                        win.Topmost = (++_topMostCount) > 0;
                    }

                    bool showAgainCheckValue;
                    result = MessageBoxToast.ShowDialogEX(
                        arg.Message, arg.Title, arg.Buttons, arg.Icon, arg.DefaultResult, arg.Lifetime, arg.NoAutoReset, arg.ShowAgainCheck, out showAgainCheckValue);
                    // Copied back into arg so the caller can read the checkbox outcome after the
                    // call returns.
                    arg.ShowAgainResult = showAgainCheckValue;

                    if (arg.Topmost)
                    {
                        win.Topmost = (--_topMostCount) > 0;
                    }
                }
            }
            return result;
        }

        protected override MessageBoxResult? MessageComboBox(MessageComboBoxArg arg)
        {
            MessageBoxResult? result = null;
            string selectedOption = null;
            // With null or empty options no dialog is shown, the result stays null and
            // SelectedOption is not changed.
            if (arg.Options != null && arg.Options.Count > 0)
            {
                // With no lifetime given, the combo box dialog defaults to 30 seconds.
                result = MessageComboBoxVM.ShowDialog(
                    arg.Message, arg.Title, arg.Options, arg.Lifetime ?? TimeSpan.FromSeconds(30), arg.NoAutoReset,
                    out selectedOption);
                arg.SelectedOption = selectedOption;
            }
            return result;
        }

        protected override void MessageToast(MessageToastArg options)
        {
            // A fire-and-forget toast with no buttons, so it gets only a Close button. An unset
            // lifetime defaults to 8 seconds, and the 0 passed as the default result is
            // MessageBoxResult.None.
            MessageBoxToast.Show(options.Message, options.Title,
                null, options.Icon, 0, options.Lifetime ?? TimeSpan.FromSeconds(8), options.NoAutoReset);
        }

        protected override void ShowInDetailsSection(ShowInDetailsSectionArg arg)
        {
            ConnectionDetailsVM.Instance.LogSessionDetails(arg.Message);
        }

        protected override void OnAppsChanged()
        {
            AppLaunchUtil.InvalidateCache();
        }

        protected override void OnCblChanged()
        {
            CBLHelper.InvalidateCache();
        }

        protected override void OnConflictDetectorChanged()
        {
            ConflictMonitoring.InvalidateCache();
        }

        protected override void OnEventActionsChanged()
        {
            _viewModel.InitEventActions();
        }

        protected override void OnVpnStateChanged()
        {
            VPNHelper.InvalidateCache();
        }
        //prompt dialogs such as portal logon or edit credentials
        protected override MessageBoxResult? PromptCredentials(AccountCredentials credentials)
        {
            MessageBoxResult? result = null;
            // The dialog is told that user action is required only for InternetCredentials
            // prompts.
            bool userActionRequired = (credentials.PromptType == EnumCredentialDialogType.InternetCredentials);
            EnumAuthAction action = CredentialsVM.Instance.ShowCredentialsDialog(
                credentials.AccountName, userActionRequired, false, credentials);

            // Cancel maps to Cancel and ProceedToConnect maps to OK. Any other action, including
            // ProceedToSave, leaves the result null.
            switch (action)
            {
                case EnumAuthAction.Cancel:
                    result = MessageBoxResult.Cancel;
                    break;
                case EnumAuthAction.ProceedToConnect:
                    result = MessageBoxResult.OK;
                    break;
                case EnumAuthAction.ProceedToSave:
                    // No return value, it will call ISAPI to save.
                    break;
            }

            return result;
        }

        protected override bool ShowDial()
        {
            bool result = false;
            MainWindow win = App.Current.MainWindow;
            if (win != null)
            {
                _viewModel.ShowDialWindow();
                result = true;
            }
            return result;
        }

        protected override bool? ShowGenericWindow(GenericWindowArg arg)
        {
            // Declared nullable but only ever returns true or false. It is false when there is no
            // main window, when either name is empty, or when the loaded type is not a WPF Page.
            bool? result = false;
            MainWindow win = App.Current.MainWindow;

            if (win != null)
            {
                win.VerifyLoaded();
                string pluginAsm = arg.AssemblyFilename;
                string typeName = arg.ClassName;
                if (!string.IsNullOrEmpty(pluginAsm) && !string.IsNullOrEmpty(typeName))
                {
                    var pluginInterop = new sydeTix.UIPluginApp.Util.sydeTixInterop();
                    // Loads the named type from the given assembly file. Any object that isn't a
                    // Page becomes null through the as-cast, and no window is shown.
                    Page page = pluginInterop.LoadType(pluginAsm, typeName) as Page;
                    if (page != null)
                    {
                        GenericWindow genericWin = new GenericWindow();
                        UIHelpers.SetWindowOwner(genericWin, win);
                        genericWin.DialogFrame.Navigate(page);
                        // Blocks until the modal generic window closes. The method returns true
                        // once it does.
                        genericWin.ShowDialog();
                        result = true;
                    }
                }
            }
            return result;
        }

        protected override bool ShowHelp()
        {
            bool result = false;
            MainWindow win = App.Current.MainWindow;
            if (win != null)
            {
                _viewModel.ShowHelpTopics(null);
                result = true;
            }
            return result;
        }

        protected override void ShowMainWindow()
        {
            MainWindowViewModel viewModel = MainWindowViewModel.Instance;
            if (viewModel != null)
            {
                viewModel.ShowMainWindow();
            }
        }

        protected override void HideMainWindow()
        {
            MainWindow win = App.Current.MainWindow;
            if (win != null)
            {
                win.Hide();
            }
        }

        protected override bool ShowOptions()
        {
            bool result = false;
            MainWindow win = App.Current.MainWindow;
            if (win != null)
            {
                _viewModel.ShowOptionsPanel(EnumOptionsExpander.Default, EnumOptionsPage.Blank);
                result = true;
            }
            return result;
        }

        protected override bool? ShutdownForUpdate()
        {
            bool noAccess = false;
            MainWindow win = App.Current.MainWindow;
            if (win != null)
            {
                // The main window's ShutdownForUpdate decides the result. With no main window the
                // method returns false.
                noAccess = win.ShutdownForUpdate();
            }
            return noAccess;
        }

        protected override void OnCloseApplication()
        {
            MainWindow win = App.Current.MainWindow;
            if (win != null)
            {
                win.CloseApplication();
            }
        }
    }
}
