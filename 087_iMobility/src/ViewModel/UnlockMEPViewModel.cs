/*
 * Drives the dialog that unlocks the MEP lock, starting from the PHNETLocked state. OnOK validates
 * the entry and queues DoOK on App.MbDispatcher. DoOK calls UnlockMEP through the base class and
 * acts on the returned SIM state alone. The dialog then closes with success, reports the MEP as
 * blocked, or asks for another try.
 */
using System;
using System.Windows;
using iMobility.Resources;
using iMobility.Util;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.NetworkSDK;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Util;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    class UnlockMEPViewModel : BaseSimPinViewModel
    {
        # region Constructor
        public UnlockMEPViewModel(Window parent)
            : base(parent, SimPinPanel.DisableSIM,EnumSIMState.PHNETLocked)
        {
            Init();
        }
        #endregion Constructor


        #region Init
        private void Init()
        {
            WindowTitleText                 = StringTable.Get(SRID.SIMPIN_Msg_UnlockMEPLabel, "Unlock MEP");
            // No save-PIN text is set here; only the title and the entry label change.
            EnterPINLabelText               = StringTable.Get(SRID.SIMPIN_Msg_EnterMEPLabel, "Enter MEP");
        }
        #endregion Init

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
            // The bool result is not read; only simState picks the branch.
            UnlockMEP(PINString, out simState);

            switch (simState)
            {
                case EnumSIMState.Unlocked:
                    base.OnOK();            // success
                    break;

                case EnumSIMState.PHNETPuked:
                    // On PHNETPuked the message is shown and then the dialog cancels, instead of
                    // offering another try.
                    ShowPinBlockedMessage(StringTable.Get(SRID.SIMPIN_Msg_MEPPuked, "Your MEP is now blocked."));
                    OnCancel();
                    break;

                default:
                    UpdateBadPinEnteredInfo();
                    break;
            }
        }
    }
}
