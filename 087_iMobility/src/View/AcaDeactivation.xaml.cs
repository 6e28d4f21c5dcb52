/*
 * WPF code-behind for a user control with no logic of its own; its content and bindings come from
 * the markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for AcaDeactivation.xaml
    /// </summary>
    internal partial class AcaDeactivation : UserControl
    {
        public AcaDeactivation()
        {
            // Builds the markup's elements; named parts are unset before this call.
            InitializeComponent();
        }
    }
}
