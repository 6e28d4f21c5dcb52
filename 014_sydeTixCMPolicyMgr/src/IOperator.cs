namespace sydeTix.CMPolicyMgr
{
    using System;
    using sydeTix.Constants;
    using sydeTix.BasicStructs;
    using sydeTix.ConfigMgr;
    using sydeTix.CMPolicyMgr;

    public abstract class AbstractConditionalOperator : IOperator
    {
        public abstract bool Execute(object loperand, object roperand);
    }

    /// <summary>
    ///  Class to handle And condition.
    ///  Returns true if the bitwise AND of the numeric left operand and the first right operand is not zero.
    /// </summary>
    public class ConditionBinaryAND : AbstractConditionalOperator
    {
        /// <summary>
        /// The left operand and the first right operand must both parse as Int32. For example, "6"
        /// and "4" give 6 &amp; 4 = 4, so true; "1" and "2" give 0, so false.
        /// </summary>
        public override bool Execute(object loperand, object roperand)
        {
            bool ret = false;

            if (loperand == null || roperand == null)
                return false;

            string leftValue = loperand as string;
            string rightValue = string.Empty;
            string[] conditions = roperand as string[];

            // A right operand that is not a string array leaves rightValue empty, the parse fails, and
            // the result is false.
            if(conditions != null)
                 rightValue = conditions[0];


            int leftNumber = 0 ;
            int rightNumber = 0;

            if (Int32.TryParse(leftValue, out leftNumber) && Int32.TryParse(rightValue, out rightNumber))
            {
                if ((leftNumber & rightNumber) != 0)
                {
                    ret = true;
                }
            }

            return ret;
        }
    }

}
