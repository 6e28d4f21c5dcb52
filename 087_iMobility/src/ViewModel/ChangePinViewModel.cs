/*
 * Drives the dialog that replaces the SIM PIN. It fills in the localized texts, checks the form,
 * then changes the PIN from PINString to NewPINString through the base class. The SIM state that
 * comes back decides whether the dialog closes with success, cancels, or shows the bad-PIN hint.
 * OnOK only validates and marks the form busy; the change itself runs later in DoOK on
 * App.MbDispatcher.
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
    class ChangePinViewModel : BaseSimPinViewModel
    {
        # region Constructor
        public ChangePinViewModel(Window parent)
            : base(parent, SimPinPanel.ChangeSIM,EnumSIMState.Unlocked)
        {
            Init();
        }
        #endregion Constructor


        #region Init
        private void Init()
        {
            WindowTitleText                 = StringTable.Get(SRID.SIMPIN_Msg_ChangePINLabel, "Change PIN");
            EnterPINLabelText               = StringTable.Get(SRID.SIMPIN_Msg_EnterPINLabel, "Enter PIN");
            SavePINCheckBoxText             = StringTable.Get(SRID.SIMPIN_Msg_SavePINLabel, "Save PIN");

            // This dialog always takes a new PIN, so the flag stays on; EnablePinViewModel instead
            // ties the same flag to its change-PIN check box.
            _validateChangePin              = true;
        }
        #endregion Init

        protected override void OnOK()
        {
            if (IsOKToPerformPINAction(true))
            {
                FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
                // BeginInvoke queues DoOK instead of calling it, so OnOK returns with the
                // in-progress status already set.
                App.MbDispatcher.BeginInvoke(new Action(DoOK));
            }
        }

        private void DoOK()
        {
            EnumSIMState simState;
            // The flag and simState are read together: the state picks the branch, and the flag
            // decides success only in the shared branch below.
            var ok = ChangeSIMPin(PINString, NewPINString, out simState);

            switch (simState)
            {
                case EnumSIMState.PukRequired:
                    OnCancel();
                    ShowPinBlockedMessage();
                    break;
                case EnumSIMState.SimRemoved:
                    OnCancel();
                    break;
                case EnumSIMState.Unlocked:
                case EnumSIMState.NoSIM:
                case EnumSIMState.KnownUnHandledSIMState:
                case EnumSIMState.UnHandledSIMState:
                {
                    if (ok)
                    {
                        // Only the new PIN is offered for saving, since the change to it has just
                        // succeeded.
                        SavePINIfChecked(NewPINString);
                        base.OnOK();      // success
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
