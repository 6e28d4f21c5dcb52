namespace ODFWizard
{
    /// <summary>
    /// The wizard's fixed names and defaults.
    /// </summary>
    public static class Consts
    {
        /// <summary>
        /// The file (in the LOGS folder of the common application data) that remembers the folder
        /// the files were last saved to.
        /// </summary>
        public const string ODFFilePath = "ODFWizardSavedPath.xml";

        /// <summary>
        /// Seconds the modem is given to resume; the least the settings page accepts.
        /// </summary>
        public const string DefaultResumeDelay = "30";
    }

    public enum DeviceTypeEnum
    {
        GSM,
        CDMA
    }
}
