using System.Windows;
using sydeTix.ClientDefinitions;
using sydeTix.PluginConstants;

namespace sydeTix.UIPluginApp.ViewModel
{
    /// <summary>
    /// Connect-flow prompt: uses the connect form, saves only on ProceedToConnect, and keeps all
    /// fields available.
    /// </summary>
    internal class BusCredentialsDialogHelper : BaseCredentialDialogHelper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BusCredentialsDialogHelper" /> class.
        /// </summary>
        /// <param name="acctName">Name of the acct.</param>
        /// <param name="ac">The ac.</param>
        public BusCredentialsDialogHelper(string acctName, AccountCredentials ac)
            : base(EnumAccountFormType.CONNECT_CREDENTIALS, acctName, EnumAuthAction.ProceedToConnect, false, ac) { }
    }
}
