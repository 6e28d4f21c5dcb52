/*
 * Decides whether to show a dialog for a set of failed policy conditions and remembers which Ask
 * prompts the user has accepted. PerformUserInteraction gathers localized messages and interaction
 * types from each condition's action and from its remediation, skips the dialog when every Ask
 * prompt was accepted before, and otherwise shows it. Inform types show the dialog on a separate
 * thread and report false; an Ask dialog's answer updates _ackSet, and a refusal clears the whole
 * cache.
 */
using System;
using System.Collections.Generic;
using System.Text;
using sydeTix.EPcmdHelper;
using sydeTix.Localizer;
using sydeTix.Logger;
using sydeTix.PolicyEnforcer.Config;

namespace sydeTix.PolicyEnforcer
{
    public class UserInteraction
    {
        private readonly IAppLog _log;
        private readonly UserDialog _userDialog;

        /// <summary>
        /// This set is used to cache what user has answered to a certain user interaction dialog
        ///     If set to [clear], prompt a user interaction dialog each time
        ///     If set to [don't ask me again], prompt once
        ///     Otherwise, prompt user interaction as usual
        /// </summary>
        private readonly HashSet<string> _ackSet;

        public UserInteraction(IAppLog log)
        {
            _log = log;
            _ackSet = new HashSet<string>();
            _userDialog = new UserDialog(_log);
        }

        /// <summary>
        /// Empty the acknowledge set so that we ask again for any pair of UserInteraction and Action
        /// </summary>
        public void ClearCachedAnswers()
        {
            _ackSet.Clear();
        }

        /// <summary>
        /// Returns the live set itself, so changes made by the caller affect later prompts.
        /// </summary>
        public HashSet<string> GetCachedAnswers()
        {
            return _ackSet;
        }

        public bool PerformUserInteraction(IEnumerable<Condition> failedConditions)
        {
            // A null list means nothing to report and counts as allowed to proceed.
            if (failedConditions == null)
            {
                return true;
            }

            // Get message and ask types from failed conditions
            var userInteractionType = UserInteractionType.Ask; // default to ask
            string userMessage = string.Empty;
            var msgBuilder = new StringBuilder();
            // Keys of the Ask prompts in this call: a condition's key for its own interaction, and
            // the key plus '.Remediation' for its remediation's.
            var curAckSet = new HashSet<string>();
            string locale;
            // The locale is fetched once and used for every lookup; message fields hold resource
            // ids that are resolved through the active profile's localizer.
            EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.UI.GetUserLocale", out locale);

            Localize loc = new Localize(sydeTix.galroLor.ActivePath.GetActiveProfilePath());
            foreach (var condition in failedConditions)
            {
                // Get the message for condition item
                var cUser = condition.Action.UserInteraction;
                // Any non-Ask type overrides the Ask default, and when several conditions set one,
                // the last one seen wins.
                if (cUser == null) continue;
                if (cUser.Type == UserInteractionType.Ask)
                {
                    curAckSet.Add(condition.Key);
                }
                else
                {
                    userInteractionType = cUser.Type;
                }
                if (!string.IsNullOrEmpty(cUser.Message))
                {
                    string message = string.Empty;
                    // read localized message
                    loc.GetResourceByID(locale, cUser.Message, out message);
                    msgBuilder.AppendLine(message);
                }
            }

            // A second pass gathers remediation prompts, so all condition messages come before all
            // remediation messages in the dialog.
            foreach (var condition in failedConditions)
            {
                // Gets the message for condition.Action.Remediation item
                var rem = condition.Action.Remediation;
                if (rem == null) continue;

                var remUser = rem.UserInteraction;
                if (remUser == null) continue;
                if (remUser.Type == UserInteractionType.Ask)
                {
                    curAckSet.Add(RemediationKey(condition));
                }
                else
                {
                    userInteractionType = remUser.Type;
                }

                if (!string.IsNullOrEmpty(remUser.Message))
                {
                    string message = string.Empty;
                    loc.GetResourceByID(locale, remUser.Message, out message);
                    msgBuilder.AppendLine(message);
                }
            }

            // The dialog is skipped only when the type is still Ask and every prompt was accepted
            // earlier; an empty set is a subset, so conditions without interactions pass without
            // any dialog.
            if (userInteractionType == UserInteractionType.Ask
                && curAckSet.IsSubsetOf(_ackSet))
            {
                return true;
            }

            // The closing verdict is appended after all condition and remediation messages.
            string verdict = GetVerdict(userInteractionType);
			msgBuilder.AppendLine(verdict);
            userMessage = msgBuilder.ToString();

            _log.Info("PerformUserInteraction: type={0}, msg={1}", 
                userInteractionType, userMessage);

            // Show user interaction dialog
            if (userInteractionType == UserInteractionType.Inform
                || userInteractionType == UserInteractionType.Inform_ToolTip)
            {
                // Inform types do not wait for the user: the dialog runs on its own thread and the
                // method returns false immediately.
                var dialog = ManagedThread.CreateThread("EnfUIResponse", () =>
                                                                       {
                                                                           _userDialog.Show(
                                                                               userInteractionType,
                                                                               userMessage);
                                                                       }
                    );
                dialog.Start();
                return false;
            }

            // Blocks until the user answers. Acceptance adds this call's keys to the cache;
            // refusal empties it, so every prompt is asked again next time.
            var acked = _userDialog.Show(userInteractionType, userMessage);
            if (acked)
            {
                Logic.Assert(userInteractionType == UserInteractionType.Ask);
                _ackSet.UnionWith(curAckSet);
            }
            else
            {
                _ackSet.Clear();
            }
            return acked;
        }

        private string RemediationKey(Condition cond)
        {
            return cond.Key + ".Remediation";
        }

        /// <summary>
        /// Picks the closing line by type: a question for Ask, one statement for both Inform types,
        /// and an error text for any other type.
        /// </summary>
        private string GetVerdict(UserInteractionType userInteractionType)
        {
            string verdict;

            switch (userInteractionType)
            {
                case UserInteractionType.Ask:
                    verdict = EnforcerEPCmdProxy.Instance.GetResource("AskMessage",
                                                                        "Are you sure you want to continue with your connection?");
                    break;
                case UserInteractionType.Inform:
                case UserInteractionType.Inform_ToolTip:
                    verdict = EnforcerEPCmdProxy.Instance.GetResource("InformMessage",
                                                                        "As a result, the connection cannot be completed.");
                    break;
                default:
                    verdict = @"Error: Unknown UserInteractionType";
                    break;
            }
            return verdict;
        }
    }
}
