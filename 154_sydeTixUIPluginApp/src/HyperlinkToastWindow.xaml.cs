/*
 * Toast window that passes true to its base constructor and shows an embedded information icon.
 */
using System.Windows;

namespace sydeTix.UIPluginApp
{
    public partial class HyperlinkToastWindow
    {
        public HyperlinkToastWindow()
            :base(true)
        {
            InitializeComponent();
            IconImage.Source = Util.UIHelpers.GetEmbeddedImage("IconInformation.png");
        }
    }
}
