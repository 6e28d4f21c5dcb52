/*
 * Shows notifications as either in-app connection-status items or a modal message-box window, in
 * place of the standard WPF MessageBox. Show and ShowDialog both go through ShowHelper, which
 * keeps one ConnectionStatusVMItem per title and maps the requested buttons onto that item.
 * ShowDialog waits for the item's close callback by running a nested dispatcher frame.
 * ShowDialogEX instead builds a MessageBoxEXWindow owned by the main window and shows it modally,
 * with an optional "don't show again" checkbox. Every public entry logs its arguments through
 * FormatCall. The icon helpers resolve themed image resources and fall back to pack URIs.
 */
using sydeTix.Logger;
using sydeTix.Presentation.Documents;
using iMobility.Util;
using iMobility.View;
using iMobility.ViewModel;
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Windows.Threading;
using System.Windows.Documents;

namespace iMobility
{
    /// <summary>
    /// A non-blocking interface to the ConnectionStatus window. A simpler alternative
    /// to the .NET message-box which does not block your UI.
    /// </summary>
    public static class MessageBoxToast
    {
        /// <summary>
        /// Keyed by title (null stored as empty string), so a later toast with the same title
        /// updates the existing item instead of adding a new one. Entries are never removed in this
        /// class.
        /// </summary>
        private static readonly Dictionary<string, ConnectionStatusVMItem> _titleToItemMap = new Dictionary<String, ConnectionStatusVMItem>();
        private static readonly IAppLog _log = new AppLog("", true);

        /// <summary>
        /// Show a client notification (e.g. for download status events) as a toast.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="title"></param>
        /// <param name="button"></param>
        /// <param name="icon"></param>
        /// <param name="defaultResult"></param>
        /// <param name="lifetime"></param>
        /// <param name="noAutoReset"></param>
        public static void Show(string message, string title,
            MessageBoxButton? button = null,
            MessageBoxImage icon = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None,
            TimeSpan? lifetime = null,
            bool noAutoReset = false,
            Action<MessageBoxResult> onClose = null)
        {
            _log.Info(FormatCall("MessageBoxToast.Show", message, title, button, icon, defaultResult, lifetime, noAutoReset));
            // Runs ShowHelper on the calling thread and returns at once. The result reaches the
            // caller only through onClose, if one is given.
            ShowHelper(message, title, button, icon, defaultResult, lifetime, noAutoReset, onClose);
        }

        /// <summary>
        /// Show a client notification (e.g. for download status events) as a toast and block until the user closes the toast.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="title"></param>
        /// <param name="button"></param>
        /// <param name="icon"></param>
        /// <param name="defaultResult"></param>
        /// <param name="lifetime"></param>
        /// <param name="noAutoReset"></param>
        public static MessageBoxResult ShowDialog(string message, string title,
            MessageBoxButton? button = null,
            MessageBoxImage icon = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None,
            TimeSpan? lifetime = null,
            bool noAutoReset = false)
        {
            _log.Info(FormatCall("MessageBoxToast.ShowDialog", message, title, button, icon, defaultResult, lifetime, noAutoReset));
            // Starts as defaultResult, so that is the value returned if the close callback passes
            // it back unchanged.
            MessageBoxResult ret = defaultResult;
            DispatcherFrame popupFrame = new DispatcherFrame();
            Action<MessageBoxResult> onClose = (o) =>
            {
                ret = o;
                popupFrame.Continue = false;
            };

            // The item is built and shown later on the UI dispatcher. The closure's onClose ends
            // the nested frame below.
            App.UiDispatcher.BeginInvoke((Action)(() =>
            {
                ShowHelper(message, title, button, icon, defaultResult, lifetime, noAutoReset, onClose);
            }));

            // Pumps the calling thread's dispatcher messages until onClose sets Continue to false.
            // This is what makes the method block without freezing the UI.
            Dispatcher.PushFrame(popupFrame);
            _log.Info("MessageBoxToast.ShowDialog: Title='{0}' Result='{1}'", title, ret);

            return ret;
        }

