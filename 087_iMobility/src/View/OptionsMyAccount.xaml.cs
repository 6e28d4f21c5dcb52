/*
 * Code-behind for an account options page whose DataContext is a MyAccountViewModel holding
 * username, domain, password, PIN and passcode fields. On load it walks up the visual tree to
 * learn whether it sits inside an OptionsPanel, focuses the first field that still needs input,
 * and inside a panel hides the passcode. On closing, that same flag picks between running
 * CloseCommand and pushing the password boxes into their bindings before SaveCommand. Enter in a
 * text box moves focus; Enter in a password box either moves focus or starts a connection,
 * depending on the form type.
 */
using System;
using System.ServiceModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using iMobility.Util;
using iMobility.ViewModel;
using iMobility.WPFExtensions;
using sydeTix.Presentation.Data;
using System.Diagnostics.CodeAnalysis;

namespace iMobility.View
{
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "iMobility_ref")]
    partial class OptionsMyAccount : OptionsPage
    {
        /// <summary>
        /// Set only in Page_Loaded and read in Page_Closing; if the page closes before it has
        /// loaded, the flag is still false and closing takes the CloseCommand path.
        /// </summary>
        private bool _isOptionsPanelPage;

        public OptionsMyAccount()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cast throws if DataContext holds another type, and a null DataContext makes every VM
        /// member access below throw.
        /// </summary>
        private MyAccountViewModel VM
        {
            get { return (MyAccountViewModel)DataContext; }
        }

        private void SetFocus(UIElement element)
        {
            element.Focus();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Find out if in an OptionsPanel
            for (var parent = this as FrameworkElement; parent != null; parent = VisualTreeHelper.GetParent(parent) as FrameworkElement)
            {
                // The walk starts with the page itself and stops at the first ancestor that is not
                // a FrameworkElement or at the root.
                if (parent is OptionsPanel)
                {
                    _isOptionsPanelPage = true;
                    break;
                }
            }

            // Set focus on the first incomplete field
            if(string.IsNullOrEmpty(VM.Username) && VM.AllowEditUsername)
            {
                // The branch order sets the priority. For example, with a username filled in and
                // an empty domain while domains are disabled, focus falls through to the password
                // box if it is editable; otherwise no field gets focus.
                SetFocus(TB_OptionsAccount_Username);
            }
            else if (string.IsNullOrEmpty(VM.Domain) && VM.IsDomainEnabled)
            {
                SetFocus(CB_OptionsAccount_Domain);
            }
            else if (VM.AllowEditPassword)
            {
                SetFocus(pbPassword);
            }

            if (_isOptionsPanelPage)
            {
                // In an OptionsPanel, passcodes are not handled
                SPNL_Account_Passcode.Visibility = Visibility.Collapsed;
                // Called with null for the passcode box, matching what the closing path does for
                // all password boxes.
                PasswordBinding.SetBindingSource(pbPasscode, null);
            }
        }

        private void Page_Closing(object sender, RoutedEventArgs e)
        {
            // A cancelled page, or one shown outside an OptionsPanel, only runs CloseCommand and
            // saves nothing.
            if (Canceled || !_isOptionsPanelPage)
            {
                // We want to cancel the user name/password dialog & connection if requested closely
                // so that networking resources are released
                VM.CloseCommand.Execute(null);
            }
            else
            {
                // Make sure bindings catch up w/changed passwords
                PasswordBinding.SetBindingSource(pbPassword, null);
                PasswordBinding.SetBindingSource(pbPin, null);
                PasswordBinding.SetBindingSource(pbTokenPin, null);
                PasswordBinding.SetBindingSource(pbPasscode, null);

                // Saving runs only after all four password boxes have been passed to
                // SetBindingSource, so the view model sees their current contents.
                VM.SaveCommand.Execute(null);
            }
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Allows tab and enter keypress behavior
            if (e.Key == Key.Return)
            {
                BindingExpression binding = GetBindingExpression(TextBox.TextProperty);
                if (binding != null)
                {
                    binding.UpdateSource();
                }

                if (sender is TextBox)
                {
                    // Next follows tab order; marking the key handled stops Enter from routing
                    // further, for example to a default button.
                    TraversalRequest tReq = new TraversalRequest(FocusNavigationDirection.Next);
                    ((TextBox)sender).MoveFocus(tReq);
                }
                e.Handled = true;
            }
        }

        private void Password_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter is swallowed for every form type, including any not listed below, which
                // then get no action at all.
                e.Handled = true;

                switch (VM.FormType)
                {
                    // Account editing only advances focus; the connect and reconnect forms treat
                    // Enter as a submit.
                    case EnumAccountFormType.MYACCOUNT:
                        // Move to next text box
                        if (sender is PasswordBox)
                        {
                            TraversalRequest tReq = new TraversalRequest(FocusNavigationDirection.Next);
                            ((PasswordBox)sender).MoveFocus(tReq);
                        }
                        break;


                    case EnumAccountFormType.CONNECT_CREDENTIALS:
                    case EnumAccountFormType.VPNCONNECT_CREDENTIALS:
                        // Continue with connection
                        VM.Connect();
                        break;

                    case EnumAccountFormType.RECONNECT_CREDENTIALS:
                        // Continue with reconnection
                        VM.RepeatConnection();
                        break;
                }
            }
        }

        private void UserHelpURL_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string target = VM.ContactInfo.DisplayInfo.URL;

                // fix the URL if there is no fully qualified URL
                if (!target.StartsWith("www.") && !target.StartsWith("http"))
                {
                    target = "http://" + target;
                }
                // Any exception in this block, including a null ContactInfo or URL, is caught and
                // the click does nothing.
                Process.Start(target);
            }
            catch (Exception e2)
            {
                // eat the exception
                e2.Message.Trim();
            }
        }

        private void HelpEmail_Click(object sender, RoutedEventArgs e)
        {
            // Opens a mail popup addressed to the contact email, passing two empty strings for the
            // remaining arguments.
            MailAPI mailapi = new MailAPI();
            mailapi.AddRecipientTo(VM.ContactInfo.DisplayInfo.Email);
            mailapi.SendMailPopup(string.Empty, string.Empty);
        }
    }
}
