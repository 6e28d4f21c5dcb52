/*
 * Account and credentials form that picks the first field to focus when it loads and gives the
 * Enter key a meaning in each field. On load it focuses the first empty editable field, checking
 * username, then domain, then password. In text boxes Enter moves focus to the next control. In
 * the password box Enter moves on for the account form, runs the connect command for connect or
 * VPN credential forms, and runs the repeat-connect command for reconnect forms. Every decision
 * reads the view model cast from DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using sydeTix.UIPluginApp.ViewModel;

namespace sydeTix.UIPluginApp
{
    public partial class MyAccountWindow
    {
        public MyAccountWindow()
        {
            InitializeComponent();
            Loaded += MyAccountWindow_Loaded;
        }

        /// <summary>
        /// A direct cast, so a DataContext of another type throws InvalidCastException, and a null
        /// DataContext makes the handlers below throw on member access.
        /// </summary>
        MyAccountViewModel VM => (MyAccountViewModel)DataContext;

        void SetFocus(UIElement element)
        {
            element.Focus();
        }

        void MyAccountWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Example: if the username is empty but not editable and the domain is empty and
            // enabled, the domain combo box gets focus.
            if (string.IsNullOrEmpty(VM.Username) && VM.AllowEditUsername)
                SetFocus(TB_OptionsAccount_Username);
            else if (string.IsNullOrEmpty(VM.Domain) && VM.IsDomainEnabled)
                SetFocus(CB_OptionsAccount_Domain);
            else if (VM.AllowEditPassword)
                SetFocus(PB_OptionsAccount_Password);
        }

        void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var bindingExpr = GetBindingExpression(TextBox.TextProperty);
                bindingExpr?.UpdateSource();
                if (sender is TextBox textBox)
                {
                    var request = new TraversalRequest(FocusNavigationDirection.Next);
                    textBox.MoveFocus(request);
                }
                e.Handled = true;
            }
        }

        void Password_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marked handled before the switch, so Enter stops here even for a form type with
                // no case below.
                e.Handled = true;
                switch (VM.FormType)
                {
                    case EnumAccountFormType.MYACCOUNT:
                        if (sender is PasswordBox passwordBox)
                        {
                            var request = new TraversalRequest(FocusNavigationDirection.Next);
                            passwordBox.MoveFocus(request);
                        }
                        break;

                    case EnumAccountFormType.CONNECT_CREDENTIALS:
                    case EnumAccountFormType.VPNCONNECT_CREDENTIALS:
                        VM.ConnectCommand.Execute(null);
                        break;

                    case EnumAccountFormType.RECONNECT_CREDENTIALS:
                        VM.RepeatConnectCommand.Execute(null);
                        break;
                }
            }
        }
    }
}
