/*
 * Defines a notification window that is constructed through NotificationWindow with true and then
 * loads its markup.
 */
using System.Windows;

using sydeTix.UIPluginApp.Util;
using sydeTix.Logger;

namespace sydeTix.UIPluginApp
{
    /// <summary>
    /// Interaction logic for MessageBoxEXWindow
    /// </summary>
    public partial class MessageBoxEXWindow : NotificationWindow
    {
        public MessageBoxEXWindow():base(true)
        {
            InitializeComponent();
        }
    }
}
