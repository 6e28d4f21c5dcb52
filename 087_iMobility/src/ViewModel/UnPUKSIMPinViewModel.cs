/*
 * Drives the dialog that unblocks a SIM with its PUK and sets a new PIN in the same call. The PUK
 * goes into PINString and is checked by its own length rule. ValidateNewPin checks the new PIN
 * before any SIM call is queued. DoOK then calls UnPUKSIM on App.MbDispatcher. The returned SIM
 * state leads to success, a permanent-block message with cancel, a plain cancel, or a retry hint.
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
    class UnPUKSIMPinViewModel : BaseSimPinViewModel
    {
        # region Constructor
        public UnPUKSIMPinViewModel(Window parent)
            : base(parent, SimPinPanel.ChangeSIM, EnumSIMState.PukRequired)
        {
            Init();
        }
        #endregion Constructor


        #region Init
        private void Init()
        {
            WindowTitleText                 = StringTable.Get(SRID.SIMPIN_Msg_UnPUKSIMLabel, "Unblock SIM");
            EnterPINLabelText               = StringTable.Get(SRID.SIMPIN_Msg_EnterUnPUKLabel, "Enter PUK");
            SavePINCheckBoxText             = StringTable.Get(SRID.SIMPIN_Msg_SavePINLabel, "Save PIN");

            // Always on, since this dialog always takes a new PIN along with the PUK.
            _validateChangePin              = true;
        }
        #endregion Init


        protected override void SetPinAlreadyUsedMessage()
        {
            SetUserWarningText(EnumUserWarningIcon.Info, StringTable.Get(SRID.SIMPIN_Msg_PUKAlreadyTried, "The PUK code you entered has already been tried and is invalid."), "");
        }

        /// <summary>
        /// Example: null or "" gives the required message, "1234567" gives the length message, and
        /// any 8 characters pass; their content is not checked.
        /// </summary>
        protected override string ValidateSIMPINString()
        {
            string userWarningMsg = null;

            if (String.IsNullOrEmpty(PINString))
            {
                userWarningMsg = StringTable.Get(SRID.SIMPIN_Msg_UNPUKRequired, "PUK code is required.");
            }
            else if (PINString.Length != 8)
            {
                userWarningMsg = StringTable.Get(SRID.SIMPIN_Msg_UNPUKLength, "A PUK key should be 8 characters long.");
            }

            return userWarningMsg;
        }

        protected override void OnOK()
        {
            if (IsOKToPerformPINAction(false))
            {
                string userWarningMsg;
                // Runs after the base check; on failure the form never goes busy, so the user can
                // correct the new PIN and press OK again.
                bool ok = ValidateNewPin(out userWarningMsg);

                if (!ok)
                {
                    SetUserWarningText(EnumUserWarningIcon.Warning, userWarningMsg, string.Empty);
                    return;
                }

                FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
                App.MbDispatcher.BeginInvoke(new Action(DoOK));
            }
        }


        private void DoOK()
        {
            EnumSIMState simState;
            // The bool result is not read; only simState picks the branch.
            UnPUKSIM(PINString, NewPINString, out simState);

            switch (simState)
            {
                case EnumSIMState.Unlocked:
                // These states all take the success path, and the saved value is the new PIN, not
                // the PUK.
                case EnumSIMState.PukRequired:
                case EnumSIMState.NoSIM:
                case EnumSIMState.KnownUnHandledSIMState:
                case EnumSIMState.UnHandledSIMState:
                    HidePinBlockedMessage();
                    SavePINIfChecked(NewPINString);
                    base.OnOK();            // success
                    break;

                case EnumSIMState.SimRemoved:
                    // After a PUK attempt, SimRemoved is reported as a permanent block before the
                    // dialog cancels.
                    ShowPinBlockedMessage(StringTable.Get(SRID.SIMPIN_Msg_SIMDestroyed, "Your PIN is now permanently blocked."));
                    OnCancel();
                    break;

                case EnumSIMState.NetworkPinRequired:
                    OnCancel();
                    break;

                default:
                    UpdateBadPinEnteredInfo();
                    break;
            }
        }
    }
}
