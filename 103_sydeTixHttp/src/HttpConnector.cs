/*
 * Sends one HTTP GET or form-encoded POST per call and keeps the outcome (status text, status
 * message, headers, raw body, decoded text, cookies) in instance fields for callers to read
 * afterwards. The Connect overloads all lead to PerformHttp. It builds the request either with an
 * explicit proxy or through HttpTransferRequest.Create. It can pin the local endpoint to a given
 * network interface through BindIPEndPointCallback, and it installs CertificateValidationCallBack
 * so TLS failures show up in the status. Both success and failure end in the finally block, which
 * closes the connection group so the next call opens a fresh connection. The ServicePointManager
 * settings and the longest-request records are static and shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using sydeTix.Constants;
using sydeTix.galroLor;
using sydeTix.Logger;
using sydeTix.SystemSettingsHelper;
using ConnectionErrors = sydeTix.Constants.ConnectionErrors;

namespace sydeTix.Http
{
    public class HttpConnector : IHttpConnector
    {
        /// <summary>
        /// Separates form fields in the POST body; only the Connect overload that takes a delimiter
        /// can use a different one.
        /// </summary>
        private const string DefaultDelimiter = "&";

        /// <summary>
        /// Milliseconds applied to HttpWebRequest.Timeout in PerformHttp; every constructor path
        /// starts it at HTTP_GET_POST_TIMEOUT (60 seconds), and callers may change it before
        /// Connect.
        /// </summary>
        public int HttpGetPostTimeout { get; set; }

        private const int HTTP_GET_POST_TIMEOUT = 60000;
        private readonly string _url;
        private readonly string _reqMethod;
        private readonly string _userAgent;
        private readonly bool _allowRedirect;
        /// <summary>
        /// Caller-supplied cookies; copied into a fresh CookieContainer on every request and never
        /// altered here.
        /// </summary>
        private readonly CookieCollection _requestCookies;
        /// <summary>
        /// Replaced by each response that GetResponse returns normally; an exception leaves the
        /// previous value in place.
        /// </summary>
        private CookieCollection _responseCookies;
        /// <summary>
        /// Raw body of the last response that was read; the catch path also fills it from an error
        /// response.
        /// </summary>
        private byte[] _responseBuffer;
        /// <summary>
        /// Set by GetResponseBuffer from the response charset, defaulting to UTF-8; ResponseData
        /// needs both this and _responseBuffer.
        /// </summary>
        private Encoding _responseEncoding;
        /// <summary>
        /// Header map with lowercase keys, built by HttpUtil.GetHeaders.
        /// </summary>
        private Dictionary<string, string> _respHeaders;
        /// <summary>
        /// Holds the HttpStatusCode name when a response exists (e.g. "OK", "Found"); otherwise
        /// holds a ConnectionErrors name set by the certificate callback or the catch block.
        /// </summary>
        private string _statusCode;
        private string _statusDesc;

        // these states should only be read, not modified, by inside this class
        // application shouldn't touch them
        public static int DefaultConnectionLimit
        {
            // Wraps the process-wide ServicePointManager value, so a change affects every instance
            // and every ServicePoint created afterwards.
            get => ServicePointManager.DefaultConnectionLimit;
            set => ServicePointManager.DefaultConnectionLimit = value;
        }


        public static int DnsRefreshTimeout
        {
            // Process-wide value: milliseconds a DNS resolution stays cached by
            // ServicePointManager.
            get => ServicePointManager.DnsRefreshTimeout;
            set => ServicePointManager.DnsRefreshTimeout = value;
        }

        // Longest successful request times seen so far
        private static double _maxHttpGetTime; // in seconds
        /// <summary>
        /// Static, so shared across all instances; CheckMaxHttpTime raises them only after
        /// successful requests.
        /// </summary>
        private static double _maxHttpPostTime; // in seconds

        public static int MaxServicePointIdleTime
        {
            // Process-wide idle time in milliseconds before ServicePointManager drops an unused
            // ServicePoint.
            get => ServicePointManager.MaxServicePointIdleTime;
            set => ServicePointManager.MaxServicePointIdleTime = value;
        }

        /// <summary>
        /// Unicast addresses of _networkInterface. A non-null value turns on local binding in
        /// PerformHttp, and BindIPEndPointCallback may refresh it on retries.
        /// </summary>
        private UnicastIPAddressInformationCollection _adapterAddresses;
        /// <summary>
        /// Null when no interface was given; the system then chooses the local address.
        /// </summary>
        private readonly NetworkInterface _networkInterface;

        /// <summary>
        /// Exposes the cookies received in the last response, not the cookies that were sent.
        /// </summary>
        public CookieCollection Cookies
        {
            get { return _responseCookies; }
        }

        /// <summary>
        /// Defaults to GET with redirects allowed and an empty user agent, which PerformHttp
        /// replaces with "sydeTixConnect".
        /// </summary>
        public HttpConnector(string url) : this(url, "GET", true, string.Empty)
        {
        }

        public HttpConnector(string url, string reqMethod) : this(url, reqMethod, true, string.Empty)
        {
        }

        /// <summary>
        /// Chains with no network interface and no request cookies, then limits ServicePointManager
        /// to one connection per ServicePoint for the whole process.
        /// </summary>
        public HttpConnector(string url, string reqMethod, bool allowRedirect, string userAgent)
            : this(null, url, reqMethod, allowRedirect, userAgent)
        {
            //The default value for the connection limit is two. 
            //Applications that use multithreading can set this property to a larger value if default connection limit is not high enough.
            DefaultConnectionLimit = 1; //use single thread model for Http connection

            HttpGetPostTimeout = HTTP_GET_POST_TIMEOUT;
        }

        private readonly AppLog _log = new AppLog("", true);

        /// <summary>
        /// Reads the interface's unicast addresses once here; a non-null ni is what later makes
        /// PerformHttp bind requests to that adapter. Unlike the four-argument constructor, this
        /// one leaves DefaultConnectionLimit unchanged.
        /// </summary>
        public HttpConnector(NetworkInterface ni, string url, string reqMethod, bool allowRedirect, string userAgent, CookieCollection cookies = null)
        {
            _url = url;
            _reqMethod = reqMethod;
            _userAgent = userAgent;
            _allowRedirect = allowRedirect;
            HttpGetPostTimeout = HTTP_GET_POST_TIMEOUT;
            _networkInterface = ni;
            if (ni != null)
            {
                var properties = ni.GetIPProperties();
                _adapterAddresses = properties.UnicastAddresses;
            }
            _requestCookies = cookies;
        }
        /// <summary>
        /// Callback used to select the adapter with bound IP address 
        /// </summary>
        /// <returns></returns>
        private IPEndPoint BindIPEndPointCallback(ServicePoint servicePoint, IPEndPoint remoteEndPoint, int retryCount)
        {
            // Stays null only when _adapterAddresses is null, which leaves the system to choose
            // the local endpoint.
            IPEndPoint bindEndPoint = null;

            // Fallback when no adapter address matches the remote address family; binding to Any
            // lets the system pick the address.
            IPAddress localIp = IPAddress.Any;
            //We need to get the NI's current IP address. The IP of the adapter might have changed
            if (_networkInterface != null && retryCount > 0 && retryCount < 5)
            {
                _log.Info("Adapter IP properties might have changed. Get IP properties again, retry attempt={0}", retryCount);

                // Only retries 1 to 4 re-read the addresses. The first attempt (retryCount 0)
                // reuses the cached collection, and retry 5 or later throws below.
                var prop = _networkInterface.GetIPProperties();
                _adapterAddresses = prop.UnicastAddresses;
            }

            if (_adapterAddresses != null)
            {
                foreach (var address in _adapterAddresses)
                {
                    if (address.Address.AddressFamily == remoteEndPoint.AddressFamily)
                    {
                        localIp = address.Address;
                        break;
                    }
                }
                // The framework calls this delegate again with a higher retryCount when a bind
                // fails; throwing at 5 ends those retries.
                if (retryCount >= 5)
                {
                    //If something bad happens we want to log we can't register the Ip
                    //We keep trying because of an win7 issue where we had to do a few atempts 

                    throw new Exception(
                        String.Format("BindIPEndPointCallback: Failed to bind to adapter with IP {0} and port 0, Attempt#={1}", localIp.ToString(), retryCount));
                }
                else
                {
                    _log.Info("BindIPEndPointCallback : Attempt#={0} {1} -> {2}, AddressFamily={3})", retryCount, localIp, remoteEndPoint,
                        remoteEndPoint.AddressFamily);
                    //pls do not use client constructor "new IPEndPoint(0,0)"
                    //  http://msdn.microsoft.com/en-us/library/system.net.ipaddress.any.aspx
                    //specifies a port number to bind to. If the port number is zero, the system assigns the port number. But ip address will be invalid
                    bindEndPoint = new IPEndPoint(localIp, 0);
                }
            }
            return bindEndPoint;
        }

        /// <summary>
        /// Validates the certificate sent by the web server
        /// </summary>
        /// <param name="sender">typically a HttpWebRequest object</param>
        /// <param name="certificate">certificate sent by the server</param>
        /// <param name="chain">certificate chain</param>
        /// <param name="sslPolicyErrors">certificate validation errors</param>
        /// <returns>true if server certificate is valid, false otherwise</returns>
        private bool CertificateValidationCallBack(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {

            // Any error below makes the handshake fail. The status set here survives into
            // PerformHttp's catch block, which fills in CertValidationFailure only when no status
            // is set.
            if (sslPolicyErrors == SslPolicyErrors.None)
            {
                _log.Info("Server certificate is VALID");
                return true;
            }

            // Flags are tested in this order and only the first match is recorded, so a missing
            // certificate wins over a name mismatch, which wins over chain errors.
            if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) != 0)
            { // certificateNotAvailable
                _log.Info("Certification validation error:Server certificate is not available");
                _statusCode = ConnectionErrors.RemoteCertificateNotAvailable.ToString();    
            }
            else if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) != 0)
            { //remotecertificatenameMismatch
                _log.Info("Certification validation error:The certificate name does not match the authenticated name");
                _statusCode = ConnectionErrors.RemoteCertificateNameMismatch.ToString(); 
            }
            else if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) != 0)
            {
                // An empty or absent chain is reported as RemoteCertificateNoChain: a chain error
                // with 0 elements gives NoChain, and one with 2 elements gives ChainErrors.
                int count = (chain != null && chain.ChainElements != null) ? chain.ChainElements.Count : 0;
                _statusCode = (count ==0)?ConnectionErrors.RemoteCertificateNoChain.ToString():ConnectionErrors.RemoteCertificateChainErrors.ToString();  
                _log.Info("Certification validation error:There are certificate chain errors. Chain Count={0}", count);
            }
            
            else
            { //unknown
                // Reached when sslPolicyErrors carries a flag other than the three tested above.
                _statusCode = ConnectionErrors.CertValidationFailure.ToString();
                _log.Info("Certification validation error:Unknown");
            }  
            return false;
        }

        /// <summary>
        /// Returns status code
        /// </summary>
        public string Status
        {
            get { return _statusCode; }
        }

        /// <summary>
        /// Returns status message
        /// </summary>
        public string StatusMessage
        {
            get { return _statusDesc; }
        }

        /// <summary>
        /// Returns responses from the server
        /// </summary>
        public string ResponseData
        {
            get
            {
                // Null until a body has been read. Decodes the whole buffer with the encoding
                // picked in GetResponseBuffer.
                string responseData = null;
                if (_responseBuffer != null && _responseEncoding != null)
                {
                    responseData = _responseEncoding.GetString(_responseBuffer, 0, _responseBuffer.Length);
                }
                return responseData;
            }
        }

        public byte[] ResponseBuffer
        {
            get
            {
                // Raw bytes for bodies that are not text; set at the same points as the data
                // behind ResponseData.
                return _responseBuffer;
            }
        }

        /// <summary>
        /// Gets the headers from the server
        /// </summary>
        public Dictionary<string, string> ResponseHeaders
        {
            get
            {
                // Keys are lowercase; null until a response's headers have been read.
                return _respHeaders;
            }
        }

        /// <summary>
        /// Returns the value corresponding to "Location" header
        /// </summary>
        /// <returns>value corresponding to "Location"</returns>
        public string GetLocationHeader()
        {
            // Useful when redirects are disabled: a 3xx response is then returned as is, and the
            // caller reads its target here.
            return GetResponseHeader("Location");
        }

        public string GetResponseHeader(string headerKey)
        {
            string retVal = null;
            if (_respHeaders != null)
            {
                // Lowercases the key to match the keys stored by HttpUtil.GetHeaders, so
                // "Location" and "location" both find the header; a missing header yields null.
                _respHeaders.TryGetValue(headerKey.ToLower(), out retVal);
            }
            return retVal;
        }

        /// <summary>
        /// Initiates an HTTP request (GET, default) or HTTP post (POST)
        /// </summary>
        /// <returns>true on 200 HTTP status code, false otherwise</returns>
        public bool Connect(bool disableTSLogging = false)
        {
            // Without form data the POST branch in PerformHttp is skipped, so even a POST method
            // sends no body.
            return Connect(null, disableTSLogging);
        }

        /// <summary>
        /// Initiates an HTTP POST request
        /// </summary>
        /// <param name="formData">Contains key-value pairs that are sent to the server</param>
        /// <returns>true on 200 HTTP status code, false otherwise</returns>
        public bool Connect(Dictionary<string, string> formData, bool disableTSLogging = false)
        {
            // Uses the HttpTransferRequest path with no explicit proxy and the "&" delimiter.
            return PerformHttp(formData, DefaultDelimiter, false, disableTSLogging);
        }

        /// <summary>
        /// Used for PostPersonalConnections to specify which form url encoding delimiter to use
        /// </summary>
        /// <param name="formData">a list of form data</param>
        /// <param name="delimiterToBeUsed">&, or ;</param>
        /// <returns></returns>
        public bool Connect(Dictionary<string, string> formData, string delimiterToBeUsed)
        {
            // Only this overload takes the proxy path, and it always leaves troubleshooting
            // logging on.
            return PerformHttp(formData, delimiterToBeUsed, true);
        }

        /// <summary>
        /// Runs one request and records its outcome in the instance fields. Returns true when
        /// GetResponse returns any response and false when an exception is thrown. With default
        /// settings GetResponse throws WebException for 4xx and 5xx, so those reach the catch block
        /// and return false. A 3xx response with redirects off returns true.
        /// </summary>
        private bool PerformHttp(Dictionary<string, string> formData, string delimiterToBeUsed, bool useProxy, bool disableTSLogging = false)
        {
            var retVal = false;
            HttpWebResponse response = null;
            // monitorSpeed only decides whether the GET troubleshooting entry is logged; timing
            // for CheckMaxHttpTime is taken either way.
            var monitorSpeed = !disableTSLogging; //Disable tslogging when running an automated test.
            // Start time used both by CheckMaxHttpTime and in the timestamp of the failure
            // message.
            var t0 = DateTime.Now;
            HttpWebRequest request = null;

            try
            {
                if (useProxy)
                {
                    // Proxy path: a plain WebRequest with the proxy resolved for this URL, keeping
                    // the framework's other defaults.
                    request = (WebRequest.Create(_url)) as HttpWebRequest;
                    request.Proxy = ProxySettingsServices.GetWebProxy(_url);
                }
                else
                {
                    // Non-proxy path: HttpTransferRequest presets no caching, no keep-alive and
                    // 20-second timeouts. The settings below then override its redirect, cookie
                    // and timeout values.
                    request = HttpTransferRequest.Create(_url);
                }

                request.Method = _reqMethod;

                // A new container per request, so cookies from earlier calls are not resent; only
                // _requestCookies are added.
                request.CookieContainer = new CookieContainer();
                if (_requestCookies != null)
                {
                    _log.Info("adding {0} cookies to Http request", _requestCookies.Count);
                    logCookies("SendCookie", _requestCookies);
                    request.CookieContainer.Add(_requestCookies);
                }
                request.AllowAutoRedirect = _allowRedirect;
                if (!string.IsNullOrEmpty(_userAgent))
                {
                    request.UserAgent = _userAgent;
                }
                else
                {
                    request.UserAgent = "sydeTixConnect";
                }
                _log.Info("Using User Agent: {0}", request.UserAgent);
                // Replaces the 20-second Timeout from HttpTransferRequest; ReadWriteTimeout is
                // left as it was.
                request.Timeout = HttpGetPostTimeout; //instead of default 100sec

                _log.Info("Calling HTTP {0} timeout={1}", request.Method, request.Timeout);

                if (_adapterAddresses != null)
                {
                    // A lease timeout of 0 makes the ServicePoint close each connection after its
                    // request. Every new connection then goes through BindIPEndPointCallback and
                    // uses the adapter's current address.
                    request.ServicePoint.ConnectionLeaseTimeout = 0;
                    request.ServicePoint.BindIPEndPointDelegate = BindIPEndPointCallback;
                }
                else
                {
                    // Clears any binder left by an earlier request, because ServicePoints are
                    // shared per host and are not owned by one instance.
                    request.ServicePoint.BindIPEndPointDelegate = null;
                }

                // Both settings are static on ServicePointManager. The callback writes to this
                // instance's _statusCode, so the instance that installed it last receives the
                // results of later TLS validations. Revocation checking is switched back on only
                // at the end of the try block.
                ServicePointManager.CheckCertificateRevocationList = false;
                ServicePointManager.ServerCertificateValidationCallback = CertificateValidationCallBack;

                //Handle HTTP POST case
                if (_reqMethod == "POST" && formData != null && formData.Count > 0)
                {
                    if (_url.StartsWith("https"))
                    {
                        _log.Info("POST via SSL channel");
                    }
                    // With Expect100Continue off, the body is sent at once instead of waiting for
                    // a 100 Continue reply. ContentLength must be set before GetRequestStream is
                    // called.
                    request.ServicePoint.Expect100Continue = false;
                    request.ContentType = "application/x-www-form-urlencoded";
                    // Cannot be null here, because formData has at least one entry.
                    byte[] postData = GetFormData(formData, delimiterToBeUsed);
                    request.ContentLength = postData.Length;
                    var requestStream = request.GetRequestStream();
                    requestStream.Write(postData, 0, postData.Length);
                    requestStream.Close();
                    _log.Info("POST was successful.");

                    //trouble-shoot logger
                    if (formData.ContainsKey("UserName"))
                    {
                        // Only POSTs carrying a "UserName" field are logged, together with that
                        // user name; other POSTs log nothing.
                        var tslogger = new TSLogger();
                        tslogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "HTTP_POST", _url, "No", formData["UserName"],
                            request.UserAgent, request.AllowAutoRedirect);
                    }

                    // Suppresses the GET troubleshooting entry for any POST that carried form
                    // data.
                    monitorSpeed = false;
                }

                if (monitorSpeed)
                {
                    var tslogger = new TSLogger();
                    tslogger.Log(TROUBLESHOOT_LOGLEVEL.INFO, "CND", "HTTP_GET", _url, "No", request.UserAgent, request.AllowAutoRedirect);
                }

                // Status, cookies and headers are captured before the body is read.
                response = (request.GetResponse() as HttpWebResponse);
                if (response != null)
                {
                    _statusCode = response.StatusCode.ToString();
                    _responseCookies = response.Cookies;
                    _respHeaders = HttpUtil.GetHeaders(response.Headers);
                    logCookies("ResponseCookie", _responseCookies);
                    _log.Info("Extracting HTTP response");

                    // Reads the body on 200, on any known positive length, or on 302 unless its
                    // length is known to be 0. ContentLength is -1 when the header is absent, so a
                    // 302 without Content-Length is read while a 204 without it is not.
                    if (response.StatusCode == HttpStatusCode.OK ||
                        response.ContentLength > 0 ||
                        (response.StatusCode == HttpStatusCode.Found && response.ContentLength != 0))
                    {
                        _responseBuffer = GetResponseBuffer(ref response);
                    }
                    retVal = true;
                } // end else null
                ServicePointManager.CheckCertificateRevocationList = true;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                // Uses the start time's time of day, e.g. a start at 14:03:07.250 gives
                // "14:03:07.250: ".
                var span = t0.TimeOfDay;
                string ts = string.Format("{0:00}:{1:00}:{2:00}.{3:000}: ", span.Hours, span.Minutes,
                    span.Seconds, span.Milliseconds);
                const string formatMessage = "WebException={0} [started at {1}, url={2}]";
                var exceptionMessage = string.Format(formatMessage, ex.Message, ts, _url);
                Logic.Warning(false, "{0}", exceptionMessage);
                HttpWebResponse resp = null;
                if (ex is WebException)
                {
                    var webEx = ex as WebException;
                    if (webEx != null)
                    {
                        _log.Error("WebException Status={0}", webEx.Status);
                    }

                    //In .Net if SSL could not get validated we get an WebException.Status of WebExceptionStatus.TrustFailure and response will be empty.   
                    // but if we did not pass the cert validation, status code is assigned in CertificateValidationCallBack already.
                    if (webEx != null && (webEx.Status == WebExceptionStatus.TrustFailure))
                    
                    {
                        // Keeps the more specific status written by CertificateValidationCallBack
                        // and sets the generic one only when no status is set yet.
                        if (String.IsNullOrEmpty(this._statusCode))
                        {
                            //CertValidationFailure
                            _log.Info("Set HttpConnector::status to CertValidationFailure.");
                            _statusCode = ConnectionErrors.CertValidationFailure.ToString();
                        }

                    }

                    // Error responses such as 404 or 500 arrive here. Their status, headers and
                    // body are stored like a normal response, but cookies are not, and the method
                    // still returns false.
                    if (webEx != null && webEx.Response != null)
                    {
                        resp = (HttpWebResponse) webEx.Response;
                        _statusCode = resp.StatusCode.ToString();
                        _respHeaders = HttpUtil.GetHeaders(resp.Headers);
                        _responseBuffer = GetResponseBuffer(ref resp);
                        // Closed here because response is still null on this path, so the finally
                        // block will not close it.
                        resp.Close();
                    }
                }
                // Fallback for failures with neither a response nor a certificate status, e.g. DNS
                // or timeout errors. Methods other than POST and GET leave the status unset here.
                if (String.IsNullOrEmpty(_statusCode))
                {
                    switch (_reqMethod)
                    {
                        case "POST":
                            _statusCode = ConnectionErrors.PostFailure.ToString();
                            break;
                        case "GET":
                            _statusCode = ConnectionErrors.GetFailure.ToString();
                            break;
                    }
                }
                retVal = false;
                // The exception text becomes StatusMessage, unless a response object exists, in
                // which case the finally block overwrites it.
                _statusDesc = ex.Message;
            }
            finally
            {
                if (retVal)
                {
                    // Only successful calls count toward the slowest-request records.
                    CheckMaxHttpTime(t0, _reqMethod, _url);
                }
                
                //The default behavior of ServicePoint will leave it in memory for 90 seconds, 
                //and during that time if you make a request to the server 
                //it will get the ServicePoint object already in memory. 
                if (request != null)
                {
                    Logic.Assert(request.ServicePoint.CurrentConnections <= 1,
                        "There shoud be no more than one connection in the service point, actual {0}",
                        request.ServicePoint.CurrentConnections);
                    // Removes this instance's binder and closes the service point's connection
                    // group, so no connection or callback tied to this instance stays on the
                    // shared ServicePoint.
                    request.ServicePoint.BindIPEndPointDelegate = null;
                    request.ServicePoint.CloseConnectionGroup(request.ServicePoint.ConnectionName);
                }
                if (response != null)
                {
                    // Replaces status and message with the response's own code and description,
                    // e.g. "OK" and the server's reason phrase.
                    _statusCode = response.StatusCode.ToString();
                    _statusDesc = response.StatusDescription;
                    response.Close(); //should call close once,especially do not call twice
                }
            }
            return retVal;
        }

        /// <summary>
        /// Logs only cookie names at verbose level, never their values; a null collection is
        /// skipped.
        /// </summary>
        private void logCookies(string message, CookieCollection cookies)
        {
            if (cookies == null) return;
            _log.Verbose("{0}: logging cookie information", message);
            foreach (Cookie cookie in cookies)
            {
                _log.Verbose("CookieName={0}", cookie.Name);
            }
        }

        /// <summary>
        /// Builds key=value pairs joined by the delimiter, escaping values with
        /// Uri.EscapeDataString but not keys. For example, user "a b" and id "7" with "&amp;" give
        /// "user=a%20b&amp;id=7" in the dictionary's enumeration order. Returns null for empty
        /// input, and converts the text to bytes with Encoding.Default.
        /// </summary>
        private byte[] GetFormData(Dictionary<string, string> formData, string delimiterToBeUsed)
        {
            StringBuilder builder = new StringBuilder();
            if (formData != null && formData.Count > 0)
            {
                foreach (KeyValuePair<string, string> pair in formData)
                {
                    if (builder.Length > 0)
                    {
                        builder.Append(delimiterToBeUsed);
                    }
                    builder.AppendFormat("{0}={1}", pair.Key, Uri.EscapeDataString(pair.Value));
                }
            }
            return (builder.Length > 0) ? Encoding.Default.GetBytes(builder.ToString()) : null;
        }

        /// <summary>
        /// Copies the whole response stream into one array in 8194-byte chunks and records the
        /// encoding for ResponseData; it does not close the response, so callers must.
        /// </summary>
        private byte[] GetResponseBuffer(ref HttpWebResponse httpWebResponse)
        {
            var responseBytes = new byte[8194];
            if (httpWebResponse != null)
            {
                using (var responseStream = httpWebResponse.GetResponseStream())
                using (var memStream = new MemoryStream())
                {
                    var responseLength = responseStream.Read(responseBytes, 0, responseBytes.Length);
                    while (responseLength > 0)
                    {
                        memStream.Write(responseBytes, 0, responseLength);
                        responseLength = responseStream.Read(responseBytes, 0, responseBytes.Length);
                    }
                    responseBytes = memStream.ToArray();

                    //set encoding to public member _responseEncoding for later use
                    var responseCharSet = httpWebResponse.CharacterSet;
                    // UTF-8 is used when the response names no charset or one that
                    // Encoding.GetEncoding rejects; the error is logged and the bytes are still
                    // kept.
                    Encoding encoding = Encoding.UTF8;  //set default
                    if (!String.IsNullOrEmpty(responseCharSet))
                    {
                        try
                        {
                            encoding = Encoding.GetEncoding(responseCharSet);
                        }
                        catch(Exception e)
                        {
                            _log.Error(e.Message);
                            _log.Error("Unexpected httpWebResponse Encoding={0} Headers={1}", 
                                    responseCharSet, httpWebResponse.Headers);
                        }
                    }
                    Logic.Assert(encoding != null, "");
                    _responseEncoding = encoding;
                }
            }
            return responseBytes;
        }

        private void CheckMaxHttpTime(DateTime t0, string reqMethod, string url)
        {            
            // Elapsed wall-clock time since PerformHttp started. For example, if the record is 1.2
            // s and this GET took 1.5 s, the record becomes 1.5 and one track entry is written; a
            // 1.0 s request writes nothing.
            double seconds = (DateTime.Now - t0).TotalSeconds;
            // Every method other than POST, including GET and HEAD, counts toward the GET record.
            if (_reqMethod == "POST")
            {
                //Check HttpPostTime record
                if (seconds > _maxHttpPostTime)
                {
                    _maxHttpPostTime = seconds;
                    Logic.Track(false, "MaxHttpPostTime={0:0.000}sec Url={1}", seconds, url);
                }
            }
            else 
            {
                //Check HttpGetTime record
                if (seconds > _maxHttpGetTime)
                {
                    _maxHttpGetTime = seconds;
                    Logic.Track(false, "MaxHttpGetTime={0:0.000}sec Url={1}", seconds, url);
                }
            }
        }
    }
}
