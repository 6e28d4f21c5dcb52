/*
 * Serves the presentation server's UI requests inside the WPF client: modal message boxes,
 * reusable toast windows, a progress window, credential prompts, dynamically loaded pages and
 * application shutdown. Every request first stops the main window's close timer and then builds or
 * updates a window. The toast, hyperlink toast and progress windows are kept in fields while open
 * and cleared by their Closed handlers, so repeated calls update the same window instead of
 * stacking new ones. Fonts come from the main window's resources with fixed fallbacks, and icons
 * come from the shared embedded-image cache. OnDispose tears things down in a fixed order: timer,
 * open windows, main window, server thread, application.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using sydeTix.Logger;
using sydeTix.Presentation.Documents;
using sydeTix.Presentation.Server;
using sydeTix.UIPluginApp.Util;
using sydeTix.PluginConstants;
using sydeTix.UIPluginApp.ViewModel;

namespace sydeTix.UIPluginApp
{
    /// <summary>
    /// Holds the main window for the server's lifetime; every UI request calls its StopCloseTimer,
    /// and OnDispose disposes it.
    /// </summary>
    internal class UIPresentationServer : PresentationServer
    {
        public UIPresentationServer(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;
        }

        /// <summary>
        /// Every command id is routed to the same inherited Dispatcher, so all UI requests run on
        /// that one dispatcher thread.
        /// </summary>
        protected override Dispatcher GetDispatcherForCommand(ServerCommandId id)
        {
            return Dispatcher;
        }

        /// <summary>
        /// Shows a modal message box and returns the result read from the window after it closes;
        /// the call blocks in ShowDialog until then.
        /// </summary>
        protected override MessageBoxResult? MessageBoxEx(MessageBoxExArg arg)
        {
            _mainWindow.StopCloseTimer();
            _log.Info(FormatCall("MessageBoxEX.ShowDialog", arg.Message, arg.Title, arg.Buttons, arg.Icon, arg.DefaultResult, arg.Lifetime, arg.NoAutoReset));
            var win = new MessageBoxEXWindow();

            // Icon
            win.IconImage.Source = GetIconImage(arg.Icon);

            // Buttons
            switch (arg.Buttons)
            {
            // A single OK button is always the default, whatever DefaultResult says.
            case MessageBoxButton.OK:
                win.ButtonOK.Visibility = Visibility.Visible;
                win.ButtonOK.IsDefault = true;
                break;

            case MessageBoxButton.OKCancel:
                win.ButtonOK.Visibility = Visibility.Visible;
                win.ButtonCancel.Visibility = Visibility.Visible;
                // OK is the default unless DefaultResult is exactly Cancel; for example,
                // DefaultResult Yes still leaves OK as the default.
                if (arg.DefaultResult == MessageBoxResult.Cancel)
                {
                    win.ButtonCancel.IsDefault = true;
                }
                else
                {
                    win.ButtonOK.IsDefault = true;
                }
                break;

            case MessageBoxButton.YesNo:
                win.ButtonYes.Visibility = Visibility.Visible;
                win.ButtonNo.Visibility = Visibility.Visible;
                if (arg.DefaultResult == MessageBoxResult.No)
                {
                    win.ButtonNo.IsDefault = true;
                }
                else
                {
                    win.ButtonYes.IsDefault = true;
                }
                break;

            case MessageBoxButton.YesNoCancel:
                win.ButtonYes.Visibility = Visibility.Visible;
                win.ButtonNo.Visibility = Visibility.Visible;
                win.ButtonCancel.Visibility = Visibility.Visible;
                // Cancel and No select their own buttons; any other DefaultResult, including OK or
                // None, makes Yes the default.
                switch (arg.DefaultResult)
                {
                case MessageBoxResult.Cancel:
                    win.ButtonCancel.IsDefault = true;
                    break;

                case MessageBoxResult.No:
                    win.ButtonNo.IsDefault = true;
                    break;

                default:
                    win.ButtonYes.IsDefault = true;
                    break;
                }
                break;
            }

            // Do not show agin checkbox
            if (arg.ShowAgainCheck)
            {
                win.DontShowAgainCheckPanel.Visibility = Visibility.Visible;
            }

            // Set attributes...
            win.Title = arg.Title ?? "";
            // Sizes under 8 count as unusable: a resource of 6 becomes 12, while 14 stays 14.
            var fontSize = (double)_mainWindow.TryFindResource("LargeFontSize");
            // Falls back to Segoe UI when the ClientUIFont resource is not found.
            var fontFamily = (FontFamily)_mainWindow.TryFindResource("ClientUIFont") ?? new FontFamily("Segoe UI");
            if (fontSize < 8)
            {
                fontSize = 12;
            }
            // Unlike the hyperlink toast, no link callback is handed to the converter here.
            var flowDoc = FDocHelpers.ConvertMessageToFlowDocument(arg.Message, fontSize, fontFamily, null);
            win.Message.Document = flowDoc;
            win.Topmost = arg.Topmost;
            win.NoAutoReset = arg.NoAutoReset;
            win.Activate();
            win.Lifetime = arg.Lifetime ?? TimeSpan.Zero;
            win.ShowDialog();

            // Logged after the dialog has closed, so the result is the one the user chose.
            _log.Info("MessageBoxEX.ShowDialog: Title='{0}' Result='{1}'", arg.Title, win.Result);
            if (arg.ShowAgainCheck)
            {
                // inverse logic;  check box "Do not show this message again", result should reverse "Do show this message again"
                arg.ShowAgainResult = !win.DontShowAgainCheckbox.IsChecked.Value;
            }
            return win.Result;
        }

        #region Implementation

        /// <summary>
        /// Each kind of toast goes to its own window and field, so a plain toast and a hyperlink
        /// toast can be on screen together.
        /// </summary>
        protected override void MessageToast(MessageToastArg arg)
        {
            // If the FlowDocument contains links (as detected by the FDocHelper), but NOT NECESSARILY converted into <Hyperlink> objs,
            //   then use the HyperLink toast window.
            if (FDocHelpers.MessageContainsLinks(arg.Message))
            {
                MessageToastHyperlink(arg);
            }
            // Otherwise, the plain (non-HyperLink) toast window.
            else
            {
                MessageToastNoHyperlink(arg);
            }
        }

        protected void MessageToastNoHyperlink(MessageToastArg arg)
        {
            _mainWindow.StopCloseTimer();
            // create marks a first show: only then are Lifetime set and Show called; a reused
            // window just gets new content and a restarted timer, so a Lifetime in a later call is
            // not applied.
            var create = false;
            if (_toastWindow == null)
            {
                _toastWindow = new ToastWindow();
                // Clearing the field on close lets the next toast build a fresh window.
                _toastWindow.Closed += (sender, e) => { _toastWindow = null; };
                create = true;
            }

            // Title and icon
            _toastWindow.IconImage.Source = GetIconImage(arg.Icon);
            // A null or empty title falls back to the application's assembly title.
            _toastWindow.Title = !string.IsNullOrEmpty(arg.Title) ? arg.Title : App.AssemblyTitle;

            // Body
            _toastWindow.Message.Text = arg.Message ?? string.Empty;

            if (create)
            {
                _toastWindow.Focus();
                // Defaults to 8 seconds when no lifetime is given.
                _toastWindow.Lifetime = arg.Lifetime ?? TimeSpan.FromSeconds(8);
                _toastWindow.Show();
            }

            // Runs on every call, so each new toast restarts the countdown of a window already on
            // screen.
            _toastWindow.RestartAutoCloseTimer();
            UIHelpers.SetForegroundWindow(_toastWindow);
        }

        /// <summary>
        /// Uses the same reuse pattern as the plain toast, but the body is a FlowDocument whose
        /// links call HyperlinkToastCallback.
        /// </summary>
        protected void MessageToastHyperlink(MessageToastArg arg)
        {
            _mainWindow.StopCloseTimer();
            var create = false;
            if (_hyperlinkToastWindow == null)
            {
                _hyperlinkToastWindow = new HyperlinkToastWindow();
                _hyperlinkToastWindow.Closed += (sender, e) => { _hyperlinkToastWindow = null; };
                create = true;
            }

            // Title and icon
            _hyperlinkToastWindow.IconImage.Source = GetIconImage(arg.Icon);
            _hyperlinkToastWindow.Title = !string.IsNullOrEmpty(arg.Title) ? arg.Title : App.AssemblyTitle;

            // Body
            var fontFamily = (FontFamily)_mainWindow.TryFindResource("ClientUIFont") ?? new FontFamily("Segoe UI");
            var fontSize = (double)_mainWindow.TryFindResource("LargeFontSize");
            if (fontSize < 8)
            {
                fontSize = 12;
            }
            // HyperlinkToastCallback is passed as the link callback, so clicking a link closes
            // this toast.
            var flowDoc = FDocHelpers.ConvertMessageToFlowDocument(arg.Message, fontSize, fontFamily, HyperlinkToastCallback);
            _hyperlinkToastWindow.Message.Document = flowDoc;

            if (create)
            {
                _hyperlinkToastWindow.Focus();
                _hyperlinkToastWindow.Lifetime = arg.Lifetime ?? TimeSpan.FromSeconds(8);
                _hyperlinkToastWindow.Show();
            }

            _hyperlinkToastWindow.RestartAutoCloseTimer();
            UIHelpers.SetForegroundWindow(_hyperlinkToastWindow);
        }

        /// <summary>
        /// Ignores the link uri and only closes the hyperlink toast if one is open; its Closed
        /// handler then clears the field.
        /// </summary>
        protected void HyperlinkToastCallback(Uri linkUri)
        {
            // We don't know the source of the event, just force closing this window.
            if (_hyperlinkToastWindow != null)
            {
                _hyperlinkToastWindow.Close();
            }
        }

        protected override void OnDispose()
        {
            // Need to stop the timer first to avoid call back on a disposed MainWindow
            _mainWindow.StopCloseTimer();

            // Try to close all bits & pieces away from main window
            _log.Info("Closing all open windows...");
            // Covers the main window and any dialogs, toasts or progress window still open.
            foreach (Window w in Application.Current.Windows)
            {
                w.Close();
            }

            // The main window is disposed only after the open windows are closed, and the server
            // thread is stopped before the application shuts down.
            _mainWindow.Dispose();

            _log.Info("Stopping server thread...");
            base.Stop();

            _log.Info("Shutting down the application...");
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Closing the application takes the full dispose path.
        /// </summary>
        protected override void OnCloseApplication()
        {
            OnDispose();
        }

        /// <summary>
        /// Loads a type by assembly file and class name and shows it as a modal dialog if it is a
        /// Page; returns false when the load yields anything else, true once the dialog closes, and
        /// never null.
        /// </summary>
        protected override bool? ShowGenericWindow(GenericWindowArg arg)
        {
            _mainWindow.StopCloseTimer();

            bool shown = false;

            var helper = new sydeTixInterop();
            var page = helper.LoadType(arg.AssemblyFilename, arg.ClassName) as System.Windows.Controls.Page;
            if (page != null)
            {
                var window = new GenericWindow();

                // Init the title
                if (!string.IsNullOrEmpty(page.Title))
                {
                    // Keeps the GenericWindow's own title when the page has none.
                    window.Title = page.Title;
                }

                window.DialogFrame.Navigate(page);
                window.ShowDialog();

                shown = true;
            }

            return shown;
        }

        /// <summary>
        /// Maps the credential dialog's action to a message-box result: Cancel to Cancel,
        /// ProceedToConnect to OK, and ProceedToSave or any other action to null.
        /// </summary>
        protected override MessageBoxResult? PromptCredentials(AccountCredentials credentials)
        {
            _mainWindow.StopCloseTimer();

            MessageBoxResult? dlgRes;

            var helper = new BusCredentialsDialogHelper(credentials.AccountName, credentials);
            var action = helper.ShowDialog();
            switch (action)
            {
            case EnumAuthAction.Cancel:
                dlgRes = MessageBoxResult.Cancel;
                break;

            case EnumAuthAction.ProceedToConnect:
                dlgRes = MessageBoxResult.OK;
                break;

            case EnumAuthAction.ProceedToSave:
            default:
                dlgRes = null;
                break;
            }

            return dlgRes;
        }

        protected override void MessageProgress(MessageProgressArg arg)
        {
            _mainWindow.StopCloseTimer();

            var create = false;
            if (_progressWindow == null)
            {
                // Done if IsIndeterminate, else it has to be a proper progress window
                if ((arg.IsIndeterminate == true) || (arg.Minimum != null && arg.Maximum != null))
                {
                    _progressWindow = new ProgressWindow();

                    // The OK button is shown only when the user may close the window.
                    _progressWindow.ButtonOK.Visibility = arg.AllowUserClose ? Visibility.Visible : Visibility.Collapsed;
                    if (arg.IsIndeterminate == true)
                    {
                        // Indeterminate mode hides the bar and shows the spinner; this choice is
                        // fixed for the window's life, and later calls cannot switch it.
                        _progressWindow.TheProgressBar.Visibility = Visibility.Hidden;
                        _progressWindow.TheSpinWait.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        _progressWindow.TheProgressBar.Visibility = Visibility.Visible;
                        _progressWindow.TheSpinWait.Visibility = Visibility.Hidden;
                    }
                    // Clears the field when the window closes, so the next call can create a new
                    // one.
                    _progressWindow.Closed += (sender, e) => { _progressWindow = null; };
                }
            }
            else if (arg.Close)
            {
                _log.Info("Closing the window");
                _progressWindow.Close();
            }

            if (_progressWindow != null)
            {
                // Init fields
                if (!string.IsNullOrEmpty(arg.Title))
                {
                    _progressWindow.Title = arg.Title;
                }
                if (!string.IsNullOrEmpty(arg.Message))
                {
                    _progressWindow.Message.Text = arg.Message;
                }

                // Range and position apply only in bar mode, and each is set only when given; for
                // example, Position 40 alone moves the bar and keeps the earlier bounds.
                if (_progressWindow.TheProgressBar.Visibility == Visibility.Visible)
                {
                    if (arg.Minimum != null)
                        _progressWindow.TheProgressBar.Minimum = arg.Minimum.Value;
                    if (arg.Maximum != null)
                        _progressWindow.TheProgressBar.Maximum = arg.Maximum.Value;
                    if (arg.Position != null)
                        _progressWindow.TheProgressBar.Value = arg.Position.Value;
                }

                // Final stages
                _progressWindow.Focus();
                // Show runs on every update, not only after creation.
                _progressWindow.Show();
            }
        }

        #endregion

        #region Helpers

        private static readonly IAppLog _log = new AppLog("`UIServer:", true);
        private readonly MainWindow _mainWindow;
        /// <summary>
        /// Each open window is held here until its Closed handler sets the field back to null.
        /// </summary>
        private ProgressWindow _progressWindow;
        private ToastWindow _toastWindow;
        private HyperlinkToastWindow _hyperlinkToastWindow;

        /// <summary>
        /// Error, Information, Question and Warning map to embedded PNGs, and enum aliases such as
        /// Hand or Exclamation share those values; None or any other value gives a null image.
        /// </summary>
        private static ImageSource GetIconImage(MessageBoxImage icon)
        {
            string name = null;
            switch (icon)
            {
            case MessageBoxImage.Error:
                name = "IconError.png";
                break;

            case MessageBoxImage.Information:
                name = "IconInformation.png";
                break;

            case MessageBoxImage.Question:
                name = "IconQuestion.png";
                break;

            case MessageBoxImage.Warning:
                name = "IconWarning.png";
                break;
            }
            return (name != null) ? UIHelpers.GetEmbeddedImage(name) : null;
        }

        /// <summary>
        /// Builds the log line for a message box; a null button is written as None and a null
        /// lifetime as Infinite.
        /// </summary>
        private static string FormatCall(string caller, string message, string title, MessageBoxButton? button,
                                         MessageBoxImage icon, MessageBoxResult defaultResult, TimeSpan? lifetime, bool noAutoReset)
        {
            return string.Format("{0}: Title='{1}' Message='{2}' " +
                                 "Button='{3}' Icon='{4}' DefaultResult='{5}' Lifetime='{6}' NoAutoReset='{7}'",
                                 caller, title, message,
                                 button.HasValue ? button.Value.ToString() : "None", icon, defaultResult,
                                 lifetime.HasValue ? lifetime.Value.ToString() : "Infinite", noAutoReset);
        }

        #endregion
    }
}
