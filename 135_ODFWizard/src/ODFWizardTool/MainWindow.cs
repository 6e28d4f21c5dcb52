using System.Windows.Navigation;
using ODFWizard;

namespace ODFWizardTool
{
    /// <summary>
    /// The tool's window: it runs the wizard and closes when the wizard returns.
    /// </summary>
    public partial class MainWindow : NavigationWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            var launcher = new WizardLauncher();
            launcher.WizardReturn += (sender, e) => Close();
            Navigate(launcher);
        }
    }
}
