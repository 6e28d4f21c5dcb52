/*
 * Code-behind whose constructor only loads the window's markup components.
 */
namespace iMobility.View
{
    using System.Windows.Controls;

    internal partial class MBDiagnosticWindow
    {
        public MBDiagnosticWindow()
        {
            this.InitializeComponent();
        }
    }
}
