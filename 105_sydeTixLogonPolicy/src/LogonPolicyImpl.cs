/*
 * Carries out three logon policies: the password expiry warning, logon scripts and the group
 * policy refresh. Initialize must run first, because it creates and loads the configuration that
 * every Execute method reads. Before a successful load, reading the configuration throws, and each
 * method's catch only logs it. Each Execute method first checks its feature's Enabled flag. The
 * script and group policy methods also require the connected media to appear in that feature's
 * preferred media list.
 */
using System;
using sydeTix.Logger;
using sydeTix.EPcmdHelper;
using System.Windows.Forms;

namespace sydeTix.LogonPolicy
{
    internal class LogonPolicyImpl : ILogonPolicy
    {
        private readonly AppLog _log;
        private ILogonPolicyConfig _cfg;

        public LogonPolicyImpl(AppLog log)
        {
            _log = log;
        }

        #region ILogonPolicy

        public bool Initialize()
        {
            bool retValue = false;

            _cfg = new LogonPolicyConfig(_log);

            // _cfg is never null right after construction, so the result depends on
            // LoadConfiguration, which logs its own failure reasons.
            if ((null == _cfg) || (!_cfg.LoadConfiguration()))
            {
                _log.Info("Loading configuration file failed");
                retValue = false;
            }
            else
            {
                retValue = true;
            }

            return retValue;
        }

        public void ExecutePasswordExpire(IADHelper adHelper)
        {
            try
            {
                if (!_cfg.ConfigurationData.PasswordExpiration.Enabled)
                {
                    _log.Info("Password expire validatation feature not enabled ");
                    return;
                }

                int daysRemaining;

                IPasswordExp pwdExpHandler = new PasswordExpireImpl(_log, adHelper);

                // Only a successful lookup can lead to a notice. A false result, such as for a
                // never-expiring password or missing AD data, shows nothing.
                if (pwdExpHandler.GetPasswordRemainingDays(out daysRemaining))
                {
                    // Example: with NotifyDays set to 14, 10 remaining days shows the notice and
                    // 20 does not. A negative count for an already expired password also passes
                    // this test.
                    if (daysRemaining <= _cfg.ConfigurationData.PasswordExpiration.NotifyDays)
                    {
                        string strText = _cfg.ConfigurationData.PasswordExpiration.NotifyMessage;

                        if (string.IsNullOrEmpty(strText) )
                        {
                            strText = @"Your password is going to expire in {0} days";
                        }

                        // Only a message with a {0} placeholder gets the day count; for example,
                        // the default becomes "Your password is going to expire in 10 days". A
                        // configured message without the placeholder is shown unchanged.
                        if (strText.Contains("{0}"))
                        {
                            strText = string.Format(strText, daysRemaining);
                        }

                        string strTitle = _cfg.ConfigurationData.PasswordExpiration.NotifyWindowTitle;
                     
                        if (string.IsNullOrEmpty(strTitle))
                        {
                            strTitle = "Domain Password Expiration Notice";
                        }

                        EPCmdProxy.Instance.UIMessageBoxNoAutoReset(strText, strTitle, MessageBoxButtons.OK.ToString(), MessageBoxIcon.Warning.ToString(), 0);
                    }
                }
            }
            catch(Exception ex)
            {
                _log.Error(ex);
            }
        }

        public void ExecuteLogonScript(IADHelper adHelper)
        {
            try
            {
                if (!_cfg.ConfigurationData.LogonScriptData.Enabled)
                {
                    _log.Info("Logon script feature is not enabled");
                    return;
                }

                _log.Info("Logon script feature is enabled ...");

                if (!IsMediaTypeSupported(Consts.PolicyType.LogonScript))
                {
                    _log.Info("Configured Media type is not connected to execute logon scripts");
                    return;
                }
                // ScriptType is matched against the enum member names, ignoring case. Any other
                // value matches neither branch, so no script runs.
                if (string.Equals(_cfg.ConfigurationData.LogonScriptData.ScriptType, Consts.scriptType.Default.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    _log.Info("Default script feature is enabled for Logon script");

                    ILogonScript impl = new DefaultScriptImpl(_log, adHelper);
                    impl.Execute();
                }
                else if (string.Equals(_cfg.ConfigurationData.LogonScriptData.ScriptType, Consts.scriptType.Alternate.ToString(), StringComparison.OrdinalIgnoreCase))
                {
                    _log.Info("Alternate script feature is enabled for Logon script");

                    string filePath = _cfg.ConfigurationData.LogonScriptData.AlternatePath;

                    ILogonScript impl = new AlternateScriptImpl(_log, filePath);
                    impl.Execute();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        public void ExecuteGroupPolicy()
        {
            try
            {
                if (!_cfg.ConfigurationData.GPUpdate.Enabled)
                {
                    _log.Info("Group policy feature not enabled");
                    return;
                }

                _log.Info("Group policy execution feature enabled ...");


                if (!IsMediaTypeSupported(Consts.PolicyType.GroupPolicy))
                {
                    _log.Info("Configured Media type is not connected to execute Group Policy");
                    return;
                }

                // GroupPolicy picks the XP or Vista handler and blocks until its GPUpdate run
                // ends.
                IGroupPolicy impl = new GroupPolicy(_log);
                impl.Execute();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        #endregion //ILogonPolicy

        #region private methods

        /// <summary>
        /// Picks the preferred media list for the given policy type and returns true if any trimmed
        /// entry matches the connected media, ignoring case. For example, an entry " LAN " matches
        /// a reported "lan". An empty connected media value returns false before the list is read.
        /// </summary>
        private bool IsMediaTypeSupported(Consts.PolicyType type)
        {
            IConnectedMedia mediaHelper = new ConnectedMedia(_log);

            System.Collections.ArrayList list = null;

            if (type == Consts.PolicyType.LogonScript)
                list = _cfg.ConfigurationData.LogonScriptData.PreferredMediaList;
            else if (type == Consts.PolicyType.GroupPolicy)
                list = _cfg.ConfigurationData.GPUpdate.PreferredMediaList;

            string connectedMedia = mediaHelper.GetConnectedMedia();

            if (string.IsNullOrEmpty(connectedMedia))
                return false;

            for (int i = 0; i < list.Count; i++)
            {
                string mediaType = list[i].ToString().Trim();
                if (string.Compare(mediaType, connectedMedia, true) == 0)
                    return true;
            }

            return false;
        }

        #endregion
    }
}
