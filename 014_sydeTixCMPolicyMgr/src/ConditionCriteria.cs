/*
 * Evaluates one configured condition against network parameters. Initialize builds the operator
 * from the condition and collects each variable's non-empty value as a right operand. IsSatisfied
 * reads the left value from the current parameters and hands both to the operator, so it needs a
 * prior successful Initialize.
 */
namespace sydeTix.CMPolicyMgr
{
    using sydeTix.Constants;
    using sydeTix.BasicStructs;
    using sydeTix.Logger;
    using sydeTix.ConfigMgr;
    using sydeTix.EventDispatchAndSink;
    using sydeTix.EngineDefinitions;
    using sydeTix.MobilityServiceDataAccess;

    public class ConditionCriteria : ICriteria
    {
        IVariable _loperand;
        string[] _roperand;
        IOperator _conditionalOperator;

        public bool Initialize(Condition c)
        {
            if (c != null)
            {
                _conditionalOperator = OperatorFactory.GetConditionalOperator(c.Operator);

                if (c.Variables != null)
                {
                    _roperand = new string[c.Variables.Length];
                    int count = 0;
                    foreach (Variable var in c.Variables)
                    {
                        _loperand = VariablesFactory.GetVariable(var);

                        if (!string.IsNullOrEmpty(var.Value))
                        {
                            _roperand[count++] = var.Value;
                        }

                    }
                    // Success only needs a non-null condition with a Variables array; whether the
                    // operator or the variable could be built is not checked.
                    return true;
                }
            }
            return false;
        }

        public bool IsSatisfied(CCParams networkParams)
        {
            string loperand = string.Empty;
            string[] roperand = _roperand;

            if (_loperand != null)
            {
                // Without a left variable the operator still runs, with an empty string as the
                // left value.
                loperand = _loperand.GetValue(networkParams);
            }

            return _conditionalOperator.Execute(loperand, roperand);

        }

        public bool Uninitialize()
        {
            _loperand = null;
            _conditionalOperator = null;
            _roperand = null;
            return true;
        }
    }
}
