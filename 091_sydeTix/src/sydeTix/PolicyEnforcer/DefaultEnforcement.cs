/*
 * Turns the default policy's conditions into a dictionary keyed by each Condition's Key.
 * Categories are added in this order: security category, known app, required process, required
 * service, expression. A null Default or Conditions leaves the dictionary empty rather than null.
 */
using System;
using System.Collections.Generic;
using sydeTix.PolicyEnforcer.Config;

namespace sydeTix.PolicyEnforcer
{
    class DefaultEnforcement
    {
        readonly Logger.IAppLog _log;
        public readonly Dictionary<String, Condition> Conditions;

        public DefaultEnforcement(Logger.IAppLog log, PolicyEnforcerConfig cfg) {
            _log = log;

            Conditions = new Dictionary<String, Condition>();
            PolicyEnforcerConfigDefault defaultPolicyInst = cfg.Default;
            if (defaultPolicyInst == null)
                return;

            PolicyEnforcerConfigDefaultConditions cond = defaultPolicyInst.Conditions;
            if (cond == null)
                return;

            ConditionType[] sourceArray;
            // sourceArray is typed as the base ConditionType[], and each foreach casts its items
            // back to the category's concrete type.
            if ((sourceArray = cond.ConditionSecurityCategory) != null) {
                foreach (ConditionSecurityCategory item in sourceArray) {
                    AddCondition(item, Conditions);
                }
            }

            if ((sourceArray = cond.ConditionKnownApp) != null) {
                foreach (ConditionKnownApp item in sourceArray) {
                    AddCondition(item, Conditions);
                }
            }

            if ((sourceArray = cond.ConditionRequiredProcess) != null) {
                foreach (ConditionRequiredProcess item in sourceArray) {
                    AddCondition(item, Conditions);
                }
            }

            if ((sourceArray = cond.ConditionRequiredService) != null) {
                foreach (ConditionRequiredService item in sourceArray) {
                    AddCondition(item, Conditions);
                }
            }

            if ((sourceArray = cond.ConditionExp) != null) {
                foreach (ConditionExp item in sourceArray) {
                    AddCondition(item, Conditions);
                }
            }
        }

        void AddCondition(ConditionType condition, Dictionary<String, Condition> conditions)
        {
            Condition theCondition = new Condition(condition);
            // Dictionary.Add throws ArgumentException on a repeated key, so two conditions
            // producing the same Key make the constructor throw.
            Conditions.Add(theCondition.Key, theCondition);
        }
    }
}
