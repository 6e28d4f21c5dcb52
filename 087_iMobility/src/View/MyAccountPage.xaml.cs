using System.Windows;
using System.Windows.Controls;
using iMobility.Util;
using thisApp = global::iMobility.App;

namespace iMobility.View
{
    using ViewModel;

    /// <summary>
    /// MyAccountPage.xaml - Interaction logic for MyAccountPage
    /// </summary>
    internal partial class MyAccountPage : Page
    {
         public MyAccountPage()
        {
            this.InitializeComponent();
            // The inner options page is created only once a view model exists to pass down to it.
            DataContextChanged += OnVMChanged;
        }
        private MyAccountViewModel VM { get { return (MyAccountViewModel)DataContext; } }
        private void OnVMChanged(object sender, DependencyPropertyChangedEventArgs e)
        {//the first time we assign the view model to the page, load the wizard's first page in the frame
            // Handles only the first assignment, so later DataContext changes do not navigate
            // again.
            DataContextChanged -= OnVMChanged;
            MyAccountPageFrame.Navigate(new OptionsMyAccount { DataContext = VM });
        }

        /// <summary>
        /// Binds the count down panel to the hosting window
        /// </summary>
        private void Countdown_Loaded(object sender, RoutedEventArgs e)
        {
            // Binds the panel to the hosting window so it can show that window's Countdown and
            // IsAutoClose, not the view model's. This is null if the page is not inside a window.
            CountDownPanel.DataContext = Window.GetWindow(this);
        }
    }
}
