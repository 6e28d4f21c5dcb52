/*
 * Shows a toast window whose frame navigates, once loaded, to a new MyAccountPage that shares the
 * toast's data context. The constructor builds the XAML content first, then hands the window to
 * UIHelpers.SetForegroundWindow.
 */
using System.Windows;
using System.Windows.Controls;

namespace iMobility.View
{
    using iMobility.WPFExtensions;

    /// <summary>
    /// Interaction logic for MyAccountNotificationToast.xaml
    /// </summary>
    internal partial class MyAccountNotificationToast : NotificationToast
    {
        public MyAccountNotificationToast()
        {
            InitializeComponent();

            iMobility.Util.UIHelpers.SetForegroundWindow(this);
        }

        private void NotificationToast_Loaded(object sender, RoutedEventArgs e)
        {
            var page = new MyAccountPage();
            page.DataContext = DataContext;
            MyAccountFrame.Navigate(page);
        }
    }
}