        /// <summary>
        /// Show a message box with 'dont ask me again' checkbox and block until the user closes the dialog.
        /// Return false if the user checked 'dont ask me again' and close the box.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="title"></param>
        /// <param name="button"></param>
        /// <param name="icon"></param>
        /// <param name="defaultResult"></param>
        /// <param name="lifetime"></param>
        /// <param name="noAutoReset"></param>
        /// <param name="showAgainCheck">Whether to show 'dont ask me again' checkbox</param>
        public static MessageBoxResult ShowDialogEX(string message, string title, 
            MessageBoxButton? button = null, 
            MessageBoxImage icon = MessageBoxImage.None, 
            MessageBoxResult defaultResult = MessageBoxResult.None, 
            TimeSpan? lifetime = null, 
            bool noAutoReset = false,
            bool showAgainCheck = false)
        {
            bool showAgainResult;
            // The checkbox outcome is discarded. Callers that need it use the overload with the
            // out parameter.
            return ShowDialogEX(message, title, button, icon, defaultResult, lifetime, noAutoReset, showAgainCheck,
                out showAgainResult);            
        }

        public static MessageBoxResult ShowDialogEX(string message, string title, 
            MessageBoxButton? button , 
            MessageBoxImage icon, 
            MessageBoxResult defaultResult, 
            TimeSpan? lifetime, 
            bool noAutoReset,
            bool showAgainCheck,
            out bool showAgainResult)
        {
            _log.Info(FormatCall("MessageBoxToast.ShowDialogEX", message, title, button, icon, defaultResult, lifetime, noAutoReset));

            // The window copies the main window's Topmost, so the topmost counter in the UI server
            // carries over to this dialog.
            Window owner = Application.Current.MainWindow;
            MessageBoxEXWindow window = new MessageBoxEXWindow() { Owner = owner, Topmost = owner.Topmost };

            ImageSource iconSource = GetToastIconImage(icon);
            // Only MessageBoxImage.None has no matching case in GetToastIconImage. It yields null,
            // and the icon panel is collapsed.
            if (iconSource == null)
            {
                window.ImageStackPanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                window.IconImage.Source = iconSource;
            }

            // Show only the buttons that belong to the requested button set
            if (button.HasValue)
            {
                // Shows the buttons for the chosen set. IsDefault is set only when defaultResult
                // is one of that set's results, so for example OK with a default of Yes marks no
                // button as default. A null button makes no button visible here.
                switch (button.Value)
                {
                    case MessageBoxButton.OK:
                        window.ButtonOK.Visibility = Visibility.Visible;
                        if (defaultResult == MessageBoxResult.OK)
                        {
                            window.ButtonOK.IsDefault = true;
                        }
                        break;
                    case MessageBoxButton.OKCancel:
                        window.ButtonOK.Visibility = Visibility.Visible;
                        window.ButtonCancel.Visibility = Visibility.Visible;
                        if (defaultResult == MessageBoxResult.OK)
                        {
                            window.ButtonOK.IsDefault = true;
                        }
                        else if (defaultResult == MessageBoxResult.Cancel)
                        {
                            window.ButtonCancel.IsDefault = true;
                        }
                        break;
                    case MessageBoxButton.YesNo:
                        window.ButtonYes.Visibility = Visibility.Visible;
                        window.ButtonNo.Visibility = Visibility.Visible;
                        if (defaultResult == MessageBoxResult.Yes)
                        {
                            window.ButtonYes.IsDefault = true;
                        }
                        else if (defaultResult == MessageBoxResult.No)
                        {
                            window.ButtonNo.IsDefault = true;
                        }
                        break;
                    case MessageBoxButton.YesNoCancel:
                        window.ButtonYes.Visibility = Visibility.Visible;
                        window.ButtonNo.Visibility = Visibility.Visible;
                        window.ButtonCancel.Visibility = Visibility.Visible;
                        if (defaultResult == MessageBoxResult.Yes)
                        {
                            window.ButtonYes.IsDefault = true;
                        }
                        else if (defaultResult == MessageBoxResult.No)
                        {
                            window.ButtonNo.IsDefault = true;
                        }
                        else if (defaultResult == MessageBoxResult.Cancel)
                        {
                            window.ButtonCancel.IsDefault = true;
                        }
                        break;
                }
            }

            // When set, the checkbox panel is made visible. It is read back after the dialog
            // closes.
            if (showAgainCheck)
            {
                window.DontShowAgainCheckPanel.Visibility = Visibility.Visible;
            }

            double messageFontSize = (double)window.TryFindResource("LargeFontSize");
            FontFamily fontFamily = (FontFamily)(window.TryFindResource("ClientUIFont") ?? new FontFamily("Segoe UI"));
            // A size below 8 from the resource is replaced with 12. For example, 6 becomes 12,
            // while 8 is kept.
            if (messageFontSize < 8)
            {
                // Just to make sure that a really small font size isn't ever specified (OS issue).
                messageFontSize = 12;
            }
            // Do not allow hyperlink in message for presentation server toast
            FlowDocument toastMessage = FDocHelpers.ConvertMessageToFlowDocument(message, messageFontSize, fontFamily, null);
            window.Message.Document = toastMessage;
            window.TitleText.Text = title;

            window.NoAutoReset = noAutoReset;
            // With no lifetime given, a box with buttons gets TimeSpan.Zero and a box without
            // buttons gets 5 seconds. The same rule is used in ShowHelper.
            window.Lifetime = lifetime ?? (button != null ? TimeSpan.Zero : TimeSpan.FromSeconds(5));

            UIHelpers.SetForegroundWindow(window);
            // Blocks here until the window closes. Result and the checkbox are read only
            // afterwards.
            window.ShowDialog();

            _log.Info("MessageBoxToast.ShowDialogEX: Title='{0}' Result='{1}'", title, window.Result);

            // True means the checkbox was shown and left unchecked. False means it was checked, or
            // it was never shown.
            showAgainResult = showAgainCheck ? (!window.DontShowAgainCheckbox.IsChecked.Value) : false;
            return window.Result;            
        }

