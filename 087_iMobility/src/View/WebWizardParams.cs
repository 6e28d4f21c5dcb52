/*
 * Holds the mode and optional value that ActivationWindow hands to its web wizard template as
 * content.
 */
namespace iMobility.View
{
    class WebWizardParams
    {
        public WebWizardMode Mode { get; set; }
        /// <summary>
        /// Stays null when the wizard is opened from a bare WebWizardMode command parameter.
        /// </summary>
        public string Value { get; set; }
    }
}
