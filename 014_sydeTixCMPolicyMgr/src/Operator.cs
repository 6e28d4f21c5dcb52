/*
 * Comparison and boolean operators for conditions. Conditional operators treat the left operand as
 * a string and the right one as a string array, and all but the list tests read only its first
 * element. Text tests lower-case both sides, so they ignore case. The ordering tests parse both
 * sides as Int32 and give false if either side fails to parse. The logical operators run ToString
 * and then bool.TryParse on each operand, and a null required operand makes every operator return
 * false.
 */
using System;

namespace sydeTix.CMPolicyMgr
{
    public class ConditionBeginsWith : AbstractConditionalOperator
    {
        public override bool Execute(object loperand, object roperand)
        {
            bool retVal = false;

            if (loperand == null || roperand == null)
                return false;

            string value1 = loperand as string;
            string value2 = string.Empty;

            string[] values = roperand as string[];
            // If the right operand is not a string array, value2 stays empty, and StartsWith("")
            // is true, so the test passes.
            if (values != null)
                value2 = values[0]; //only select one value any cases

            // Example: "WiFi-Guest" with {"wifi"} gives true; any later array elements are never
            // read.
            if (value1.ToLower().StartsWith(value2.ToLower()))
                retVal= true;

            return retVal;
        }
    }

    /// <summary>
    /// Suffix counterpart of ConditionBeginsWith; by the same empty-string rule, a right operand
    /// that is not an array matches.
    /// </summary>
    public class ConditionEndsWith : AbstractConditionalOperator
    {
        public override bool Execute(object loperand, object roperand)
        {
            bool retVal = false;

            if (loperand == null || roperand == null)
                return false;

            string value1 = loperand as string;
            string value2 = string.Empty;

            string[] values = roperand as string[];
            if (values != null)
                value2 = values[0]; //only select one value any cases

            if (value1.ToLower().EndsWith(value2.ToLower()))
                retVal = true;

            return retVal;
        }
    }

    public class ConditionEquals : AbstractConditionalOperator
    {
        public override bool Execute(object loperand, object roperand)
        {
            bool retVal= false;

            if (loperand == null || roperand == null)
                return false;

            string value1= loperand as string;
            string value2 = string.Empty;

            string[] values = roperand as string[];
            if (values != null)
                value2 = values[0]; //only select one value any cases
                       
            // Example: "MobileData" against {"mobiledata"} is true; a right operand that is not an
            // array matches only an empty left string.
            if (value1.ToLower().Equals(value2.ToLower()))
                retVal = true;

            return retVal;
        }
    }

    /// <summary>
    /// Compares numerically, so "10" &gt; {"9"} is true, unlike an ordinal string comparison.
    /// </summary>
    public class ConditionGreaterThan : AbstractConditionalOperator
    {
        public override bool Execute( object loperand, object roperand)
        {
            bool retVal= false;

            if (loperand == null || roperand == null)
                return false;

            string value1= loperand as string;
            string value2 = string.Empty;

            string[] values = roperand as string[];
            if (values != null)
                value2 = values[0]; //only select one value any cases

            int leftOp=0, rightOp=0;
            // Values such as "1.5", or an empty string from a right operand that is not an array,
            // fail parsing and yield false.
            if (Int32.TryParse(value1, out leftOp) && Int32.TryParse(value2, out rightOp))
            {
                if (leftOp > rightOp)
                    retVal= true;
            }
            
            return retVal;
        }
    }

    public class ConditionGreaterThanEquals : AbstractConditionalOperator
    {
        public override bool Execute(object loperand, object roperand)
        {
            bool retVal = false;

            if (loperand == null || roperand == null)
                return false;

            string lValue = loperand as string;
            string rValue = string.Empty;

            string[] values = roperand as string[];
            if (values != null)
                rValue = values[0]; //only select one value any cases

            int lOperand = 0, rOperand = 0;

            // Same parse rules as GreaterThan, with equality included: "5" >= {"5"} is true.
            if (Int32.TryParse(lValue, out lOperand) && Int32.TryParse(rValue, out rOperand))
            {
                if (lOperand >= rOperand)
                    retVal = true;
            }
            
            return retVal;
        }
    }

    /// <summary>
    /// True when the left string equals any element of the right array, ignoring case.
    /// </summary>
    public class ConditionInList: AbstractConditionalOperator
    {
        public override bool Execute(object loperand, object roperand)
        {
            bool retVal = false;

            if (loperand == null || roperand == null)
                return false;

            string value1= loperand as string;
            string[] values= roperand as string[];

            if (values != null)
                //Iterate through list of strings
                foreach (string val in values)
                {
                    // Stops at the first match, so duplicates in the list change nothing.
                    if (value1.ToLower().Equals(val.ToLower()))
                    {
                        retVal = true;
                        break;
                    }
                }
            
            return retVal;
        }
    }

