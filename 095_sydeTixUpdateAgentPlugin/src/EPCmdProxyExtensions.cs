using System;
using System.IO;
using System.Reflection;
using System.Threading;
using sydeTix.EPcmdHelper;
using sydeTix.Localizer;
using sydeTix.PluginConstants;

namespace sydeTix.UpdateAgent.Plugin
{
    /// <summary>
    /// The bus requests the update agent makes through the shared epcmd proxy (033).
    /// </summary>
    internal static class EPCmdProxyExtensions
    {
        private const string CredentialPromptResult = "credUAPromptResult";
        private const int CredentialPromptTimeout = 120000;

        /// <summary>
        /// A bus variable's value; empty when it is not set.
        /// </summary>
        public static string ReadVariable(this EPCmdProxy proxy, string name)
        {
            return proxy.GetBusVariableValue(name, true);
        }

        /// <summary>
        /// The user's translation of a message from Resources-&lt;locale&gt;.xml beside the plug-in,
        /// else the default text.
        /// </summary>
        public static string GetResource(this EPCmdProxy proxy, string id, string defaultValue)
        {
            string value;
            var localize = new Localize(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            return localize.GetResourceByID(id, out value) && !string.IsNullOrEmpty(value) ? value : defaultValue;
        }

        /// <summary>
        /// Sends "Updater.&lt;name&gt;.&lt;service&gt; &lt;arguments&gt;" on the bus, as
        /// "Updater.SpecificReload.Directory a.xml,b.xml".
        /// </summary>
        public static int SendMessage(this EPCmdProxy proxy, string name, string service, string[] arguments, out string result)
        {
            return proxy.ExecuteEPCmd(string.Format("message /send Updater.{0}.{1} {2}", name, service, string.Join(" ", arguments)), out result);
        }

        public static void DisplayToastMessage(this EPCmdProxy proxy, string message, EPCmdProxy.ToastUIIcon icon, string title)
        {
            proxy.MessageToastEx(message: message, title: title, icon: icon);
        }

        /// <summary>
        /// Asks the user, through the UI's credentials dialog, for the account's credentials and
        /// waits for the answer: the dialog's result ("OK" when the user gave them, "Cancel", or
        /// "Error"), empty when none came.
        /// </summary>
        public static string ShowCredentialDialog(this EPCmdProxy proxy, string accountName)
        {
            proxy.ExecuteEPCmd("var /delete " + CredentialPromptResult);
            proxy.ExecuteEPCmd(PluginDefs.PluginCommands.CmdCredentialsBox + " " + accountName + " " + CredentialPromptResult);
            for (int waited = 0; waited < CredentialPromptTimeout; waited += 500)
            {
                string answer = proxy.ReadVariable(CredentialPromptResult);
                if (!string.IsNullOrEmpty(answer))
                    return answer;
                Thread.Sleep(500);
            }
            return string.Empty;
        }

        /// <summary>
        /// Asks the software manager to check for a software update now.
        /// </summary>
        public static int TriggerSoftwareManagerUpdates(this EPCmdProxy proxy)
        {
            return proxy.ExecuteEPCmd(PluginDefs.PluginCommands.CmdSmGetUpdates);
        }
    }
}
