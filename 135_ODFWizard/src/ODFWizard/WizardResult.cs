namespace ODFWizard
{
    /// <summary>
    /// How the wizard ended: finished on its last page, or cancelled on any page.
    /// </summary>
    public enum WizardResult
    {
        Finished,
        Canceled
    }

    public delegate void WizardReturnEventHandler(object sender, WizardReturnEventArgs e);
}
