/*
 * Creates an HttpWebRequest with its options set explicitly: no caching, no keep-alive, no
 * pipelining, no credentials or authentication level, no decompression, no redirects, HTTP/1.1 and
 * 20-second timeouts. HttpConnector uses it when no proxy is requested, then overrides method,
 * cookies, redirects, user agent and timeout.
 */
using System.Net;
using System.Net.Cache;
using System.Net.Security;
using System.Security.Principal;

namespace sydeTix.Http
{
    class HttpTransferRequest
    {
        public static HttpWebRequest Create(string url)
        {
            var request = (WebRequest.Create(url)) as HttpWebRequest;
            request.Accept = null;
            request.AllowAutoRedirect = false;

            request.AllowWriteStreamBuffering = true;
            request.AuthenticationLevel = AuthenticationLevel.None;
            request.AutomaticDecompression = DecompressionMethods.None;
            request.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
            request.ConnectionGroupName = null;
            request.ContinueDelegate = null;
            request.CookieContainer = null;
            request.Credentials = null;
            request.Expect = null;
            request.Headers = new WebHeaderCollection();
            request.ImpersonationLevel = TokenImpersonationLevel.None;
            // KeepAlive false sends Connection: close, so each request uses its own connection.
            request.KeepAlive = false;
            request.MediaType = null;
            request.Pipelined = false;
            request.PreAuthenticate = false;
            request.ProtocolVersion = HttpVersion.Version11;
            // This static setting changes the default proxy for every request created later in the
            // process; HttpConnector's proxy path sets request.Proxy itself and is unaffected.
            WebRequest.DefaultWebProxy = null; //my guess is the following logic:
            //static property defaultWebProxy of class WebRequest will be used by the class
            //object proxy will overrite static defaultwebproey.
            request.ReadWriteTimeout = 20000;
            request.Referer = null;
            request.SendChunked = false;
            request.Timeout = 20000;
            request.UnsafeAuthenticatedConnectionSharing = false;
            request.UseDefaultCredentials = false;
            return request;
        }
    }
}
