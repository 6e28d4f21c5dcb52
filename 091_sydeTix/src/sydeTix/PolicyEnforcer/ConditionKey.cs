/*
 * Builds a string key for a policy condition from its concrete type: a fixed prefix, a colon and
 * one identifying field. For example, a ConditionRequiredService with ServiceName "MySvc" gives
 * "RequiredService:MySvc", and a ConditionTop always gives "Top:".
 */
using System;

using sydeTix.PolicyEnforcer.Config;

namespace sydeTix.PolicyEnforcer
{
    class ConditionKey
    {
        /// <summary>
        /// Types are tested in order and the first match wins; the enum-based keys use the enum's
        /// ToString name.
        /// </summary>
        public String Key(ConditionType cond)
        {
            if ((cond as ConditionTop) != null)
            {
                return "Top" + ":";
            }
            else if ((cond as ConditionSecurityCategory) != null)
            {
                ConditionSecurityCategory secCatCondition = cond as ConditionSecurityCategory;
                SecurityType secInterface = secCatCondition.SecurityType;
                return "SecurityInterface" + ":" + secInterface.ToString();
            }
            else if ((cond as ConditionKnownApp) != null)
            {
                ConditionKnownApp knowAppCondition = (ConditionKnownApp)cond;
                KnownAppType appGrade = knowAppCondition.Type;

                return ("KnownApp" + ":" + appGrade.ToString());
            }
            else if ((cond as ConditionRequiredProcess) != null)
            {
                ConditionRequiredProcess processCondition = (ConditionRequiredProcess)cond;

                return ("RequiredProcess" + ":" + processCondition.FileName);
            }
            else if ((cond as ConditionRequiredService) != null)
            {
                ConditionRequiredService serviceCondition = (ConditionRequiredService)cond;

                return ("RequiredService" + ":" + serviceCondition.ServiceName);
            }
            else if ((cond as ConditionExp) != null)
            {
                ConditionExp expCondition = (ConditionExp)cond;

                // Only the first Text element goes into the key, so expressions that differ only
                // in later elements share a key.
                return ("Exp" + ":" + expCondition.Text[0]);

            }
            else
            {
                // Any other type asserts and yields "unknown". A null cond also reaches this
                // branch, and cond.GetType() then throws NullReferenceException before Assert
                // runs.
                Logger.Logic.Assert(false, "Unhandled ConditionKey Object of type {0}", cond.GetType());
                return "unknown";
            }
        }
    }
}
