/*
 * Converts the current network's media type into the fixed name that conditions compare against,
 * such as "WiFi" or "MobileData".
 */
using sydeTix.Constants;

namespace sydeTix.CMPolicyMgr
{
    public class VarNetworkMedia : IVariable
    {
        #region IVariable Members

        public string GetValue(CCParams networkParams)
        {
            string retVal= string.Empty;

            if (networkParams != null && networkParams.CurrentNetwork != null)
            {
                // A Network.Media condition value must match one of these strings; ConditionEquals
                // ignores case when it compares them.
                switch (networkParams.CurrentNetwork.MediaType)
                {
                    case EnumMediaType.Dial:
                        retVal = "Dial";
                        break;
                    case EnumMediaType.DSL:
                        retVal = "DSL";
                        break;
                    case EnumMediaType.Ethernet:
                        retVal = "Ethernet";
                        break;
                    case EnumMediaType.MobileData:
                        retVal = "MobileData";
                        break;
                    case EnumMediaType.WiFi:
                        retVal = "WiFi";
                        break;
                    case EnumMediaType.WiMax:
                        retVal = "WiMax";
                        break;
                    // Media types without a case, and null parameters or a null network, give an
                    // empty string.
                    default:
                        retVal = string.Empty;
                        break;
                }
            }
            return retVal;
        }

        #endregion
    }
}
