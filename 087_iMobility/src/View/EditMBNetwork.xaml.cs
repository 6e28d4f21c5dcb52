/*
 * Code-behind for a glass-styled window that only builds its XAML content; its data context is
 * expected to be an MBNetworkInfoVM.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using iMobility.ViewModel;
using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for EditMBNetwork.xaml
    /// </summary>
    partial class EditMBNetworkWindow : GlassWindow
    {
        #region Constructor

        public EditMBNetworkWindow()
            : base()
        {
            this.InitializeComponent();
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// A hard cast: a DataContext of another type throws, and an unset one gives null.
        /// </summary>
        private MBNetworkInfoVM VM
        {
            get { return (MBNetworkInfoVM)this.DataContext; }
        }

        #endregion Properties
    }
}
