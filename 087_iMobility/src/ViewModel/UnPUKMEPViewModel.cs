/*
 * Drives the dialog that unblocks the MEP lock with a PUK code, starting from the PHNETPuked
 * state. OnOK validates the single entry and queues DoOK on App.MbDispatcher. DoOK calls UnPUKMEP
 * through the base class and uses only the returned SIM state. On Unlocked the dialog closes with
 * success; on any other state it shows the bad-entry hint.
 */
using System;
using System.Windows;
using iMobility.Util;
using iMobility.Resources;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.NetworkSDK;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Util;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    class UnPUKMEPViewModel : BaseSimPinViewModel
    {
        # region Constructor
        public UnPUKMEPViewModel(Window parent)
            : base(parent, SimPinPanel.DisableSIM,EnumSIMState.PHNETPuked)
        {
            Init();
        }
        #endregion Constructor


        #region Init
        private void Init()
        {
            WindowTitleText                 = StringTable.Get(SRID.SIMPIN_Msg_UnPUKMEPLabel, "Unblock MEP");
            EnterPINLabelText               = StringTable.Get(SRID.SIMPIN_Msg_EnterMEPPUKLabel, "Enter MEP PUK");
        }
        #endregion Init

        /// <summary>
        /// Replaces the base wording so that a repeated entry is described as a PUK, not a PIN.
        /// </summary>
        protected override void SetPinAlreadyUsedMessage()
        {
            SetUserWarningText(EnumUserWarningIcon.Info, StringTable.Get(SRID.SIMPIN_Msg_PUKAlreadyTried, "The PUK code you entered has already been tried and is invalid."), "");
        }

        protected override void OnOK()
        {
            if (IsOKToPerformPINAction(false))
            {
                FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
                App.MbDispatcher.BeginInvoke(new Action(DoOK));
            }
        }

        private void DoOK()
        {
            EnumSIMState simState;
            // The bool result of UnPUKMEP is not read; success is judged from simState alone.
            UnPUKMEP(PINString, out simState);

            switch (simState)
            {
                case EnumSIMState.Unlocked:
                    // Clears the blocked notice before closing with success.
                    HidePinBlockedMessage();
                    base.OnOK();
                    break;

                default:
                    UpdateBadPinEnteredInfo();
                    break;
            }
        }
    }
}
