using System.Windows;
using System.Windows.Controls;
using iMobility.Util;
using thisApp = global::iMobility.App;
using Timer=System.Timers.Timer;
namespace iMobility.View
{
    using ViewModel;
    using WPFExtensions;
    /// <summary>
    /// MyAccount.xaml - Interaction logic for MyAccount
    /// </summary>
    internal partial class MyAccount : NotificationWindow
    {
         public MyAccount() 
        {
            this.InitializeComponent();

            // The page is built only when DataContext is assigned, because it needs the view
            // model.
            DataContextChanged += OnVMChanged;

            if (thisApp.HideWindowCompletely)
                Topmost = true;

            UIHelpers.SetForegroundWindow(this);
        }
        /// <summary>
        /// Throws if DataContext is something other than a MyAccountViewModel.
        /// </summary>
        private MyAccountViewModel VM { get { return (MyAccountViewModel)DataContext; } }
        private void OnVMChanged(object sender, DependencyPropertyChangedEventArgs e)
        {//the first time we assign the view model to the window, 
         //load the wizard's first page in the frame
            DataContextChanged -= OnVMChanged;
            MyAccountFrame.Navigate(new MyAccountPage { DataContext = VM });
        }
    }
}
