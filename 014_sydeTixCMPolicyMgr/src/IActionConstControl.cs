/*
 * Extends IAction with Execute, which evaluates network parameters and may append entries to the
 * caller's alert list.
 */
using System.Collections.Generic;
using sydeTix.ConfigMgr;
using sydeTix.Constants;

namespace sydeTix.CMPolicyMgr
{
    /// <summary>
    /// Interface - IActionCostControl
    /// </summary>
    public interface IActionConstControl : IAction
    {
        bool Execute(CCParams networkParams, ref List<UserAlerts> alerts);
    }
}
