using System.Windows;

using iMobility.Util;

using sydeTix.ClientDefinitions;


namespace iMobility.ViewModel
{
    /// <summary>
    /// This class initialize a helper that will handle the My Account settings
    /// </summary>
    internal class AccountCredentialsDialogHelper : BaseCredentialDialogHelper
    {
        /// <summary>
        /// The account prompt never uses the connection prompt or the toast and proceeds by saving
        /// the settings.
        /// </summary>
        public AccountCredentialsDialogHelper(string acctName, Window owner)
            : base(EnumAccountFormType.MYACCOUNT, acctName, owner, EnumAuthAction.ProceedToSave, false, false, null, true)
        {
        }
    }
}