    public class ConditionLessThan : AbstractConditionalOperator
    {
        public override bool Execute(object loperand, object roperand)
        {
            bool retVal = false;

            if (loperand == null || roperand == null)
                return false;

            string value1= loperand as string;
            string value2 = string.Empty;

            string[] values = roperand as string[];
            if (values != null)
                value2 = values[0]; //only select one value any cases

            int lOperand = 0, rOperand = 0;

            // Example: "3" < {"10"} is true because both sides are compared as integers.
            if (Int32.TryParse(value1, out lOperand) && Int32.TryParse(value2, out rOperand))
            {
                if (lOperand < rOperand)
                    retVal = true;
            }

            return retVal;
        }
    }

    public class ConditionLessThanEquals : AbstractConditionalOperator
    {
        public override bool Execute(object loperand, object roperand)
        {
            bool retVal = false;

            if (loperand == null || roperand == null)
                return false;

            string value1 = loperand as string;
            string value2 = string.Empty;

            string[] values = roperand as string[];
            if (values != null)
                value2 = values[0]; //only select one value any cases

            int lOperand = 0, rOperand = 0;

            if (Int32.TryParse(value1, out lOperand) && Int32.TryParse(value2, out rOperand))
            {
                // Inclusive: "10" <= {"10"} is true.
                if (lOperand <= rOperand)
                    retVal = true;
            }

            return retVal;
        }
    }

    public class ConditionNotEquals : AbstractConditionalOperator
    {
        public override bool Execute(object loperand, object roperand)
        {
            bool retVal = false;

            if (loperand == null || roperand == null)
                return false;

            string value1 = loperand as string;
            string value2= string.Empty;

            string[] values = roperand as string[];
            if (values != null)
                value2 = values[0]; //only select one value any cases

            // A right operand that is not an array is compared as empty, so any non-empty left
            // string counts as not equal.
            if (!value1.ToLower().Equals(value2.ToLower()))
                retVal = true;
            
            return retVal;
        }
    }

    public class ConditionNotInList : AbstractConditionalOperator
    {
        public override bool Execute(object loperand, object roperand)
        {
            // Starts true so that an empty array, or a right operand that is not an array, passes.
            bool retVal = true;

            // Null operands give false here as well, so a missing value never counts as absent
            // from the list.
            if (loperand == null || roperand == null)
                return false;

            string value1 = loperand as string;
            string[] values = roperand as string[];

            if (values != null)
            {
                //Iterate through list of strings
                foreach (string val in values)
                {
                    if (value1.ToLower().Equals(val.ToLower()))
                    {
                        retVal = false;
                        break;
                    }
                }
            }

            return retVal;
        }
    }

    public class LogicalAND : AbstractLogicalOperator
    {
        public override bool Execute(object loperand, object roperand)
        {
            bool retVal= false;

            if (loperand == null || roperand == null)
                return false;

            bool value1= false;
            bool value2 = false;

            // Accepts bool values and strings such as "true" or "FALSE"; input like "1" or "yes"
            // fails to parse and makes the result false.
            if (bool.TryParse(loperand.ToString(), out value1) && 
                bool.TryParse(roperand.ToString(), out value2))
            {
                //Logical AND
                if (value1 == true && value2 == true)
                    retVal= true;
            }
            
            return retVal;
        }
    }

    /// <summary>
    /// Unary: only the left operand is read, and the right one may be null.
    /// </summary>
    public class LogicalNOT : AbstractLogicalOperator
    {
        public override bool Execute( object loperand, object roperand)
        {
            bool retVal= false;

            if (loperand == null)
                return false;

            bool value1 = false;

            // Unparsable input yields false, not true, so NOT of "yes" is false.
            if (bool.TryParse(loperand.ToString(), out value1))
            {
                //Logical NOT
                retVal = !value1;
            }
            
            return retVal;
        }
    }

    public class LogicalOR : AbstractLogicalOperator
    {
        public override bool Execute(object loperand, object roperand)
        {
            bool retVal= false;

            if (loperand == null || roperand == null)
                return false;

            bool value1= false;
            bool value2 = false;

            // Both sides must parse, so true OR "abc" is false.
            if (bool.TryParse(loperand.ToString(), out value1) &&
                bool.TryParse(roperand.ToString(), out value2))
            {
                //Logical OR
                if (value1 == true || value2 == true)
                    retVal = true;
            }
            
            return retVal;
        }
    }
}
