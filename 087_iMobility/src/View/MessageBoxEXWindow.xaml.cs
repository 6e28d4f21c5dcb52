/*
 * Code-behind for a notification window that passes true to its base constructor, then loads its
 * markup.
 */
using System.Windows;
using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for MessageBoxEXWindow.xaml
    /// </summary>
    internal partial class MessageBoxEXWindow : NotificationWindow
    {
        public MessageBoxEXWindow()
            : base(true)
        {
            this.InitializeComponent();
        }
    }
}
