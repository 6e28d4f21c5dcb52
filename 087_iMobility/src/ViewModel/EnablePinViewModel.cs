/*
 * Drives the dialog that turns on the SIM PIN lock and can, in the same pass, replace the PIN. A
 * check box toggles both the new-PIN panel and the change-PIN validation flag. OnOK validates and
 * marks the form busy, and DoOK then runs on App.MbDispatcher. DoOK enables the lock with the
 * current PIN and, if the box is checked, goes straight on to ChangePIN. So a single OK can make
 * two SIM calls, and each call's returned state is handled on its own.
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
    class EnablePinViewModel : BaseSimPinViewModel
    {
        # region Constructor
        public EnablePinViewModel(Window parent)
            : base(parent, SimPinPanel.EnableSIM, false)
        {
            Init();
        }
        #endregion Constructor


        #region Init
        private void Init()
        {
            WindowTitleText                 = StringTable.Get(SRID.SIMPIN_Msg_EnablePINLabel, "Enable PIN");
            EnterPINLabelText               = StringTable.Get(SRID.SIMPIN_Msg_EnterPINLabel, "Enter PIN");
            SavePINCheckBoxText             = StringTable.Get(SRID.SIMPIN_Msg_SavePINLabel, "Save PIN");
        }
        #endregion Init

        protected override void OnChangePINChanged()
        {
            // Keeps the flag and the panel in step with the check box: unchecking it clears
            // _validateChangePin and collapses the new-PIN fields.
            _validateChangePin = IsChangePINChecked;
            ChangePINPanelVisible = IsChangePINChecked ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnOK()
        {
            // Passes the check box state, the same value OnChangePINChanged copies into
            // _validateChangePin.
            if (IsOKToPerformPINAction(IsChangePINChecked))
            {
                FormStatus = EnumFormStatus.OPERATION_INPROGRESS;
                App.MbDispatcher.BeginInvoke(new Action(DoOK));
            }
        }


        private void DoOK()
        {
            EnumSIMState simState;
            var ok = EnableSIMLock(PINString, out simState);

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
                        // The current PIN is offered for saving first; if ChangePIN then succeeds,
                        // it offers NewPINString in turn.
                        SavePINIfChecked(PINString);

                        if (IsChangePINChecked)
                        {
                            // Runs synchronously inside this same dispatcher callback, so the form
                            // stays in progress until the second call's state is handled.
                            ChangePIN();
                        }
                        else
                        {
                            base.OnOK();            // success
                        }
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

        /// <summary>
        /// Second step of an enable-and-change. The lock is already on when this runs, and nothing
        /// here undoes the enable.
        /// </summary>
        private void ChangePIN()
        {
            EnumSIMState simState;
            bool ok = ChangeSIMPin(PINString, NewPINString, out simState);

            switch (simState)
            {
                case EnumSIMState.PukRequired:
                    ShowPinBlockedMessage();
                    OnCancel();
                    break;

                case EnumSIMState.Unlocked:
                case EnumSIMState.NoSIM:
                case EnumSIMState.KnownUnHandledSIMState:
                case EnumSIMState.UnHandledSIMState:
                {
                    if (ok)
                    {
                        SavePINIfChecked(NewPINString);

                        base.OnOK(); 
                    }
                    else
                    {
                        UpdateBadPinEnteredInfo();
                    }

                    break;
                }
                default:
                    // Any other state, SimRemoved included, still ends with base.OnOK after a
                    // warning, because the enable step before this has already succeeded.
                    var s = StringTable.Get(SRID.SIMPIN_Msg_ChangePINFailed, "Change PIN did not succeed.");
                    var caption = StringTable.Get(SRID.SIMPIN_Msg_Warning, "Warning");
                    MessageBoxToast.Show(s, caption, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None);
                    base.OnOK();
                    break;
            }
        }
    }
}
