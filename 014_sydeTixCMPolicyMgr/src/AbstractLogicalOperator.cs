/*
 * Common base of LogicalAND, LogicalNOT and LogicalOR; each subclass supplies Execute over two
 * operands.
 */
namespace sydeTix.CMPolicyMgr
{
    public abstract class AbstractLogicalOperator: IOperator
    {
        #region IOperator Members

        public abstract bool Execute(object loperand, object roperand);
        #endregion
    }
}
