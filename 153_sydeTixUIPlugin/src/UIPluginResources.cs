namespace sydeTix.UIPlugin
{
    /// <summary>
    /// Texts the UI plug-in answers with: GetInfo lists every command; a command's block (its
    /// "sydeTix.UI.&lt;Command&gt; ..." line up to the next "--------" line) is its /? help.
    /// </summary>
    internal static class UIPluginResources
    {
        internal const string GetInfo =
            "sydeTix.UI.MessageBox \"<message>\" [\"<title>\" [<buttons> [<icon>]]]\n" +
            "Shows a message box and answers the button pressed (OK, Cancel, Yes, No, Timeout or Error).\n" +
            "buttons: OK, OKCancel, YesNo, YesNoCancel; icon: None, Error, Information, Question, Warning.\n" +
            "--------\n" +
            "sydeTix.UI.MessageBoxEX [\"<message>\"] [/message \"<text>\"] [/caption \"<title>\"] [/buttons <buttons>] [/icon <icon>] [/defaultResult <button>] [/autodismiss <time>] [/resultVar <variable>] [/noAutoReset] [/topMost] [/showAgain]\n" +
            "Shows a message box; with /showAgain the answer is <Result><Button>..</Button><ShowAgain>..</ShowAgain></Result>,\n" +
            "with /resultVar it goes to that bus variable. time: milliseconds, or a number with h, m or s.\n" +
            "--------\n" +
            "sydeTix.UI.MessageToast \"<message>\" [\"<title>\" [<icon>]]\n" +
            "Shows a toast that closes by itself.\n" +
            "--------\n" +
            "sydeTix.UI.MessageToastEx [\"<message>\"] [/message \"<text>\"] [/caption \"<title>\"] [/icon <icon>] [/autodismiss <time>]\n" +
            "Shows a toast; links in the message make it a hyperlink toast.\n" +
            "--------\n" +
            "sydeTix.UI.MessageComboBox [\"<message>\"] [/caption \"<title>\"] /options <option> [<option> ...] [/autodismiss <time>] [/resultVar <variable>]\n" +
            "Lets the user pick one option and answers it.\n" +
            "--------\n" +
            "sydeTix.UI.ProgressDialog [\"<message>\"] [/caption \"<title>\"] [/indeterminate | /minimum <n> /maximum <n>] [/position <n>] [/hasCloseButton] [/close]\n" +
            "Opens, updates or closes the progress window.\n" +
            "--------\n" +
            "sydeTix.UI.ShowInDetailsSection \"<message>\"\n" +
            "Shows the message in the details section of the main window.\n" +
            "--------\n" +
            "sydeTix.UI.GenericDialog \"<assembly file>\" \"<page class>\"\n" +
            "Shows the page of that class in a dialog window.\n" +
            "--------\n" +
            "sydeTix.UI.ShowCredentials <variable>\n" +
            "Prompts for the credentials the bus variable describes.\n" +
            "--------\n" +
            "sydeTix.UI.CredentialsDialog <account> <variable>\n" +
            "Prompts for the account's credentials; the user name (or Error) is set in the bus variable.\n" +
            "--------\n" +
            "sydeTix.UI.ShowVPNGatewayPrompt <arguments>\n" +
            "Asks the user for the VPN gateway.\n" +
            "--------\n" +
            "sydeTix.UI.ShutdownForUpdate (no arguments)\n" +
            "Closes the user interface for a software update.\n" +
            "--------\n" +
            "sydeTix.UI.GetUserLocale (no arguments)\n" +
            "Answers the user's locale.\n" +
            "--------\n" +
            "sydeTix.UI.SetUserLocale <locale>\n" +
            "Sets the user's locale, e.g. en-US, and the machine's default.\n" +
            "--------\n" +
            "sydeTix.UI.SetUserLocaleToSystem <locale>\n" +
            "Sets the machine's default locale.\n" +
            "--------\n" +
            "sydeTix.UI.Maximize (no arguments)\n" +
            "Shows the main window.\n" +
            "--------\n" +
            "sydeTix.UI.Minimize (no arguments)\n" +
            "Hides the main window.\n" +
            "--------\n";
    }
}
