using System.Windows;

using iMobility.Util;

using sydeTix.ClientDefinitions;


namespace iMobility.ViewModel
{
    /// <summary>
    /// This class initialize a helper that will handle the the profile/device/network connection and its related dialog
    /// </summary>
    internal class CredentialsDialogHelper : BaseCredentialDialogHelper
    {
        /// <summary>
        /// Connect form for an account with no supplied credentials, optionally reduced to just the
        /// username and domain.
        /// </summary>
        public CredentialsDialogHelper(string acctName, Window owner, bool isToast, bool onlyUsernameDomain)
            : base(EnumAccountFormType.CONNECT_CREDENTIALS, acctName, owner, EnumAuthAction.ProceedToConnect, isToast, onlyUsernameDomain)
        {
        }
    }
}