        private static string FormatCall(string caller,
            string message, string title,
            MessageBoxButton? button = null,
            MessageBoxImage icon = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None,
            TimeSpan? lifetime = null,
            bool noAutoReset = false)
        {
            // A null button is logged as None and a null lifetime as Infinite. These are log text
            // only; the real defaults are applied elsewhere.
            return String.Format("{0}: Title='{1}' Message='{2}' Button='{3}' Icon='{4}' DefaultResult='{5}' Lifetime='{6}' NoAutoReset='{7}'",
                                 caller, title, message, button.HasValue ? button.Value.ToString() : "None", icon, defaultResult, lifetime.HasValue ? lifetime.Value.ToString() : "Infinite", noAutoReset);
        }

        private static void ShowHelper(string message, string title,
            MessageBoxButton? button = null,
            MessageBoxImage icon = MessageBoxImage.None,
            MessageBoxResult defaultResult = MessageBoxResult.None,
            TimeSpan? lifetime = null,
            bool noAutoReset = false,
            Action<MessageBoxResult> onClose = null)
        {
            title = title ?? String.Empty;
            ConnectionStatusVMItem item;
            // An existing item for this title is reused, and its message, icon, lifetime and
            // buttons are overwritten below.
            if (!_titleToItemMap.TryGetValue(title, out item))
            {
                item = new ConnectionStatusVMItem() { ConnectionStatusTitle = title };
                _titleToItemMap[title] = item;
            }
            item.ConnectionStatusMessage = message;
            item.IsProgressBarEnabled = false;
            item.ConnectionStatusIcon = icon;
            // Example: Show with buttons OK and no lifetime gets TimeSpan.Zero, while a plain
            // toast with no buttons gets 5 seconds.
            item.Lifetime = lifetime ?? (button != null ? TimeSpan.Zero : TimeSpan.FromSeconds(5));
            if (onClose != null)
            {
                // The click handler turns the connection-status button into a MessageBoxResult
                // before handing it to onClose.
                item.OnClick = delegate(object sender, ConnectionStatusEventArgs e)
                {
                    MessageBoxResult result = defaultResult;
                    // Closes that aren't user clicks, and clicks on a button not in the switch
                    // such as Close, keep defaultResult.
                    if (e.IsUserClick)
                    {
                        switch (e.Button)
                        {
                            case ConnectionStatusButton.OK:
                                result = MessageBoxResult.OK;
                                break;
                            case ConnectionStatusButton.Yes:
                                result = MessageBoxResult.Yes;
                                break;
                            case ConnectionStatusButton.No:
                                result = MessageBoxResult.No;
                                break;
                            case ConnectionStatusButton.Cancel:
                                result = MessageBoxResult.Cancel;
                                break;
                        }
                    }
                    onClose(result);
                };
            }

            // The MessageBoxButton set becomes combined ConnectionStatusButton flags. For example,
            // YesNoCancel enables Yes, No and Cancel together.
            if (button != null)
            {
                switch (button.Value)
                {
                    case MessageBoxButton.OK:
                        item.ButtonsEnabled = ConnectionStatusButton.OK;
                        break;
                    case MessageBoxButton.OKCancel:
                        item.ButtonsEnabled = ConnectionStatusButton.OK | ConnectionStatusButton.Cancel;
                        break;
                    case MessageBoxButton.YesNo:
                        item.ButtonsEnabled = ConnectionStatusButton.Yes | ConnectionStatusButton.No;
                        break;
                    case MessageBoxButton.YesNoCancel:
                        item.ButtonsEnabled = ConnectionStatusButton.Cancel | ConnectionStatusButton.Yes | ConnectionStatusButton.No;
                        break;
                    default:
                        item.ButtonsEnabled = ConnectionStatusButton.Close;
                        break;
                }
            }
            else
            {
                // With no button set requested, the item offers only a Close button.
                item.ButtonsEnabled = ConnectionStatusButton.Close;
            }

            // The item is shown after all its fields are set, so it appears with the final
            // message, icon, lifetime and buttons.
            item.Show();
        }

