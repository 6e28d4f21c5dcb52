/*
 * Carries a network, an adapter and authentication info together as one settable bundle.
 */
using sydeTix.EngineDefinitions;
using sydeTix.AdapterCommon;
namespace sydeTix.RTNProtocolAgent
{
    class RTNParams
    {
        public OpenMobileNetwork   Network { get; set; }
        public GenericAdapter      Adapter { get; set; }
        public AuthenticationInfo  AuthInfo { get; set; }
    }
}
