using System.Windows;

using iMobility.Util;

using sydeTix.ClientDefinitions;


namespace  iMobility.ViewModel
{
    /// <summary>
    /// This class initialize a helper that will handle the repeating of authentication for profile/device/network connection
    /// </summary>
    internal class RepeatCredentialsDialogHelper : BaseCredentialDialogHelper
    {
        /// <summary>
        /// Retry form whose matching action is RepeatAuthentication, so only that choice saves the
        /// entered data.
        /// </summary>
        public RepeatCredentialsDialogHelper(string acctName, Window owner, bool isToast, bool onlyUsernameDomain)
            : base(EnumAccountFormType.RECONNECT_CREDENTIALS, acctName, owner, EnumAuthAction.RepeatAuthentication, isToast, onlyUsernameDomain)
        {
        }
    }
}
