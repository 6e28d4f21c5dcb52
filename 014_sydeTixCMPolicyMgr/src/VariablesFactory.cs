/*
 * Maps a condition variable's name to a new object that reads that value from network parameters.
 * Names must match the constants below exactly, so an unknown, null or empty name yields null.
 */
using sydeTix.ConfigMgr;

namespace sydeTix.CMPolicyMgr
{
    class VariablesFactory
    {

        public static IVariable GetVariable(Variable conditionVar)
        {
            IVariable retVar = null;
            // A null variable or an empty name skips the switch and returns null.
            if (conditionVar != null && !string.IsNullOrEmpty(conditionVar.Name))
            {
                // A C# string switch compares ordinally, so "network.name" does not match
                // "Network.Name".
                switch (conditionVar.Name)
                {
                    case VAR_NETWORK_ISROAMING:
                        retVar = new VarNetworkIsRoaming();
                        break;
                    case VAR_NETWORK_MEDIA:
                        retVar = new VarNetworkMedia();
                        break;
                    case VAR_NETWORK_NAME:
                        retVar = new VarNetworkName();
                        break;
                    case VAR_NETWORK_MACADDRESS:
                        retVar = new VarNetworkMacAddress();
                        break;
                    case VAR_NETWORK_SECURITY:
                        retVar = new VarNetworkSecurity();
                        break;
                    case VAR_NETWORK_AUTHMETHOD:
                        retVar = new VarNetworkAuthMethod();
                        break;
                    case VAR_NETWORK_VENUEID:
                        retVar = new VarNetworkVenueId();
                        break;
                }
            }
            // Callers must handle null before they call GetValue.
            return retVar;
        }

        #region private member

        //Variables section
        private const string VAR_NETWORK_NAME = "Network.Name";
        private const string VAR_NETWORK_MEDIA = "Network.Media";
        private const string VAR_NETWORK_ISROAMING = "Network.IsRoaming";
        private const string VAR_NETWORK_MACADDRESS = "Network.MacAddress";
        private const string VAR_NETWORK_SECURITY = "Network.Security";
        private const string VAR_NETWORK_AUTHMETHOD = "Network.AuthMethod";
        private const string VAR_NETWORK_VENUEID = "Network.VenueId";
        #endregion
    }
}
