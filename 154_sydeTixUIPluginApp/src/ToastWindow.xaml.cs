/*
 * Defines a notification window that loads its markup, then sets the IconImage element to the
 * embedded IconInformation.png image.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using sydeTix.UIPluginApp.Util;
using sydeTix.Logger;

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

            IconImage.Source = UIHelpers.GetEmbeddedImage("IconInformation.png");
        }


    }
}
