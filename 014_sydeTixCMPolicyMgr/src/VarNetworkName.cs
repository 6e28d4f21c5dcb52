namespace sydeTix.CMPolicyMgr
{
    public class VarNetworkName : IVariable
    {
        #region IVariable Members

        public string GetValue(CCParams networkParams)
        {
            string value = string.Empty;

            //if CurrentNetwork is not null then only we can 
            //check for NetworkName
            if (networkParams != null && networkParams.CurrentNetwork != null)
            {
                //if NetworkName is not null then only return value as we may be 
                //checking for blank string
                if (!string.IsNullOrEmpty(networkParams.CurrentNetwork.NetworkName))
                {
                    value = networkParams.CurrentNetwork.NetworkName;
                }
            }

            return value;
        }

        #endregion
    }
}
