/*
 * Drives the dialog that turns off the SIM PIN lock. It sets the localized texts and validates the
 * entered PIN without asking for a new one. On OK it calls DisableSIMLock through the base class
 * on App.MbDispatcher. The SIM state that comes back decides whether the dialog closes with
 * success, cancels, or shows the bad-PIN hint.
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
    class DisablePinViewModel : BaseSimPinViewModel
    {
        # region Constructor
        public DisablePinViewModel(Window parent)
            : base(parent, SimPinPanel.DisableSIM,EnumSIMState.Unlocked)
        {
            Init();
        }
        #endregion Constructor


        #region Init
        private void Init()
        {
            WindowTitleText                 = StringTable.Get(SRID.SIMPIN_Msg_DisablePINLabel, "Disable PIN");
            EnterPINLabelText               = StringTable.Get(SRID.SIMPIN_Msg_EnterPINLabel, "Enter PIN");
            SavePINCheckBoxText             = StringTable.Get(SRID.SIMPIN_Msg_SavePINLabel, "Save PIN");
        }
        #endregion Init


        protected override void OnOK()
        {
            // false, because only the current PIN is entered here; ChangePinViewModel passes true.
            if (IsOKToPerformPINAction(false))
            {
                FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
                App.MbDispatcher.BeginInvoke(new Action(DoOK));
            }
        }

        
        private void DoOK()
        {
            EnumSIMState simState;
            // Unlike the enable and change dialogs, no SavePINIfChecked call follows success here.
            var ok = DisableSIMLock(PINString, out simState);

            switch (simState)
            {
                case EnumSIMState.PukRequired:
                    OnCancel();
                    ShowPinBlockedMessage();
                    break;
                case EnumSIMState.SimRemoved:
                    OnCancel();
                    break;
                // Only Unlocked can succeed here. NoSIM and the unhandled states count as success
                // in the change and enable dialogs, but here they fall to the default branch and
                // get the bad-PIN hint.
                case EnumSIMState.Unlocked:
                {
                    if (ok)
                    {
                        base.OnOK();
                    }
                    else
                    {
                        UpdateBadPinEnteredInfo();
                    }

                    break;
                }
                default:
                    UpdateBadPinEnteredInfo();
                    break;
            }
        }
    }
}
