using System.Windows;

using iMobility.Util;

using sydeTix.ClientDefinitions;
using sydeTix.PluginConstants;


namespace  iMobility.ViewModel
{
    /// <summary>
    /// This class initialize a helper that will handle the the VPN connection and its related dialog
    /// </summary>
    internal class VPNCredentialsDialogHelper : BaseCredentialDialogHelper
    {
        /// <summary>
        /// The VPN form proceeds to connect with all fields shown; it requires an existing account
        /// because credentials are passed in.
        /// </summary>
        public VPNCredentialsDialogHelper(string acctName, Window owner, bool isToast, AccountCredentials ac)
            : base(EnumAccountFormType.VPNCONNECT_CREDENTIALS, acctName, owner, EnumAuthAction.ProceedToConnect, isToast, false, ac)
        {
        }
    }
}
