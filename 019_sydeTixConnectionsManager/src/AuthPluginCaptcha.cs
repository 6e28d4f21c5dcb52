/*
 * Maps a captcha authentication failure to an SQM code. The object is cast to GisFailureObject;
 * its native error is used when SqmCode defines it, and its response code is returned otherwise.
 */
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EngineConfigData;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.GISTasks;
using sydeTix.Logger;


namespace sydeTix.ConnectionsManager
{
    public class AuthPluginCaptcha : IAuthenticatorPlugin
    {
        int IAuthenticatorPlugin.GetSqmAuthenticationFailureCode(object failure)
        {
            GisFailureObject gisFailure = (GisFailureObject)failure;
            SqmCode sqmCode = gisFailure.NativeError.AsSqmCode();
            return sqmCode == SqmCode.Unknown
                ? gisFailure.ResponseCode
                : (int)sqmCode;
        }
    }
}
