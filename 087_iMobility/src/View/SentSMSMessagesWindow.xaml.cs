/*
 * Window that binds to its own SentSMSMessages property by using itself as the data context.
 */
using System.Windows;
using System.Windows.Controls;
using iMobility.Model;
using iMobility.Resources;
using iMobility.ViewModel;
using iMobility.WPFExtensions;


namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for SentSmsMessages.xaml
    /// </summary>
    internal partial class SentSMSMessagesWindow : GlassWindow
    {
        public SentSMSMessagesWindow()
        {
            this.InitializeComponent();
            this.DataContext = this;
        }

        /// <summary>
        /// A plain auto-property that raises no change notification of its own when assigned.
        /// </summary>
        public SMSMessages SentSMSMessages { get; set; }
    }
}
