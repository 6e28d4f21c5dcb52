/*
 * Shows a blocking toast that asks the user to pick one string from a list and reports how it
 * ended. The static ShowDialog fills a new view model. ShowDialog then marshals onto the UI
 * thread, and ShowDialogInternal shows a MessageComboBox bound to this object and waits in a
 * nested dispatcher frame until it closes. Saving sets Result to OK and fires CloseCommand, whose
 * WindowClose event closes the toast and ends the wait.
 */
using System;
using System.Collections.Generic;
using iMobility.ViewModel;
using System.Windows;
using System.Windows.Data;
using sydeTix.Logger;
using System.Windows.Threading;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.View
{
    public class MessageComboBoxVM : BaseWindowViewModel
    {
        /*=== Members ===*/
        #region Fields
        private string _message;
        private string _caption;
        private string _selectedOption;
        private IList<string> _options;
        private TimeSpan _lifetime;
        private bool _noAutoReset; 

        static readonly IAppLog _log = new AppLog("", true);
        /// <summary>
        /// The toast for the current showing. ShowDialogInternal creates it on first need and sets
        /// it back to null afterwards, and OnSaveCommand reads it to end the toast's lifetime.
        /// </summary>
        private MessageComboBox _window;
        #endregion

        #region Constructor/Initialization
        /// <summary>
        /// Initializes a new instance of the MessageComboBoxVM class.
        /// </summary>
        public MessageComboBoxVM()
        {
            InitCommands();
        }

       

        private void InitCommands()
        {
            SaveCommand = new RelayCommand(OnSaveCommand);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Outcome of the last showing: OK after a valid save, None when the toast reports its
        /// lifetime expired, and null after an invalid save, after an exception, or if nothing set
        /// it.
        /// </summary>
        public MessageBoxResult? Result
        {
            get;
            private set;
        }

        /// <summary>
        /// Message
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }

            set
            {
                SetValue(ref _message, value, "Message");
            }
        }

        /// <summary>
        /// Caption
        /// </summary>
        public string Caption
        {
            get
            {
                return _caption;
            }

            set
            {
                SetValue(ref _caption, value, "Caption");
            }
        }
        /// <summary>
        /// Selected option
        /// </summary>
        public string SelectedOption
        {
            get
            {
                return _selectedOption;
            }

            set
            {
                SetValue(ref _selectedOption, value, "SelectedOption");
            }
        }

        public IList<string> Options
        {
            get
            {
                return _options;
            }

            set
            {
                SetValue(ref _options, value, "Options");
            }
        }

        /// <summary>
        /// How long the notification stays open.
        /// </summary>
        public TimeSpan Lifetime
        {
            get
            {
                return _lifetime;
            }

            set
            {
                SetValue(ref _lifetime, value, "Lifetime");
            }
        }

        /// <summary>
        /// Whether the notification lifetime is not reset automatically.
        /// </summary>
        public bool NoAutoReset
        {
            get
            {
                return _noAutoReset;
            }

            set
            {
                SetValue(ref _noAutoReset, value, "NoAutoReset");
            }
        }

        // Commands
        public RelayCommand SaveCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// The form is valid when an option has been selected.
        /// </summary>
        public override Boolean IsValidForm
        {
            get
            {
                // An empty string counts as no choice, so SaveCommand refuses it just as it
                // refuses null.
                return !string.IsNullOrEmpty(SelectedOption);
            }
        }
        #endregion

        #region Static Methods

        /// <summary>
        /// Blocks until the toast closes. Example: with options A and B, the user picks B and
        /// saves, so the method returns OK and selectedOption is B.
        /// </summary>
        public static MessageBoxResult? ShowDialog(string message, string caption, IList<string> options, TimeSpan lifetime, bool noAutoReset, out string selectedOption)
        {
            var work = new MessageComboBoxVM()
            {
                Caption = caption,
                Message = message,
                Options = options,
                Lifetime = lifetime,
                NoAutoReset = noAutoReset
            };

            return work.ShowDialog(out selectedOption);
        }

        /// <summary>
        /// selectedOption is read after the toast closes whatever the outcome, so only Result tells
        /// a confirmed choice from one left over after expiry or failure.
        /// </summary>
        public MessageBoxResult? ShowDialog(out string selectedOption)
        {
            ShowDialog();
            selectedOption = this.SelectedOption;
            return this.Result;
        }

        public void ShowDialog()
        {
            // Since the current window can be launched from a background thread, so make sure you launch it from the UI thread.
            Dispatcher.Invoke((Action)ShowDialogInternal);
        }

        private void ShowDialogInternal()
        {
            try
            {
                if (_window == null)
                {
                    _window = new MessageComboBox
                    {
                        DataContext = this
                    };

                    // The binding uses this object as its source, so later changes to Lifetime and
                    // NoAutoReset on the view model reach the toast's own properties.
                    _window.SetBinding(MessageComboBox.LifetimeProperty,
                        new Binding("Lifetime") { Source = this });

                    _window.SetBinding(MessageComboBox.NoAutoResetProperty,
                        new Binding("NoAutoReset") { Source = this });

                    // Hooks the toast's Close to WindowClose, so CloseCommand closes it; the
                    // subscription is dropped again when the toast starts closing.
                    AddWindowToClose(_window);
                }
                
                var toast = _window;
                var frame = new DispatcherFrame();
                toast.Closed += (sender, e) => frame.Continue = false;

                toast.Show();
                // Runs a nested message loop that keeps the UI responsive and returns only after
                // the Closed handler above has set Continue to false.
                Dispatcher.PushFrame(frame);

                if (toast.HasLifetimeExpired)
                    Result = MessageBoxResult.None;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                // A failure while showing is logged, and the caller gets a null result.
                Result = null;
            }
            finally
            {
                // Cleared on every exit, so the next ShowDialog builds a new toast and a later
                // save no longer touches the closed one.
                _window = null;
            }
        }

        #endregion

        #region Private and Abstract methods

        /// <summary>
        /// Called by the base close path before the WindowClose handlers run; this view model has
        /// nothing to release.
        /// </summary>
        protected override void CleanUp()
        {

        }


        /// <summary>
        /// Handler for the submit command.
        /// </summary>
        /// <param name="param"></param>
        private void OnSaveCommand(object param)
        {
            // With no choice, the toast stays open and the form is marked invalid. With a valid
            // choice, the toast's lifetime is ended, Result becomes OK and the toast is closed.
            if (IsValidForm)
            {
                if (_window != null)
                {
                    // Ask window to kill itself now.
                    _window.Lifetime = TimeSpan.Zero;
                }

                FormStatus = EnumFormStatus.CLEAR_MESSAGE;
                Result = MessageBoxResult.OK;

                // Raises WindowClose, whose handler from AddWindowToClose closes the toast and so
                // ends the wait in ShowDialogInternal.
                CloseCommand.Execute(null);
            }
            else
            {
                FormStatus = EnumFormStatus.INVALID_INPUT;
                Result = null;
            }

        }
        #endregion
    }
}
