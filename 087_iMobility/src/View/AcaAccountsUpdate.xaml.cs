/*
 * WPF code-behind for a user control whose layout lives in its markup; the constructor only builds
 * that markup's visual tree.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for AcaAccountsUpdate.xaml
    /// </summary>
    internal partial class AcaAccountsUpdate : UserControl
    {
        public AcaAccountsUpdate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Casts DataContext on each read: an unset DataContext gives null, and one of another type
        /// throws.
        /// </summary>
        ViewModel.AcaEmailInputVM VM { get { return ((ViewModel.AcaEmailInputVM)DataContext); } }
    }
}
