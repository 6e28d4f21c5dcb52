using System;
using iMobility.Util;

namespace iMobility.ViewModel
{
    partial class AcaEmailInputVM
    {
        /// <summary>
        /// Hands the entered address to the activation service (on the SDK dispatcher); its
        /// progress comes back through OnAcaProgressEvent.
        /// </summary>
        void VerifyEmail_Executed(object unused)
        {
            var email = ComputedEmail;
            _log.Info("Verifying ACA e-mail '{0}'", email);
            FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
            App.SdkDispatcher.BeginInvoke(() => _utilityMgr.ProcessEmailIdProvided(email));
        }
    }
}
