/*
 * Supplies the current network's DirAuthMethod as a condition value, or an empty string when the
 * parameters or the current network are null.
 */
using sydeTix.NetworkStructs;
using sydeTix.MB;
using sydeTix.Constants;

namespace sydeTix.CMPolicyMgr
{
    class VarNetworkAuthMethod : IVariable
    {
        #region IVariable Members

        public string GetValue(CCParams networkParams)
        {
            string retVal = string.Empty;

            if (networkParams != null && networkParams.CurrentNetwork != null)
            {
                retVal = networkParams.CurrentNetwork.DirAuthMethod;
            }
            return retVal;
        }

        #endregion
    }
}
