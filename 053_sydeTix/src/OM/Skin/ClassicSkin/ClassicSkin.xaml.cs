/*
 * Code-behind for a WPF user control whose constructor builds the control from its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;
using sydeTix.OM1.Skin.Enterprise;

namespace sydeTix.OM.Skin.ClassicSkin
{
    /// <summary>
    /// Interaction logic for UserControl1.xaml
    /// </summary>
    public partial class UserControl1 :UserControl
    {
        public UserControl1()
        {
            // Creates the elements declared in the XAML.
            InitializeComponent();
        }
    }
}
