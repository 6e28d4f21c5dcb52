/*
 * Combines two child criteria into one tree node. Initialize builds each side through
 * CriteriaFactory, which may recurse into further LogicalCriteria. IsSatisfied evaluates both
 * children and applies the logical operator to the two results.
 */
namespace sydeTix.CMPolicyMgr
{
    using sydeTix.Constants;
    using sydeTix.BasicStructs;
    using sydeTix.ConfigMgr;
    using sydeTix.CMPolicyMgr;

    public class LogicalCriteria : ICriteria
    {

        ICriteria _loperand;

        ICriteria _roperand;

        IOperator _logicalOperator;

        /// <summary>
        /// Initializes the classs. Returns true on success.
        /// </summary>
        /// <param name="l"></param>
        public bool Initialize(LogicalNodeType l)
        {
            if (l.Left != null)
            {
                _loperand = CriteriaFactory.GetCriteria(l.Left);
            }

            if (l.Right != null)
            {
                _roperand = CriteriaFactory.GetCriteria(l.Right);
            }
                
            _logicalOperator = OperatorFactory.GetLogicalOperator(l.Type);

            // Returns true even when a side could not be built; that side then counts as false in
            // IsSatisfied.
            return true;
        }

        public bool IsSatisfied(CCParams networkParams)
        {
            // Each built child is evaluated before the operator runs, with no short-circuit, and a
            // missing child contributes false.
            bool loperand = false;
            bool roperand = false;

            if (_loperand != null)
            {
                loperand = _loperand.IsSatisfied(networkParams);
            }

            if (_roperand != null)
            {
                roperand = _roperand.IsSatisfied(networkParams);
            }

            return _logicalOperator.Execute(loperand, roperand);
        }

        public bool Uninitialize()
        {
            _loperand = null;
            _roperand = null;
            _logicalOperator = null;
            return true;
        }

    }

}