        private static ImageSource GetToastIconImage(MessageBoxImage icon)
        {
            ImageSource iconImage = null;

            // Hand, Asterisk, Question and Exclamation also cover their WPF aliases Error/Stop,
            // Information and Warning. Only None falls through and returns null.
            switch (icon)
            {
                case MessageBoxImage.Hand:
                    iconImage = GetImageSource("ICONToastErrorImage", "pack://application:,,,/iMobilityResources;Component/Images/ICON_toastererror_light.png");
                    break;

                case MessageBoxImage.Asterisk:
                    iconImage = GetImageSource("ICONToastInformationImage", "pack://application:,,,/iMobilityResources;Component/Images/ICON_info.png");
                    break;

                case MessageBoxImage.Question:
                    iconImage = GetImageSource("ICONToastQuestionMarkImage", "pack://application:,,,/iMobilityResources;Component/Images/ICON_toasterquestionmark_light.png");
                    break;

                case MessageBoxImage.Exclamation:
                    iconImage = GetImageSource("ICON_toasterwarning", "pack://application:,,,/iMobilityResources;Component/Images/ICON_toasterwarning.png");
                    break;

            }

            return iconImage;
        }
        private static ImageSource GetImageSource(string resourceName, string fallbackResourceUri)
        {
            // Uses the application resource with this key when it resolves to an ImageSource.
            // Otherwise it loads the bitmap from the fallback pack URI.
            return Application.Current.TryFindResource(resourceName) as ImageSource ?? new System.Windows.Media.Imaging.BitmapImage(new Uri(fallbackResourceUri));
        }
    }
}
