/*
 * Lists numeric connection and authentication result codes. Their leading digits group them into
 * 17xxx, 19xxx, 20xxx, 22xxx and 23xxx bands, and None is 0, which is also the default value.
 */
namespace sydeTix.Constants
{
    // Connection/Authentication Error Codes
	public enum ConnectionErrors
	{
		None				= 0	,
	
		GisProtocolError        = 17001,			
		AuthenticationServerError  = 17102,			
		LocationNotGisCapable   = 17103,			
		ServerDisabled          = 17105,			
		GatewayError			= 17255,
		LookupFailure           = 17300,            
		AuthPollError           = 17301,            
		NoRedirectUrl			= 17302,
		NoCaptchaPollUrl		= 17303,
		UnexpectedResponseToLoginPost = 17304,
		RedirectUrlError		= 17402,
		NoGisTagsFound			= 17501,
		MaxRedirectCountExceeded = 17502,
		InSecureGateway			= 17503,	

		PostFailure             = 19003,            
		/// <summary>
		/// GetFailure is negative (-100), so it falls outside the 19xxx band its neighbours use,
		/// and a range check on the numeric code will not group it with them.
		/// </summary>
		GetFailure              = -100,
        HttpError				= 19103,

        CaptchaFailure          = 20001,            
		CaptchaTimeout          = 20002,            
		CaptchaMaxRetry         = 20003,                

		LoginSucceeded					= 22000,                                
		CaptivePageNotFoundLoginFailed  = 22002,            
        AmiOnFailed             = 22005,            
		UnknownError			= 22009,			
		LookupTimedOut			= 22010,		
	
		WebviewLoadFailed		= 22011,		

		/// <summary>
		/// From here to 22401 the codes come in pairs: the member whose name ends in Succeeded or
		/// Succeed is even, and its Failed twin is one higher, e.g. 22200 and 22201.
		/// </summary>
		SSIDNotFoundLoginSucceeded				= 22100,                    
		SSIDNotFoundLoginFailed					= 22101,                    
		RegexNotFoundLoginSucceeded				= 22200,                    
		RegexNotFoundLoginFailed				= 22201,                    
		ActionIDNotFoundLoginSucceed			= 22300,                    
		ActionIDNotFoundLoginFailed				= 22301,
		DatabaseNotAvailableLoginSucceed		= 22400,
		DatabaseNotAvailableLoginFailed			= 22401,

		ExternalAuthenticatorTimeout	= 23005,

		AuthenticationFailure			= 23401,
        CertValidationFailure           = 23415,
        RemoteCertificateNotAvailable   = 23416,
        RemoteCertificateNameMismatch   = 23417,
        RemoteCertificateChainErrors    = 23418,
        RemoteCertificateNoChain        = 23419,
        

	}
}
