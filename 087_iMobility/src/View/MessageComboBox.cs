/*
 * Code-behind for the toast that lets the user pick one option from a list; it only loads its
 * markup, and MessageComboBoxVM sets itself as its DataContext.
 */
using System.Windows;
using iMobility.ViewModel;
using sydeTix.Logger;
using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for MessageCombobox.xaml
    /// </summary>
    internal partial class MessageComboBox : NotificationToast
    {
        public MessageComboBox()
        {
            InitializeComponent();
        }

        private MessageComboBoxVM VM
        {
            get { return (MessageComboBoxVM)this.DataContext; }
        }     
    }

   
}
