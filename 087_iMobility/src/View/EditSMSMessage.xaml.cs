using System.Windows;
using iMobility.Util;
using iMobility.WPFExtensions;
using iMobility.ViewModel;
using System.Windows.Controls;


namespace iMobility.View
{
	/// <summary>
	/// Interaction logic for EditSMSMessage.xaml
	/// </summary>
	internal partial class EditSMSMessage : GlassWindow
	{
        #region Constructor
        /// <summary>
        /// The viewmodel must be non-null, since its ParentWindow and commands are read here.
        /// </summary>
        public EditSMSMessage(SendSMSMessageVM vm)
		{
            // Set DataContext to the incoming viewmodel before parsing the XAML
            this.DataContext = vm;
            this.Owner = vm.ParentWindow;
            
            // The commands are put into Resources after parsing; the buttons use DynamicResource,
            // so they pick up these entries once they are added.
            this.InitializeComponent();

            this.Resources["SendCommand"] = vm.SendCommand;
            this.Resources["CancelCommand"] = vm.CancelCommand;

        }
        #endregion Constructor
	}
}
