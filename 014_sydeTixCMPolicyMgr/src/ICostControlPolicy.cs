/*
 * Policy whose Execute takes networkParams by value, but alerts by ref, so it can replace the
 * list.
 */
using System.Collections.Generic;

namespace sydeTix.CMPolicyMgr
{
    public interface ICostControlPolicy : ICMPolicyImpl
    {
        bool Execute(CCParams networkParams, ref List<UserAlerts> alerts);
    }
}
