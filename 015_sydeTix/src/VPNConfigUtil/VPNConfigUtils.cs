/*
 * Sends VPN Assistant commands and clears the stored VPN credentials. Each of the three command
 * methods builds a "name param" string and runs it through EPCmdProxy.Instance.ExecuteEPCmd. Each
 * logs a non-zero return code at Info and logs any exception, and each tolerates a null log.
 * ResetUserDefAccountParams loads the reserved VPN account from MultiAccountMgr and blanks its
 * credential attributes. It then writes the account back.
 */
using System;
using sydeTix.Constants;
using System.Net.NetworkInformation;
using sydeTix.ConfigMgr;
using sydeTix.EngineConfigData;
using sydeTix.EPcmdHelper;
using sydeTix.VPNConfigUtil;
using sydeTix.Logger;
using sydeTix.Shared.MultiUserAccount;
using sydeTix.Shared;
using sydeTix.EngineDefinitions;

namespace sydeTix.VPNConfigUtil
{
    internal class VPNConfigUtils
    {
        /// <summary>
        /// Fires the complete reload command so the VPN Assistant
        /// gets updated
        /// </summary>
        public static void FireVPNConfigurationReload(IAppLog log)
        {
            try
            {
                string outputStr;
                string epCmdName = "sydeTix.VPNAssistant.OnUpdateReload";
                string epCmdParam = "Updater.CompleteReload.Profile";
                // The command output is read into outputStr but not used. Only the return code
                // decides whether anything is logged.
                int errorCode = EPCmdProxy.Instance.ExecuteEPCmd(epCmdName + " " + epCmdParam, out outputStr);
                if (errorCode != 0 && log != null)
                {
                    log.Info("VPN configuration could not be reloaded: "
                        + epCmdName + " " + epCmdParam + " failed with error {0}", errorCode);
                }
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.Error(ex);
            }
        }

        public static void FireVPNPluginReload(IAppLog log)
        {
            try
            {
                string outputStr;
                string epCmdName = "sydeTix.VPNAssistant.Reload";
                string epCmdParam = string.Empty;
                // With an empty parameter the sent text is the command name followed by one space.
                int errorCode = EPCmdProxy.Instance.ExecuteEPCmd(epCmdName + " " + epCmdParam, out outputStr);
                if (errorCode != 0 && log != null)
                {
                    log.Info("VPN Plugin could not be reloaded: "
                        + epCmdName + " " + epCmdParam + " failed with error {0}", errorCode);
                }
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.Error(ex);
            }
        }

        public static void SetVPNGateway(string gateway, IAppLog log)
        {
            try
            {
                string outputStr;
                string epCmdName = "sydeTix.VPNAssistant.SetVPNGateway";
                // The gateway is appended as given, without quoting. A null gateway turns into an
                // empty parameter through string concatenation.
                string epCmdParam = gateway;
                int errorCode = EPCmdProxy.Instance.ExecuteEPCmd(epCmdName + " " + epCmdParam, out outputStr);
                if (errorCode != 0 && log != null)
                {
                    log.Info("VPN gateway could not be set: "
                        + epCmdName + " " + epCmdParam + " failed with error {0}", errorCode);
                }
            }
            catch (Exception ex)
            {
                if (log != null)
                    log.Error(ex);
            }
        }

        /// <summary>
        /// Helper method used to reset vpn login/password to empty
        /// </summary>
        public static void ResetUserDefAccountParams()
        {
            AccountInfo vpnAccount = new AccountInfo();
            // Nothing happens when the reserved account is not found. UpdateAccount below runs
            // only after a successful lookup.
            if (MultiAccountMgr.Instance.GetAccount("$sydeTixReservedVPNAccount$", ref vpnAccount))
            {
                IAccountAttribute attribute = null;
                if (vpnAccount.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_PASSWORD, out attribute))
                {
                    attribute.Value = string.Empty;
                }
                // The variable is reset before each lookup so a stale attribute is never reused.
                // Only attributes present on the account are blanked, and missing ones are
                // skipped.
                attribute = null;
                if (vpnAccount.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_USERNAME, out attribute))
                {
                    attribute.Value = string.Empty;
                }
                attribute = null;
                if (vpnAccount.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_PIN, out attribute))
                {
                    attribute.Value = string.Empty;
                }
                attribute = null;
                if (vpnAccount.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_TOKEN, out attribute))
                {
                    attribute.Value = string.Empty;
                }
                attribute = null;
                if (vpnAccount.m_AccountAttributes.TryGetValue(ENUMACCOUNTATTRIBUTE.ATTR_DOMAIN, out attribute))
                {
                    attribute.Value = string.Empty;
                }
                // The blanked attributes are written back through UpdateAccount, so the change is
                // persisted by the account manager.
                MultiAccountMgr.Instance.UpdateAccount(vpnAccount);
            }
        }
    }
}
