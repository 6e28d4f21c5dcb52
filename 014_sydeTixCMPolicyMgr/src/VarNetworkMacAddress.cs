namespace sydeTix.CMPolicyMgr
{
    public class VarNetworkMacAddress : IVariable
    {
        #region IVariable Members

        public string GetValue(CCParams networkParams)
        {
            string value = string.Empty;

            //if CurrentNetwork is not null then only we can 
            //check for MacAddress
            if (networkParams != null && networkParams.CurrentNetwork != null)
            {
                //if MacAddress is not null then only return value as we may be 
                //checking for blank string
                if (!string.IsNullOrEmpty(networkParams.CurrentNetwork.MacAdress))
                {
                    value = networkParams.CurrentNetwork.MacAdress;
                }
            }

            return value;
        }

        #endregion
    }
}
