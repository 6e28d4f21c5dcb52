/*
 * Sends the current message to every semicolon-separated recipient on a background thread, while
 * the window shows per-recipient status text and a progress value. A message of 160 characters or
 * fewer is sent whole; a longer one is sent as the numbered parts that SplitMessage returns, each
 * through _helper.SendSMS on App.MbDispatcher. Each successful recipient is recorded in
 * SentMessages on the UI dispatcher. The send thread and OnCancelCommand share _isSMSSendCancelled
 * and _smsSendthread, and cancelling always closes the window through CloseCommand.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Windows;

using sydeTix.Logger;
using sydeTix.Presentation.Threading;
using iMobility.Model;
using iMobility.Resources;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    internal partial class SendSMSMessageVM
    {
        #region Properties

        /// <summary>
        /// Created by InitCommands, which the constructor calls before any binding can use it.
        /// </summary>
        public RelayCommand SendCommand
        {
            get;
            private set;
        }

        public RelayCommand CancelCommand
        {
            get;
            private set;
        }

        #endregion Properties

        #region Private Methods

        private void InitCommands()
        {
            SendCommand = new RelayCommand((param) => { OnSendCommand(); });
            CancelCommand = new RelayCommand((param) => { OnCancelCommand(); });
        }

        private void OnSendCommand()
        {
            // When validation fails, only FormStatus changes and no thread is started.
            if (IsValidForm)
            {
                FormMode = SENDPROGRESS_MODE;
 
                FormStatus = EnumFormStatus.CLEAR_MESSAGE;

                // RemoveEmptyEntries drops blanks from stray delimiters, so "a;;b;" yields two
                // numbers.
                string[] recipientNumbers = this.RecipientNumbers.Split(_mobileNumberDelimiter, StringSplitOptions.RemoveEmptyEntries);

                double stepIncrementValue = 0;

                if (recipientNumbers != null)
                {
                    // Each recipient adds this step in two halves, one before sending and one
                    // after; with 4 recipients the step is 25, and progress reaches 100 after the
                    // last one.
                    stepIncrementValue = (100d / recipientNumbers.Length);
                }

                _smsSendthread = ManagedThread.CreateThread("SMSSendThread", () =>
                    {
                        _log.Info("SendSMSMessageVM.OnSendCommand- Entered SMS send thread");

                        // Cleared at the start of the thread, so a cancel flag left from an
                        // earlier send does not stop this one.
                        _isSMSSendCancelled = false;

                        if (recipientNumbers != null)
                        {
                            string smsSendingTo = StringTable.Get(SRID.String_SMSSendingTo, "Sending to");
                            string messageSentSuccessTo = StringTable.Get(SRID.String_SMSSentTo, "Message sent sucessfully to");
                            string messageSendFailedTo = StringTable.Get(SRID.String_SMSSend_Failed, "Message send failed to");

                            // get the subscriber number to store in the SMS sent messages browser.
                            string myPhoneNumber = App.MbDispatcher.Invoke(() => { return _helper.SubscriberNumber; });
                            
                            // Null when the message is 160 characters or fewer, which selects the
                            // whole-message branch below.
                            List<string> completeMessageParts = SplitMessage();

                            foreach (string recipientNumber in recipientNumbers)
                            {
                                // Checked only between recipients, so a recipient whose parts are
                                // already being sent finishes its inner loop.
                                if (_isSMSSendCancelled)
                                {
                                    break;
                                }

                                if (!string.IsNullOrEmpty(recipientNumber))
                                {
                                    StringBuilder mobileNumberBuilder = new StringBuilder(recipientNumber);

                                    // remove the invalid characters from mobile number.
                                    foreach (char invalidChar in "().-")
                                    {
                                        // For example, "+1(555)123-4567" becomes "+15551234567";
                                        // status text and the stored record still use the
                                        // unstripped number.
                                        mobileNumberBuilder.Replace(string.Empty + invalidChar, string.Empty);
                                    }

                                    string recipientMobileNumber = mobileNumberBuilder.ToString();
                                    
                                    SMSSendProgressStatus = StringTable.Get(SRID.String_SMSSendingTo, "Sending to {0}.", recipientNumber);

                                    SendProgressValue += (stepIncrementValue / 2);

                                    bool result;

                                    if (completeMessageParts == null)
                                    {
                                        // send the entire message as is.
                                        result = App.MbDispatcher.Invoke((o) => { return _helper.SendSMS(o, this.Message); }, recipientMobileNumber);
                                    }
                                    else
                                    {
                                        // send the message one by one to the receiver as sms messages are sent always less than 154 characters
                                        result = false;

                                        foreach (string msg in completeMessageParts)
                                        {
                                            // result keeps the outcome of the last part tried, so
                                            // one failed part marks the whole recipient as failed.
                                            result = App.MbDispatcher.Invoke((o) => { return _helper.SendSMS(o, msg); }, recipientMobileNumber);

                                            // Stop sending the split message if any sms send fails.
                                            if (result == false)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    SendProgressValue += (stepIncrementValue / 2);

                                    if (result == true)
                                    {
                                        // Called once per recipient, not once per part, and it
                                        // stores the full unsplit message.
                                        StoreSentMessage(myPhoneNumber, recipientNumber);

                                        SMSSendProgressStatus = StringTable.Get(SRID.String_SMSSentTo, "Message to {0} sent.", recipientNumber);
                                        _log.Info("SMS message (size = {0}) sent successfully to {1}", Message.Length, recipientNumber);
                                    }
                                    else
                                    {
                                        SMSSendProgressStatus = StringTable.Get(SRID.String_SMSSend_Failed, "Message to {0} failed.", recipientNumber);

                                        _log.Info("Failed to send SMS message (size = {0}) to {1}", Message.Length, recipientNumber);
                                    }

                                    // Pauses for DisplayTime milliseconds so each status line
                                    // stays visible before the next recipient replaces it.
                                    Thread.Sleep(DisplayTime);
                                }
                            }

                            // Runs after both a complete pass and a cancelled one, before the
                            // window closes itself.
                            CancelButtonCaption = StringTable.Get(SRID.String_CloseLabel, "Close");

                            Thread.Sleep(DisplayTime);
                            
                            _log.Info("SendSMSMessageVM.OnSendCommand- Exiting SMS send thread");

                            // close the sms send window
                            App.UiDispatcher.BeginInvoke(CloseWindow);
                        }
                    });

                // CreateThread can return null, and then nothing is sent, although Result is still
                // set below.
                if (_smsSendthread != null)
                {
                    _smsSendthread.Start();
                }
                else
                {
                    _log.Error("Failed to start SMS send thread");
                }

                
                // Set as soon as the thread is launched, before any message has actually been
                // sent.
                Result = true;
            }
            else
            {
                FormStatus = EnumFormStatus.INVALID_INPUT;
            }
        }

        /// <summary>
        /// Uses a blocking Invoke on the UI dispatcher, so the send thread waits until the record
        /// is added; nothing is stored when SentMessages is null.
        /// </summary>
        private void StoreSentMessage(string senderNumber, string recipientNumber)
        {
            App.UiDispatcher.Invoke(() =>
            {
                if (SentMessages != null)
                {
                    SMSMessage msgData = new SMSMessage();
                    msgData.PhoneNumber = senderNumber;
                    msgData.ToPhoneNumber = recipientNumber;
                    msgData.Message = this.Message;
                    // Two-digit year, month and day, then 24-hour time.
                    msgData.TimeStamp = DateTime.Now.ToString("yy/MM/dd HH:mm:ss");
                    msgData.Freeze();
                    SentMessages.Items.Add(msgData);
                }
            });
        }

        private void CloseWindow()
        {
            CloseCommand.Execute(null);
        }

        private void OnCancelCommand()
        {
            FormStatus = EnumFormStatus.CLEAR_MESSAGE;

            // Only a live send thread is signalled; in edit mode the window simply closes.
            if (FormMode == SENDPROGRESS_MODE && _smsSendthread != null && _smsSendthread.IsAlive)
            {
                _isSMSSendCancelled = true;

                // The flag stops the loop at the next recipient, while the helper call is queued
                // on the mobile broadband dispatcher to cancel the send in progress.
                App.MbDispatcher.BeginInvoke(_helper.CancelSMSSend);
            }

            CloseCommand.Execute(null);
        }

        #endregion Private Methods
    }
}
