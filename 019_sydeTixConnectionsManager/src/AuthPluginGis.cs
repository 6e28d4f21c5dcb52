using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineConfigData;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.GISTasks;
using sydeTix.Logger;


namespace sydeTix.ConnectionsManager
{
    public class AuthPluginGis : IAuthenticatorPlugin
    {
        int IAuthenticatorPlugin.GetSqmAuthenticationFailureCode(object failure)
        {
            GisFailureObject failure2 = (GisFailureObject)failure;
            SqmCode sqmCode = failure2.NativeError.AsSqmCode();
            // When the native error has no quality-report code, the portal's response code is
            // reported instead.
            return sqmCode == SqmCode.Unknown
                ? failure2.ResponseCode
                : (int)sqmCode;
        }
    }
}
