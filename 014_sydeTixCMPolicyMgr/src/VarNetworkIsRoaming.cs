/*
 * Reports "Yes" or "No" for whether the current mobile-data adapter is roaming, as a condition
 * value.
 */
using sydeTix.NetworkStructs;
using sydeTix.MB;
using sydeTix.Constants;

namespace sydeTix.CMPolicyMgr
{
    public class VarNetworkIsRoaming : IVariable
    {
        #region IVariable Members
        private const string IS_ROAMING = "Yes";
        private const string IS_NOT_ROAMING = "No";
        public string GetValue(CCParams networkParams)
        {
            // Non-mobile media, missing adapter or device data, and an unknown status all report
            // not roaming.
            string retVal = IS_NOT_ROAMING;
            
            if (networkParams != null && networkParams.CurrentAdapter!= null && networkParams.CurrentAdapter.DeviceInfo != null &&
                networkParams.CurrentAdapter.DeviceInfo.Media  == EnumMediaType.MobileData)
            {
                MBAdapter mbAdapter = networkParams.CurrentAdapter as MBAdapter;
                EnumMBNetworkRoamingType roamingStatus = mbAdapter.GetCurrentMBNetworkRoamingStatus();
                // Any status other than Home or Unknown counts as roaming.
                if (roamingStatus != EnumMBNetworkRoamingType.Home &&
                    roamingStatus != EnumMBNetworkRoamingType.Unknown)
                    retVal = IS_ROAMING;
            }
            return retVal;
        }

        #endregion
    }
}
