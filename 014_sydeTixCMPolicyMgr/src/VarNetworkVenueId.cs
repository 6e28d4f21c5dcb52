namespace sydeTix.CMPolicyMgr
{
    class VarNetworkVenueId : IVariable
    {
        #region IVariable Members

        public string GetValue(CCParams networkParams)
        {
            string value = string.Empty;

            //if CurrentNetwork is not null then only we can 
            //check for VenueId
            if (networkParams != null && networkParams.CurrentNetwork != null)
            {
                    // VenueId is passed through unchanged and may be null, unlike the name and MAC
                    // variables.
                    value = networkParams.CurrentNetwork.VenueId;
            }

            return value;
        }

        #endregion
    }
}
