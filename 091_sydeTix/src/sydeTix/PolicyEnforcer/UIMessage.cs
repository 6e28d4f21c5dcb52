/*
 * Thin wrapper that shows policy messages through the enforcer command proxy, passing the button
 * and icon enum names as strings along with a caption taken from resources.
 */
using System.Windows.Forms;
using sydeTix.Logger;
using sydeTix.PolicyEnforcer.Config;

namespace sydeTix.PolicyEnforcer
{
    class UIMessage
    {
        private readonly IAppLog _log;

        public UIMessage(IAppLog log)
        {
            _log = log;
        }

        /// <summary>
        /// Returns whatever text the proxy reports for the reply; Inform discards that text.
        /// </summary>
        public string Ask(string msg, MessageBoxButtons button, MessageBoxIcon icon, uint timeout)
        {
            return EnforcerEPCmdProxy.Instance.UiMessageBoxEx(msg, MessageBoxCaption, button.ToString(), icon.ToString(), timeout);
        }

        public void Inform(string msg, MessageBoxButtons button, MessageBoxIcon icon, uint timeout)
        {
            EnforcerEPCmdProxy.Instance.UiMessageBoxEx(msg, MessageBoxCaption, button.ToString(), icon.ToString(), timeout);
        }

        public void InformTooltip(string msg, MessageBoxIcon icon)
        {
            EnforcerEPCmdProxy.Instance.UiMessageToast(msg, MessageBoxCaption, icon.ToString());
        }

        /// <summary>
        /// Looked up on every use, with "Policy Enforcer" passed to GetResource as the fallback
        /// text.
        /// </summary>
        private string MessageBoxCaption
        {
            get {
                return EnforcerEPCmdProxy.Instance.GetResource("MessageBoxCaption", "Policy Enforcer");
            }
        }
    }
}
