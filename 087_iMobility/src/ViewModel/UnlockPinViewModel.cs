/*
 * Drives the dialog that unlocks a PIN-locked SIM, starting from the Locked state. OnOK validates
 * the PIN and queues DoOK on App.MbDispatcher. DoOK calls UnlockSIM through the base class and
 * acts on the returned SIM state. The dialog then closes with success, cancels, or asks for the
 * PIN again.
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
    class UnlockPinViewModel : BaseSimPinViewModel
    {
        # region Constructor
        public UnlockPinViewModel(Window parent)
            : base(parent, SimPinPanel.UnlockSIM,EnumSIMState.Locked)
        {
            Init();
        }
        #endregion Constructor


        #region Init
        private void Init()
        {
            WindowTitleText                 = StringTable.Get(SRID.SIMPIN_Msg_UnlockSIMLabel, "Unlock SIM");
            EnterPINLabelText               = StringTable.Get(SRID.SIMPIN_Msg_EnterPINLabel, "Enter PIN");
            SavePINCheckBoxText             = StringTable.Get(SRID.SIMPIN_Msg_SavePINLabel, "Save PIN");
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
            // Only simState is used; the return value of UnlockSIM is ignored.
            UnlockSIM(PINString, out simState);

            switch (simState)
            {
                // Cancels first, then shows the blocked message.
                case EnumSIMState.PukRequired:
                    OnCancel();
                    ShowPinBlockedMessage();
                    break;
                case EnumSIMState.SimRemoved:
                    OnCancel();
                    break;
                // These states all count as success; the entered PIN is offered for saving before
                // the dialog closes.
                case EnumSIMState.Unlocked:
                case EnumSIMState.NoSIM:
                case EnumSIMState.KnownUnHandledSIMState:
                case EnumSIMState.UnHandledSIMState:
                    SavePINIfChecked(PINString);
                    base.OnOK();      // success
                    break;
                // PHNETLocked, PHNETPuked and NetworkPinRequired each just cancel this dialog, and
                // no message is shown for them here.
                case EnumSIMState.PHNETLocked:
                    OnCancel();
                    break;
                case EnumSIMState.PHNETPuked:
                    OnCancel();
                    break;
                case EnumSIMState.NetworkPinRequired:
                    OnCancel();
                    break;
                // Any remaining state keeps the dialog open with the bad-PIN hint.
                default:
                    UpdateBadPinEnteredInfo();
                    break;
            }
        }
    }
}
