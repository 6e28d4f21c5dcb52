/*
 * Maps a configured Method's name to a new instance of the matching cost-control method class and
 * initializes it with the method's Parameter and Type. Each call builds a fresh object, so callers
 * never share instances, and a null Method or an unlisted name yields null.
 */
using System;
using sydeTix.ConfigMgr;

namespace sydeTix.CMPolicyMgr
{
    /// <summary>
    /// Generate instance of available methods
    /// </summary>
    internal class MethodsFactory
    {
        /// <summary>
        /// Returns method for the specified parameter
        /// </summary>
        /// <param name="m">method type</param>
        /// <returns>method instance</returns>
        public static IMethod GetMethod(Method m)
        {
            // Stays null for a null Method or for a name the switch does not list.
            IMethod method = null;

            if (m == null)
                return method;

            switch (m.Name)
            {
                case EnumMethodNameType.ASK_USER:
                    method = new MethodAskUser();
                    break;
                case EnumMethodNameType.ENFORCE_USAGE_LIMIT:
                    method = new MethodEnforceUsageLimit();
                    break;
                case EnumMethodNameType.POST_BLOCK:
                    method = new MethodPostBlock();
                    break;
                case EnumMethodNameType.WIFI_USAGE_LIMIT:
                    method = new MethodWiFiUsageLimit();
                    break;
                case EnumMethodNameType.SORT_TO_TOP:
                    method = new MethodSortToTop();
                    break;
                case EnumMethodNameType.DISABLE_OTHER_CONNECTIONS:
                    method = new MethodDisableAllOtherConnections();
                    break;
                case EnumMethodNameType.RENAME:
                    method = new MethodRename();
                    break;
                case EnumMethodNameType.DO_NOT_SHOW:
                    method = new MethodDoNotShow();
                    break;
                case EnumMethodNameType.SHOW_AS_DISABLED:
                    method = new MethodShowAsDisabled();
                    break;
                case EnumMethodNameType.DISABLE_AUTO_CONNECT:
                    method = new MethodDisableAutoConnect();
                    break;
                case EnumMethodNameType.ANNOTATE:
                    method = new MethodAnnotate();
                    break;
                case EnumMethodNameType.WARN_SESSION_TIMEOUT:
                    method = new MethodWarnSessionTimeout();
                    break;
                case EnumMethodNameType.WARN_DISCONNECT_SESSION_TIMEOUT:
                    method = new MethodWarnDisconnectSessionTimeout();
                    break;
                case EnumMethodNameType.IGNORE_AM_I_ON:
                    method = new MethodIgnoreAmIOn();
                    break;
                case EnumMethodNameType.APPLY_NETWORK_PROFILE:
                    method = new MethodApplyNetworkProfile();
                    break;
                // Unlisted names leave method null, so Initialize is never called for them.
                default:
                    break;
            }

            // The same instance is returned whatever Initialize reports.
            if (method != null && method.Initialize(m.Parameter, m.Type) == true)
                return method;

            return method;
        }
    }
}
