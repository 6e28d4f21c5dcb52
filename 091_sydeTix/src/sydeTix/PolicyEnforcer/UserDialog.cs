/*
 * Turns a failed-policy outcome into one of three kinds of user message and reduces the reply to a
 * yes/no decision. Show fills in a resource-based default message when none is given, strips
 * double quotes, and then dispatches on the interaction type to UIMessage; only the Ask case can
 * return true.
 */
using System;
using System.Linq;
using sydeTix.Logger;
using sydeTix.PolicyEnforcer.Config;

namespace sydeTix.PolicyEnforcer
{
    public class UserDialog
    {
        #region member fields

        private const uint DefaultSecureConnectPromptTimeout = 30000; // Error message popup for user authorization should timeout after 30 seconds if no user decision made, and default to Fail.
        private const uint DefaultSecureConnectInformTimeout = 15000; // Dialog boxes for report only Error message does not block user from continuing, close window after 15 sec.
        private IAppLog _log;
        private readonly UIMessage _uiMessage;

        #endregion

        #region construction

        public UserDialog(IAppLog log)
        {
            _log = log;
            _uiMessage = new UIMessage(log);
        }

        #endregion

        #region public instance methods - main interface

        /// <summary>
        /// Returns true only when an Ask prompt comes back as "Yes" in any letter case. Inform,
        /// tooltip and any other type always return false, so the caller sees a failed check.
        /// Quotes are removed from both supplied and default messages.
        /// </summary>
        public bool Show(UserInteractionType userAction, string msg)
        {
            if (String.IsNullOrEmpty(msg)) {
                msg = DefaultFailureMessage(userAction);
            }

            // remove double qoute if have
            msg = msg.Replace("\"", ""); 

            switch (userAction) {
                case UserInteractionType.Ask: {
                        var mk = _uiMessage.Ask(msg,System.Windows.Forms.MessageBoxButtons.YesNo,
                            System.Windows.Forms.MessageBoxIcon.Asterisk, DefaultSecureConnectPromptTimeout);
                        _log.Info("Message Prompt returned, Result={0}", mk);
                        // Any reply text other than yes gives false.
                        String sRet = mk.ToUpper();
                        return sRet == "YES";
                    }
                case UserInteractionType.Inform: {
                        // Dialogs supporting an “OK” button can be defaulted to pressing “OK” after 15 seconds, to prevent them blocking logon indefinitely. 
                        _uiMessage.Inform(msg, System.Windows.Forms.MessageBoxButtons.OK,
                            System.Windows.Forms.MessageBoxIcon.Hand, DefaultSecureConnectInformTimeout);
                        return false;
                    }
                case UserInteractionType.Inform_ToolTip: {
                        _uiMessage.InformTooltip(msg,System.Windows.Forms.MessageBoxIcon.Hand);
                        return false;
                    }
                default: {
                        return false;
                    }
            }
        }

        /// <summary>
        /// Ask gets a question-style resource text; every other type, including values not listed
        /// here, gets the cancellation text.
        /// </summary>
        private string DefaultFailureMessage(UserInteractionType userAction)
        {
            string msg;

            switch (userAction) {
                case UserInteractionType.Ask:
                    msg = EnforcerEPCmdProxy.Instance.GetResource("ReqFailureAskMessage",
                        "The system is not compliant with IT policy to connect, would you like to make connection anyway?");
                    break;
                case UserInteractionType.Inform:
                case UserInteractionType.Inform_ToolTip:
                default:
                    msg = EnforcerEPCmdProxy.Instance.GetResource("ReqFailureInformMessage",
                        "The system is not compliant with IT policy to connect, the operation will be cancelled.");
                    break;
            }
            return msg;
        }
        #endregion
    }
}
