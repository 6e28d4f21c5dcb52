/*
 * Code-behind for a view whose VM property casts its DataContext to UserConsentVM, so any other
 * type throws.
 */
namespace iMobility.View
{
    using System.Windows;
    using ViewModel;

    // Interaction logic for AskUserConsent.xaml
    internal partial class AskUserConsent
    {
        public AskUserConsent()
        {
            this.InitializeComponent();
        }

        UserConsentVM VM
        {
            get { return (UserConsentVM) this.DataContext; }
        }
    }
}
