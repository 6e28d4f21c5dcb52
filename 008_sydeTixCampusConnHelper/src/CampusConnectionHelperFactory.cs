/*
 * Picks the concrete campus connection helper for a connection method by its authentication
 * protocol name, building it from the same network profile and method that each helper's base
 * constructor reads for prefix, suffix and pre-logon mode.
 */
using sydeTix.EngineDefinitions;
using sydeTix.Logger;
using sydeTix.Constants;

namespace sydeTix.CampusConnHelper
{
    public static class CampusConnectionHelperFactory
    {
        static readonly IAppLog _log = new AppLog("" /*don't want a AppLog: prefix*/, true);

        /// <summary>
        /// Name matching is exact and case-sensitive; a recognised name yields ERROR_SUCCESS with a
        /// new helper, and any other name yields ERROR_FAIL with a null helper, so callers must
        /// check the code first.
        /// </summary>
        public static EnumErrorCode CreateInstance ( CampusNetworkProfile cnProfile,
                                                     CampusConMethod connectionMethod,
                                                     out CampusConnectionHelper helper)
        {
            EnumErrorCode errCode = EnumErrorCode.ERROR_SUCCESS;

            switch(connectionMethod.AuthProtocol.Name)
            {
                case "PEAP-MSCHAPV2":
                    helper = new PeapMschapv2ConnectionHelper(cnProfile, connectionMethod);
                    break;

                case "PEAP-TLS":
                    helper = new PeapTlsConnectionHelper(cnProfile, connectionMethod);
                    break;

                case "TLS":
                    helper = new TlsConnectionHelper(cnProfile, connectionMethod);
                    break;

                case "PEAP-GTC":
                    helper = new PeapGtcConnectionHelper(cnProfile, connectionMethod);
                    break;

                case "FAST-MSCHAPV2":
                    helper = new FastMschapv2ConnectionHelper(cnProfile, connectionMethod);
                    break;

                case "FAST-GTC":
                    helper = new FastGtcConnectionHelper(cnProfile, connectionMethod);
                    break;

                case "FAST-TLS":
                    helper = new FastTlsConnectionHelper(cnProfile, connectionMethod);
                    break;

                // All three TTLS variants get the same helper class with identical arguments; the
                // factory passes no separate hint about the inner method.
                case "TTLS-PAP":
                case "TTLS-MSCHAPV2":
                case "TTLS-GTC":
                    helper = new TTLSConnectionHelper(cnProfile, connectionMethod);
                    break;

                default:
                    errCode = EnumErrorCode.ERROR_FAIL;
                    // The out parameter must be assigned on every path, so the failure case sets
                    // it to null.
                    helper = null;

                    _log.Error("AuthProtocol {0} not recognised", connectionMethod.AuthProtocol.Name);
                    break;
            }

            return errCode;
        }
    }
}
