using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using sydeTix.UIPluginApp.Util;
using sydeTix.UIPluginApp.Controllers;
using sydeTix.Logger;
using Res = sydeTix.UIPluginApp.Properties.Resources;

namespace sydeTix.UIPluginApp
{
    /// <summary>
    /// Interaction logic for ToastWindow
    /// </summary>
    public partial class ToastWindow : NotificationWindow
    {
        public ToastWindow()
        {
            InitializeComponent();

            // Set after InitializeComponent because IconImage only exists once the XAML has
            // loaded.
            IconImage.Source = UIHelpers.GetEmbeddedImage("IconInformation.png");
        }


    }
}
