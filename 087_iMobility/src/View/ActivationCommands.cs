/*
 * Declares a small parameter holder for the activation message board and a static set of routed UI
 * commands for the activation screens. Each command is created once as a static readonly
 * RoutedUICommand with display text, a name and ActivationCommands as owner type, so XAML and
 * code-behind can bind handlers to the same instances by reference.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;

namespace iMobility.View
{
    /// <summary>
    /// Holds the same two values that ActivationMessageBoard exposes as its Message and
    /// ProcessActivationFailure dependency properties.
    /// </summary>
    internal class ActivationMessageBoardParams
    {
        public bool ProcessActivationFailure { get; set; }

        public string Message { get; set; }
    }

    /// <summary>
    /// ActivationCommands holds the list of RoutedUICommands which are used in the Activation Classic UI which are not already present in the WPF RoutedUICommands.
    /// </summary>
    public static class ActivationCommands
    {
        // Activation Commands
        public static readonly RoutedUICommand ContactHelp = new RoutedUICommand("Contact Help", "ContactHelp", typeof(ActivationCommands));
        public static readonly RoutedUICommand PrivacyPolicy = new RoutedUICommand("Launch Privacy Policy", "PrivacyPolicy", typeof(ActivationCommands));
        /// <summary>
        /// The command name is "Welcome", not the field name, so anything that looks the command up
        /// by its Name must use that string.
        /// </summary>
        public static readonly RoutedUICommand WelcomeScreen = new RoutedUICommand("Show Welcome Screen", "Welcome", typeof(ActivationCommands));
        public static readonly RoutedUICommand WebWizardEx = new RoutedUICommand("TryToken_Then_WebWizard ", "WebWizardEx", typeof(ActivationCommands));
        public static readonly RoutedUICommand WebWizard = new RoutedUICommand("Start Web Wizard", "WebWizard", typeof(ActivationCommands));
        public static readonly RoutedUICommand HelpMeActivate = new RoutedUICommand("Help me Activate", "HelpMeActivate", typeof(ActivationCommands));
        public static readonly RoutedUICommand AcaEmailInput = new RoutedUICommand("Input ACA Email", "AcaEmailInput", typeof(ActivationCommands));
        public static readonly RoutedUICommand AcaEmailVerified = new RoutedUICommand("Show ACA Email Verified", "AcaEmailVerified", typeof(ActivationCommands));
        public static readonly RoutedUICommand AcaDeactivation = new RoutedUICommand("Show ACA Deactivation", "AcaDeactivation", typeof(ActivationCommands));
        public static readonly RoutedUICommand AcaSucceeded = new RoutedUICommand("Show ACA Succeeded", "AcaSucceeded", typeof(ActivationCommands));
        public static readonly RoutedUICommand AcaAccountsUpdate = new RoutedUICommand("Show ACA Accounts Update", "AcaAccountsUpdate", typeof(ActivationCommands));
        /// <summary>
        /// All command names differ from one another; keep them unique when adding commands, since
        /// only the name and owner type tell commands apart by text.
        /// </summary>
        public static readonly RoutedUICommand ActivateLater = new RoutedUICommand("Activate Later", "ActivateLater", typeof(ActivationCommands));

        public static readonly RoutedUICommand Test = new RoutedUICommand("Test", "Test", typeof(ActivationCommands));
    }
}
