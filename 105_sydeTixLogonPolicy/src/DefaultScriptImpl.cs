/*
 * Runs the default logon scripts. It collects the scripts configured on the user's profile and
 * those from policy, both read through the shared AD helper, into one list and hands it to a new
 * ScriptEngine. User entries come first and policy entries are appended after them. Failures are
 * logged, and Execute reports false only when an exception escapes collection or execution.
 */
using System;
using System.Collections;
using sydeTix.Logger;


namespace sydeTix.LogonPolicy
{
    internal class DefaultScriptImpl : ILogonScript
    {
        #region members

        private IAppLog _log;
        private IADHelper _adHelper;

        #endregion

        #region Create/Destroy
        public DefaultScriptImpl(IAppLog log, IADHelper adHelper)
        {
            _log = log;
            _adHelper = adHelper;
        }
        #endregion

        public bool Execute()
        {
            try
            {
                ArrayList alScriptList = GetDefaultScripts();
                // A null or empty list skips creating the engine, and Execute still returns true.
                if ((null != alScriptList) && (alScriptList.Count > 0))
                {
                    IScriptEngine scriptEngine = new ScriptEngine(_log);
                    scriptEngine.Execute(alScriptList);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return (false);
            }

            return true;
        }

        #region private methods

        private ArrayList GetDefaultScripts()
        {
            ArrayList userScriptList = new ArrayList();
            try
            {
                _log.Info("Enumerating script in user profile tab");

                IPolicyScript userImpl = new DefaultUserScript(_log, _adHelper);
                userScriptList = userImpl.GetScriptList();

                // A missing user list is only logged; collection continues with the policy
                // scripts.
                if ((null == userScriptList) || (userScriptList.Count <= 0))
                {
                    _log.Info("Valid USER based script is NOT available/configured");
                }

                _log.Info("Enumerating policy based scripts");

                IPolicyScript policyImpl = new DefaultPolicyScript(_log, _adHelper);
                ArrayList policyScriptList = policyImpl.GetScriptList();

                if ((null != policyScriptList) && (policyScriptList.Count > 0))
                {
                    AppendList(ref userScriptList, policyScriptList);
                }
                else
                {
                    _log.Info("Valid POLICY based script is NOT available/configured");
                }

                return userScriptList;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            // Reached only after a logged exception. It returns the list as it stood at that
            // point, which starts as an empty ArrayList.
            return userScriptList;
        }

        /// <summary>
        /// Copies the src items onto the end of dest in their original order; the result is always
        /// true.
        /// </summary>
        private bool AppendList(ref ArrayList dest, ArrayList src)
        {
            for (int j = 0; j < src.Count; j++)
            {
                dest.Add(src[j]);
            }
            return true;
        }
        #endregion
    }
}
