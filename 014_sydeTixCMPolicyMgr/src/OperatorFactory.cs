/*
 * Turns configured operator enum values into new operator objects: GetLogicalOperator covers AND,
 * NOT and OR, and GetConditionalOperator covers the comparison and list tests. Each call returns a
 * fresh instance, and any enum value without a case returns null, which callers must check before
 * they call Execute.
 */
using sydeTix.ConfigMgr;

namespace sydeTix.CMPolicyMgr
{
    internal class OperatorFactory
    {
        /// <summary>
        /// Returns ILogicalOperator instance
        /// </summary>
        /// <param name="lop">operator type</param>
        /// <returns>instance of ILogicalOperator</returns>
        public static IOperator GetLogicalOperator(LogicalOperatorType lop)
        {
            IOperator retVal= null;
            // Example: LogicalOperatorType.NOT yields LogicalNOT, whose Execute ignores its right
            // operand.
            switch (lop)
            {
                case LogicalOperatorType.AND:
                    retVal = new LogicalAND();
                    break;
                case LogicalOperatorType.NOT:
                    retVal = new LogicalNOT();
                    break;
                case LogicalOperatorType.OR:
                    retVal = new LogicalOR();
                    break;
                // Unlisted values leave retVal null.
                default:
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Returns a conditional operator instance for the specified type
        /// </summary>
        /// <param name="op">operator type</param>
        /// <returns>Instance for IConditionalOperator</returns>
        public static IOperator GetConditionalOperator(OperatorType op)
        {
            IOperator retVal= null;
            // Each OperatorType maps to one class; for example, INLIST gives ConditionInList,
            // which checks every array element, while EQUALS checks only the first.
            switch (op)
            {
                case OperatorType.BEGINSWITH:
                    retVal = new ConditionBeginsWith();
                    break;
                case OperatorType.ENDSWITH:
                    retVal = new ConditionEndsWith();
                    break;
                case OperatorType.EQUALS:
                    retVal = new ConditionEquals();
                    break;
                case OperatorType.GREATERTHAN:
                    retVal = new ConditionGreaterThan();
                    break;
                case OperatorType.GREATERTHANEQUALS:
                    retVal = new ConditionGreaterThanEquals();
                    break;
                case OperatorType.INLIST:
                    retVal = new ConditionInList();
                    break;
                case OperatorType.LESSTHAN:
                    retVal = new ConditionLessThan();
                    break;
                case OperatorType.LESSTHANEQUALS:
                    retVal = new ConditionLessThanEquals();
                    break;
                case OperatorType.NOTEQUALS:
                    retVal = new ConditionNotEquals();
                    break;
                case OperatorType.NOTINLIST:
                    retVal = new ConditionNotInList();
                    break;
                case OperatorType.BINARYAND:
                    retVal = new ConditionBinaryAND();
                    break;
                // An unrecognised OperatorType returns null rather than throwing.
                default:
                    break;
            }

            return retVal;
        }
    }
}
