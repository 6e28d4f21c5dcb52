using System.Windows;
using System.Windows.Controls;

using iMobility.ViewModel;
using iMobility.Resources;

namespace iMobility.View
{
/// <remarks>
/// The interaction logic for AcaSucceeded.xaml
/// </remarks>
internal partial class AcaSucceeded : UserControl
{
    /// <summary>
    /// The control sits in a window that GotIt_Click closes before the main window is shown again.
    /// </summary>
    public AcaSucceeded()
        {
            InitializeComponent();
        }

    // Executes when the user clicks the Got It Button.
    void GotIt_Click(object sender, RoutedEventArgs e)
    {
        // close this window
        Window.GetWindow(this).Close();

        //show main window
        MainWindowViewModel.Instance.ShowMainWindow();
    }
}
} // namespace iMobility.View
