/*
 * Code-behind for a token passcode notification whose data context is a TokenAuthenticationVM.
 * When the bound text box's visibility changes, it moves focus to the first credential that is
 * still empty.
 */
using System.Windows;
using iMobility.ViewModel;
using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for GeneratePasscode.xaml
    /// </summary>
    internal partial class GeneratePasscode : NotificationToast
    {
        public GeneratePasscode()
        {
            InitializeComponent();
        }

        private TokenAuthenticationVM VM
        {
            get { return (TokenAuthenticationVM) this.DataContext; }
        }

        private void SetFocus(UIElement element)
        {
            element.Focus();
        }

        /// <summary>
        /// The username takes priority over the PIN; if both are filled, focus is left where it is.
        /// </summary>
        private void txtBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(VM.Username))
            {
                SetFocus(txtUsername);
            }
            else if (string.IsNullOrEmpty(VM.Pin))
            {
                SetFocus(nkbEnterPIN);
            }
        }
    }
}
