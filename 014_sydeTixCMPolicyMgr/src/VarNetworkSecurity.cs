using sydeTix.NetworkStructs;

namespace sydeTix.CMPolicyMgr
{
    class VarNetworkSecurity : IVariable
    {
        #region IVariable Members

        public string GetValue(CCParams networkParams)
        {
            string retVal = string.Empty;

            //If CurrentNetwook and its network are null then return empty string
            if (networkParams != null && networkParams.CurrentNetwork != null &&
                networkParams.CurrentNetwork.Network is WiFiNetwork)
            {
                WiFiNetwork wificcsNetwork = networkParams.CurrentNetwork.Network as WiFiNetwork;
            
                //Passing exact security type instead of string WEP
                retVal = wificcsNetwork.SecurityType.ToString();
            }
            return retVal;
        }
        #endregion
    }
}
