namespace ODFWizard.View
{
    using System.Windows;
    using System.Windows.Navigation;
    using ODFWizard.ViewModel;

    /// <summary>
    /// The last page: the generated files, tested in the active profile or saved where the user
    /// picks.
    /// </summary>
    public partial class ODFWizardSaveFiles : PageFunction<WizardResult>
    {
        public ODFWizardSaveFiles(ODFWizardSaveFilesVM saveFilesVM)
        {
            InitializeComponent();
            DataContext = saveFilesVM;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            if (NavigationService.CanGoBack)
            {
                ODFWizardHelper.Instance.FilesSavePage = false;
                NavigationService.GoBack();
            }
        }

        /// <summary>
        /// Like every way out of the wizard, restarts the service that detection stopped.
        /// </summary>
        private void btnFinish_Click(object sender, RoutedEventArgs e)
        {
            ODFWizardHelper.Instance.StartService("iMobilityService");
            OnReturn(new ReturnEventArgs<WizardResult>(WizardResult.Finished));
        }
    }
}
