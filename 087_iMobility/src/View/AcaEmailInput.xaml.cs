/*
 * Email entry control that, once loaded, hands its host window to the view model and focuses
 * whichever input field is showing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for AcaEmailInput.xaml
    /// </summary>
    internal partial class AcaEmailInput : UserControl
    {
        public AcaEmailInput()
        {
            InitializeComponent();
        }

        ViewModel.AcaEmailInputVM VM { get { return ((ViewModel.AcaEmailInputVM)DataContext); } }

        /// <summary>
        /// Runs on Loaded, when the control sits in a window, so GetWindow can find it.
        /// </summary>
        private void Control_Loaded(object sender, RoutedEventArgs e)
        {
            VM.AddWindowToClose(Window.GetWindow(this), true);
            ((fullEmailId.Visibility == Visibility.Visible) ? (UIElement)fullEmailId : (UIElement)username).Focus();
        }
    }
}
