/*
 * Reports every external-authenticator failure as the fixed SqmCode.ExternalAuthenticatorFailure
 * value. The failure object is never read, so any value, null included, gives the same result.
 */
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineConfigData;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.GISTasks;
using sydeTix.Logger;
using sydeTix.NetworkStructs;

namespace sydeTix.ConnectionsManager
{
    public class AuthPluginExternalAuthenticator : IAuthenticatorPlugin
    {

        int IAuthenticatorPlugin.GetSqmAuthenticationFailureCode(object failure)
        {
            int responseCode = (int)SqmCode.ExternalAuthenticatorFailure;
            return responseCode;
        }

    }
}
