using System;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.BasicStructs;

namespace iMobility.Util
{
    /// <summary>
    /// Sends user prompts to the remote UI over the named pipe as space-separated text commands and
    /// maps the text reply to an enum.
    /// </summary>
    class UIClientHelper
    {
        public enum UserConsent { OK, DECLINED };

        private readonly static AppLog _log = new AppLog();
        private readonly static String wifikey_cmd = "wifikey ";
        private readonly static String showbl_cmd = "showbl";
        private readonly static String closebl_cmd = "closebl";
        private readonly static String consent_cmd = "consent ";
        private readonly static String credentials_cmd = "credentials ";
        private readonly static String options_cmd = "options";
        private readonly static String help_cmd = "help";
        private readonly static String dialup_cmd = "dialup";

        /// <summary>
        /// Prompt the user to enter key for a secure wifi network
        /// </summary>
        /// <param name="NetworkName"> Network SSID for the connected network on which the user is prompted for the key </param>
        /// <param name="MediaType"> Media type for the connected network on which the user is prompted for the key </param>
        /// <param name="AdapterId">AdapterId of the network on which the key is being set</param>
        /// <returns>EnumAuthAction </returns>        
        public static EnumAuthAction ShowWiFiKeyRequired(string NetworkName, EnumMediaType MediaType,
            AdapterId AdapterId)
        {
            var output = new System.Text.StringBuilder();

            // Fields are joined with single spaces and not quoted, so a network name that contains
            // spaces becomes several tokens on the receiving side.
            var cmd = wifikey_cmd + NetworkName + " " + MediaType + " " + AdapterId;
            _log.Info("cmd:" + cmd);

            //Default return:
            var result = EnumAuthAction.Cancel;           

            int retCode = UIPipeClientHelper.ExecuteCommand(cmd, ref output);

            _log.Info("ExecuteCommand: result:{0}", retCode);

            // Any non-OK code (pipe error, timeout, Win32 error) leaves the Cancel default in
            // place.
            if (retCode == UIPipeClientHelper.ReturnOK)
            {
                string outresult = output.ToString();
                // Replies are matched exactly and are case-sensitive; "proceed" falls through to
                // the default and counts as Cancel.
                switch (outresult)
                {
                    case "Proceed":
                        _log.Info("Result received: {0}", outresult);
                        result = EnumAuthAction.ProceedToConnect;
                        break;
                    case "Ignore":
                        result = EnumAuthAction.Ignore;
                        break;
                    case "Cancel":
                        result = EnumAuthAction.Cancel;
                        break;
                    default:
                        // Server error or something different - assume cancel
                        result = EnumAuthAction.Cancel;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Show the in-house browser [show BL]
        /// </summary>
        /// <param name="url">Optional page to open</param>
        public static void ShowBrowserLogin(string url = null)
        {
            // With no URL, the bare command is sent without a trailing space.
            if (url == null)
            {
                UIPipeClientHelper.ExecuteCommand(showbl_cmd);
                return;
            }

            UIPipeClientHelper.ExecuteCommand(showbl_cmd + " " + url);
        }

        /// <summary>
        /// Close the browser login page if it's already visible. [closebl]
        /// </summary>
        public static void CloseBrowserLogin()
        {
            UIPipeClientHelper.ExecuteCommand(closebl_cmd);
        }

        /// <summary>
        /// Display the options dialog
        /// </summary>
        public static void ShowOptionsDialog()
        {
            UIPipeClientHelper.ExecuteCommand(options_cmd);
        }

        /// <summary>
        /// Display help dialog
        /// </summary>
        public static void ShowHelpDialog()
        {
            UIPipeClientHelper.ExecuteCommand(help_cmd);
        }

        /// <summary>
        /// Display dialup dialog
        /// </summary>
        public static void ShowDialupDialog()
        {
            UIPipeClientHelper.ExecuteCommand(dialup_cmd);
        }

        /// <summary>
        /// Ask the user if someone tries to enforce
        /// </summary>
        public static UserConsent AskUserConsent(string userMessage)
        {
            // The consent reply must be exactly "ok"; anything else, including "OK" or an empty
            // reply, is treated as DECLINED.
            int retCode = 0;
            System.Text.StringBuilder output = new System.Text.StringBuilder();
            UserConsent result = UserConsent.DECLINED;

            retCode = UIPipeClientHelper.ExecuteCommand(consent_cmd + userMessage, ref output);

            if (retCode == UIPipeClientHelper.ReturnOK)
            {
                switch (output.ToString())
                {
                    case "ok":
                        result = UserConsent.OK;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Prompt the user for account credentials
        /// </summary>
        public static EnumAuthAction ShowCredentialsDialog(string acctName , bool isVPN, bool onlyUsernameDomain)
        {
            System.Text.StringBuilder output = new System.Text.StringBuilder();

            // The bools are sent as "True" or "False", the form produced by bool.ToString().
            var cmd = credentials_cmd + acctName + " " + isVPN + " " + onlyUsernameDomain;

            var result = EnumAuthAction.Cancel;

            var retCode = UIPipeClientHelper.ExecuteCommand(cmd, ref output);

            if (retCode == UIPipeClientHelper.ReturnOK)
            {
                // Only "Proceed" gives ProceedToConnect; every other reply and every failure gives
                // Cancel.
                switch (output.ToString())
                {
                    case "Proceed":
                        result = EnumAuthAction.ProceedToConnect;
                        break;
                }
            }

            return result;
        }
    }
}
