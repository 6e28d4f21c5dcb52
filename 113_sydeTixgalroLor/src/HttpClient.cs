/*
 * Sends HTTP POST and GET requests with a 20-second timeout, a caller-supplied user agent and an
 * optional proxy from ProxySettingsServices. Both methods build an HttpWebRequest and read the
 * whole response body as a string. On failure, both can retry once with useConfiguredProxy set to
 * false, so the recursion stops after one extra attempt. PostData reports its status through out
 * parameters. GetData stores its status in a field read through the HttpStatusCode property, so
 * that property reflects only the latest GetData call on this instance.
 */
using System;
using System.IO;
using System.Net;
using sydeTix.Logger;
using sydeTix.SystemSettingsHelper;

namespace sydeTix.galroLor
{
    public class HttpClient
	{
        #region Members and Variables

        public const string FORM_URLENCODED = "application/x-www-form-urlencoded";

		private IAppLog _log;
        private readonly string _userAgent;
        private HttpStatusCode _httpStatusCode;
	    private readonly string _apiKeyHeaderName;
        private readonly string _apiKeyValue;
	    private readonly string _contentType;

        #endregion


        /// <summary>
        /// Http web post data
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <param name="httpStatusCode"></param>
        /// <param name="errorMsg"></param>
        /// <param name="result"></param>
        /// <param name="useConfiguredProxy"></param>
        /// <returns></returns>
        public bool PostData(string url, string data, out string httpStatusCode, out string errorMsg, out string result, bool useConfiguredProxy = true)
        {
            _log.Verbose("Posting to URL {0}", url);

            HttpWebRequest req = null;
            Stream reqStream = null;

            HttpWebResponse res = null;
            StreamReader sr = null;

            httpStatusCode = ""; // reset
            errorMsg = "";

            try
            {
                req = WebRequest.Create(url) as HttpWebRequest;
                // WebRequest.Create returns a non-HTTP request type for schemes such as file, so
                // the cast yields null; an invalid URI throws instead and lands in the catch
                // block.
                if (req == null)
                {
                    _log.Error("Bad request " + url);
                    result = string.Empty;
                    return false;
                }

                req.Method = "POST";
                req.Timeout = 20000;
                req.AllowAutoRedirect = true;
                req.UserAgent = this._userAgent;
                req.ContentType = this._contentType;
                // A null or empty header name skips the API key header entirely, which lets the
                // five-argument constructor turn it off.
                if (!string.IsNullOrEmpty(this._apiKeyHeaderName))
                {
                    req.Headers.Add(this._apiKeyHeaderName, this._apiKeyValue);
                }

                if (useConfiguredProxy)
                {
                    req.Proxy = ProxySettingsServices.GetWebProxy(url);
                }

                var writer = new StreamWriter(req.GetRequestStream());
                writer.Write(data);
                writer.Close();

                // GetResponse throws a WebException with status ProtocolError for 4xx and 5xx
                // replies, so res stays null and httpStatusCode stays empty for those.
                res = req.GetResponse() as HttpWebResponse;

                sr = new StreamReader(res.GetResponseStream());

                result = sr.ReadToEnd();

                // A 200 returns here; any other status that did not throw falls through to the
                // final return true, so both count as success.
                if (res != null && res.StatusCode == HttpStatusCode.OK)
                    return true;
            }
            catch (Exception exp)
            {
                result = "";

                _log.Error("Post failed. Web request failed with exception: " + exp.ToString());

                if (req != null) req.Abort();
                if (sr != null) sr.Close();
                if (reqStream != null)
                {
                    reqStream.Close();
                    reqStream.Dispose();
                }
                if (res != null) res.Close();

                if (exp != null)
                {
                    errorMsg = exp.Message;
                }

				var webExp = exp as WebException;
				// Retry without the proxy when the failure is neither a timeout nor an HTTP error
				// reply, or when the reply is 407; a ConnectFailure through the proxy retries
				// directly, while a 500 from the server does not.
				if (useConfiguredProxy && webExp != null && (webExp.Status != WebExceptionStatus.Timeout && webExp.Status != WebExceptionStatus.ProtocolError
					|| (webExp.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.ProxyAuthenticationRequired))
				{
					// The recursive call passes false, so it cannot retry again, and its result
					// and errorMsg are what the caller receives.
					return PostData(url, data, out httpStatusCode, out errorMsg, out result, false);
				}

                return false;
            }
            finally
            {
                // Runs on every exit path, including the early returns, so a numeric status such
                // as "200" is written whenever a response object exists.
                if (res != null)
                {
                    httpStatusCode = ((int)res.StatusCode).ToString();
                    if (sr != null) sr.Close();
                    res.Close();
                }
            }

            return true;
        }

        /// <summary>
        /// Send web request and return response.  For get test connection this just returns what it gets back from IAE
        /// </summary>
        /// <param name="url"></param>
        /// <param name="contentType"></param>
        /// <param name="useConfiguredProxy"></param>
        /// <returns></returns>
        public string GetData(string url, string contentType, bool useConfiguredProxy = true)
        {
            string result = string.Empty;

            _log.Verbose("GET URL {0}", url);

            HttpWebRequest req = null;
            Stream reqStream = null;

            HttpWebResponse res = null;
            StreamReader sr = null;

            _httpStatusCode = HttpStatusCode.Unused; // reset

            try
            {
                req = WebRequest.Create(url) as HttpWebRequest;
                if (req == null)
                {
                    _log.Error("Bad request " + url);
                    return result;
                }

                req.Timeout = 20000;
                req.AllowAutoRedirect = true;
                req.UserAgent = this._userAgent;
                req.ContentType = !string.IsNullOrEmpty(contentType) ? contentType : "application/json";

                if (useConfiguredProxy)
                {
                    req.Proxy = ProxySettingsServices.GetWebProxy(url);
                }

                // As in PostData, a 4xx or 5xx reply throws here and leaves res null; the status
                // stays Unused unless the retry below obtains a response.
                res = req.GetResponse() as HttpWebResponse;
                sr = new StreamReader(res.GetResponseStream());
                result = sr.ReadToEnd();

                if (res != null && res.StatusCode == HttpStatusCode.OK)
                    return result;
            }
            catch (Exception exp)
            {
                _log.Error("Get failed. Web request failed with exception: " + exp.ToString());

                if (req != null) req.Abort();
                if (sr != null) sr.Close();
                if (reqStream != null)
                {
                    reqStream.Close();
                    reqStream.Dispose();
                }
                if (res != null) res.Close();

                // Unlike PostData, any WebException triggers the no-proxy retry, including
                // timeouts and HTTP error replies, so one call can wait through two 20-second
                // timeouts.
                if (useConfiguredProxy && exp is WebException)
                {
                    result = GetData(url, contentType, false);
                }

                return result;
            }
            finally
            {
                if (res != null)
                {
                    _httpStatusCode = res.StatusCode;
                    if (sr != null) sr.Close();
                    res.Close();
                }
            }

            return result;
        }

        public HttpStatusCode HttpStatusCode
        {
            get { return _httpStatusCode; }
        }

        /// <summary>
        /// Uses a fixed API key header and value with a JSON content type; the header is sent only
        /// by PostData.
        /// </summary>
        public HttpClient(string userAgent, IAppLog log)
        {
            this._apiKeyHeaderName = "X-OM-ACA-Key";
            this._apiKeyValue = "<API_KEY>";
            this._contentType = "application/json";
			this._userAgent = userAgent;
            this._log = log;
        }

        /// <summary>
        /// apiKeyHeaderName may be null or empty to omit the header; contentType applies only to
        /// PostData.
        /// </summary>
        public HttpClient(string userAgent, string apiKeyHeaderName, string apiKeyValue, string contentType, IAppLog log)
        {
            this._apiKeyHeaderName = apiKeyHeaderName;
            this._apiKeyValue = apiKeyValue;
            this._contentType = contentType;
            
            this._userAgent = userAgent;
            this._log = log;
        }
	}
}
