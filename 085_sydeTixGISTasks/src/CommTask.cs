/*
 * Runs HTTP exchanges with a GIS gateway and turns each reply into a notification event for the
 * owning IGisTask state machine. PerformHttpGet and Authenticate start background threads, while
 * CheckInternet and ProcessInitialGISData run on the caller's thread. Each path builds an
 * HttpConnector, carries cookies forward in _cookies, and hands the body to GISMessageParser. A
 * parsed GET or POST reply goes to the captcha task first; otherwise ProcessMessage dispatches it
 * by runtime type to a handler that switches on its response code. A parse with no message falls
 * back to a redirect URL from a Location header or a meta refresh tag, and all events pass through
 * NotifyStateMachine, which drops them after Kill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using sydeTix.AmIOn;
using sydeTix.Constants;
using sydeTix.GISEvents;
using sydeTix.GISUtil;
using sydeTix.Http;
using sydeTix.Logger;
using sydeTix.TroubleshootLogger;

namespace sydeTix.GISTasks
{
    /// <summary>
    /// THe class represents any task that has a dedicated thread that may preform communications with the GIS
    /// Server (e.g. loging, loggoff, poll, get captcha image).
    /// A task, generally, uses the NetworkInterface to communicate with the GIS Server via HTTP ngating.
    /// There is nothing WiFi specific about this class.
    /// </summary>
    public sealed class CommTask
    {
        /// <summary>
        /// Static, so it is shared by every CommTask instance. Each constructor resets it to -1,
        /// and each per-message handler overwrites it with the raw response code, so it holds the
        /// code of the most recent reply handled by any instance.
        /// </summary>
        public static int GisResponseCode { get; set; }

        /// <summary>
        /// Threshold on the RetryCount reported by a pending pre-login status reply. At 15 or more,
        /// CaptchaMaxRetry is posted instead of another CaptchaWait.
        /// </summary>
        private const int MaxRetryCount = 15;
        /// <summary>
        /// Seconds slept on the worker thread before posting another CaptchaWait event.
        /// </summary>
        private const int captchaPollDelay = 2;


        private readonly AppLog _log = new AppLog(String.Empty, true);
        private readonly ITroubleShootLog _troubleShootLog = new TroubleshootLog();

        private NetworkInterface _netInterface = null;
        private string _networkName = string.Empty;
        private string _userAgent = string.Empty;
        private IGisTask _stateMachine = default(IGisTask);
        /// <summary>
        /// Volatile because Kill may run on a different thread from the worker threads that read
        /// this flag in NotifyStateMachine before posting.
        /// </summary>
        private volatile bool _isAlive = false;
        /// <summary>
        /// Set to true and never changed here, so LogHttp always writes its data to the log.
        /// </summary>
        private readonly bool _debugHttp = true;

        /// <summary>
        /// Gets the first look at every parsed GET and POST reply. When its ProcessMessage returns
        /// true, the regular dispatch through ProcessMessage is skipped.
        /// </summary>
        private GISCaptchaCommTask _captchaTask;
        /// <summary>
        /// Cookies from the latest response. They are passed into every new HttpConnector and
        /// replaced after each Connect, whether it succeeded or failed, so the gateway session
        /// carries across requests.
        /// </summary>
        private CookieCollection _cookies = null;
        /// <summary>
        /// Used only by Authenticate's POST. Zero or a negative value leaves the connector's own
        /// timeout in place (see CreateHttpConnector).
        /// </summary>
        private int _httpGetPostTimeout = 0;

        /// <summary>
        /// Copies the network name, user agent and interface out of the task and builds a captcha
        /// helper for the same task. When a previous CommTask is given, it takes that instance's
        /// cookie collection reference, so a chained request continues the same gateway session.
        /// </summary>
        public CommTask(IGisTask task, CommTask previousTask = null)
        {
            Logic.Assert(task != null, "Empty NetworkName");
            Logic.Assert(task.NetInterface != null, "Empty Network Interface");
            Logic.Assert(!string.IsNullOrEmpty(task.NetworkName), "Empty NetworkName");
            _stateMachine = task;
            _networkName = task.NetworkName;
            _userAgent = task.UserAgent;
            _netInterface = task.NetInterface;
            _isAlive = true;
            _captchaTask = new GISCaptchaCommTask(task);
            if (previousTask == null)
            {
                _cookies = null;
            }
            else
            {
                _cookies = previousTask._cookies;

            }

            // -1 marks that no reply has been handled yet. Because the property is static, this
            // also clears the value seen through any other live instance.
            GisResponseCode = -1;
        }

        /// <summary>
        /// Stops this instance and marks its captcha task not live. Threads already running are not
        /// interrupted and still finish their HTTP call, but NotifyStateMachine then discards
        /// whatever they try to post.
        /// </summary>
        public void Kill()
        {
            _isAlive = false;
            _captchaTask.IsLive = false;
        }

        /// <summary>
        /// Takes a response the caller already received as raw header text and body, and follows
        /// the same steps as a GET on the current thread. Unlike the GET path, a parsed message
        /// goes straight to ProcessMessage without passing through the captcha task.
        /// </summary>
        public void ProcessInitialGISData(string redirectHeader, string redirectResponse)
        {
            LogHttp("ProcessInitialGISData() redirectHeader=", redirectHeader);
            GISMessage gisMessage=null;
            // ProcessHttpBuffer has already posted a GisProtocolError event, so returning is
            // enough.
            if(! ProcessHttpBuffer(redirectResponse,out gisMessage))
            {
                return;
            }
            // The parse succeeded but found no GIS message. The string overload of GetRedirectUrl
            // then looks for a Location line in the header text, then for a meta refresh in the
            // body.
            if(gisMessage == null)
            {
                // no content was available
                string nextURL = GetRedirectUrl(redirectHeader,redirectResponse);
                if(string.IsNullOrEmpty(nextURL))
                {
                    // no redirect info was available
                    ReportGisError(ConnectionErrors.NoRedirectUrl.ToString());
                    return;
                }
                ProcessNextUrl(nextURL);
            }
            else
            {
                ProcessMessage(gisMessage);
            }
        }

        public void PerformHttpGet(string url)
        {
            PerformHttpGet(url,0);
        }

        /// <summary>
        /// Stores the captcha outcome on the captcha task before the request starts, so it is in
        /// place when that task inspects the reply.
        /// </summary>
        public void PerformHttpGet(string url, bool bCaptchaSuccess) 
        {
            this._captchaTask.IsCaptchaSuccessful = bCaptchaSuccess;
            PerformHttpGet(url, 0);
        }

        /// <summary>
        /// Returns immediately; the result arrives only as an event posted by the worker thread. A
        /// msTimeout of 0 keeps the connector's default timeout.
        /// </summary>
        public void PerformHttpGet(string url, int msTimeout) 
        {
            var task = ManagedThread.CreateThread("GisHttpGet", () => PerformHttpGetThreadRun(url, msTimeout));
            task.IsBackground = true;
            task.Start();
        }

        /// <summary>
        /// Posts the login form on a background thread and returns at once. The timeout comes from
        /// SetHttpGetPostTimeout, not from an argument.
        /// </summary>
        public void Authenticate(string url, string userName, string password, string originatingServerUrl)
        {
            var task = ManagedThread.CreateThread("GisAuthenticate", () => AuthenticateThreadRun(url, userName, password, originatingServerUrl));
            task.IsBackground = true;
            task.Start();
        }

        /// <summary>
        /// Takes effect only for Authenticate calls started after it. It does not change
        /// PerformHttpGet or CheckInternet.
        /// </summary>
        public void SetHttpGetPostTimeout(int msTimeout) 
        {
            _httpGetPostTimeout = msTimeout;
        }

        private void ProcessGISDataThreadRun(string header, string responseData)
        {
        }

        private void PerformHttpGetThreadRun(string url, int msTimeout)
        {
            // allowRedirect is false here; a redirect target in the response is extracted by
            // GetRedirectUrl and posted as a lookup event.
            HttpConnector http = CreateHttpConnector(url,"GET", false, msTimeout);
            
            _log.Info("GisCommTask: Perform Http GET url={0}", url);

            bool isOk = http.Connect(false);

            // Saved before checking isOk, so cookies from a failed request still replace the
            // previous ones.
            _cookies = http.Cookies;
            if(isOk)
            {
                GISMessage gisMessage=null;
                if(! ProcessHttpBuffer(http.ResponseData,out gisMessage))
                { 
                    return;
                }
                if(gisMessage == null)
                { 
                    // no content was available
                    string nextURL = GetRedirectUrl(http,http.ResponseData);
                    if(string.IsNullOrEmpty(nextURL))
                    { 
                        // no redirect info was available
                        if(http.Status.Equals(System.Net.HttpStatusCode.OK.ToString(),StringComparison.OrdinalIgnoreCase))
                        {
                            LogHttp("Http ResponseData=",http.ResponseData);
                            ReportGisError(ConnectionErrors.NoRedirectUrl.ToString());
                        }
                        else
                        {
                            ReportGisError(ConnectionErrors.NoGisTagsFound.ToString());
                        }
                        return;
                    }
                    ProcessNextUrl(nextURL);
                }
                else if(!_captchaTask.ProcessMessage(http.ResponseData, gisMessage))
                {
                    ProcessMessage(gisMessage);
                }
            }
            else
            {
                _log.Info("GisCommTask: Http GET failed {0}", http.StatusMessage);
                // The raw status string from the connector becomes the reason in the error event.
                ReportHttpFailure(http.Status);
            }
        }


        private void AuthenticateThreadRun(string url, string userName, string password, string originatingServerUrl)
        {
            _log.Info("GisCommTask: Authenticate(url={0} userName={1}",url,userName);
            // Only the password length is logged, never its value.
            _log.Verbose("Length of password being posted = {0}", password.Length);

            // Fixed login form fields. Only UserName, Password and OriginatingServer come from the
            // caller; button and FNAME are constants.
            Dictionary<string, string> data = new Dictionary<string, string>
            {
                {"button",                      "Login"},
                {"UserName",                    userName},
                {"Password",                    password},
                {"FNAME",                       "0"},
                {"OriginatingServer",           originatingServerUrl},
            };

            
            HttpConnector http = CreateHttpConnector(url, "POST", false, _httpGetPostTimeout);
            // Connect with a form dictionary sends the POST body. Redirects are disabled, just as
            // on the GET path.
            bool isOk = http.Connect(data,false);
            _cookies = http.Cookies;

            if(isOk)
            {
                GISMessage gisMessage;
                // Unlike the GET path, there is no redirect fallback. A parse with no message
                // still goes to the captcha task, then to ProcessMessage, which reports a protocol
                // error for null.
                if(ProcessHttpBuffer(http.ResponseData,out gisMessage))
                {
                    if(!_captchaTask.ProcessMessage(http.ResponseData, gisMessage))
                    {
                       ProcessMessage(gisMessage);
                    }
                }
            }
            else
            {
                _log.Error("GisCommTask: Http POST Failed. Status={0}, StatusMessage={1}",http.Status,http.StatusMessage);
                // The reason is always PostFailure rather than the HTTP status; the status is
                // logged just above.
                ReportHttpFailure(ConnectionErrors.PostFailure.ToString());
            }
        }

        private void ProcessNextUrl(string nextUrl)
        {
            // The state machine receives the URL as a lookup event and issues the next request
            // itself.
            NotifyStateMachine(new GisLookupNotificationEvent(nextUrl));
        }


        /// <summary>
        /// Only ProxyDetected is accepted. The thread sleeps for the server's Delay seconds (none
        /// if zero or less), then follows NextURL. Any other code becomes a protocol error.
        /// </summary>
        private void ProcessProxyMessage(GISProxyMessage msg)
        {
            string proc = "ProcessProxyMessage";
            GISMessageParser.ResponseCode rc = (GISMessageParser.ResponseCode) msg.ResponseCode;
            switch (rc)
            {
                case GISMessageParser.ResponseCode.ProxyDetected:
                    GisDelay(msg.Delay);
                    ProcessNextUrl(msg.NextURL);
                    break;
                default:
                    ReportUnexpectedResponseCode(proc, msg.ResponseCode);
                    break;
            }
            GisResponseCode = msg.ResponseCode;
        }

        /// <summary>
        /// NoError moves the state machine toward authentication with the login, abort,
        /// access-location and location-name values. Gateway errors post an auth failure. The
        /// troubleshoot record is written for every code.
        /// </summary>
        private void ProcessRedirectMessage(GISRedirectMessage msg)
        {
            string proc = "ProcessRedirectMessage";
            GISMessageParser.ResponseCode rc = (GISMessageParser.ResponseCode)msg.ResponseCode;
            switch (rc)
            {
                case GISMessageParser.ResponseCode.NoError:
                    _log.Info("GisCommTask: {0} Moving to AUTHENTICATE state : LoginUrl={1} AbortLoginUrl={2}", proc, msg.LoginURL, msg.AbortLoginURL);
                    NotifyStateMachine(new GisAuthNotificationEvent(msg.LoginURL, msg.AbortLoginURL, msg.AccessLocation, msg.LocationName));
                    break;
                case GISMessageParser.ResponseCode.NetworkAdministratorError:
                case GISMessageParser.ResponseCode.AccessGatewayInternalError:
                    ReportGisFailure(proc, rc);
                    break;
                default:
                    ReportUnexpectedResponseCode(proc, msg.ResponseCode);
                    break;
            }
            _troubleShootLog.TroubleshootInfo("GIS_HTTP_REDIRECT", MakeStringFormatable(msg.ToString()));
            GisResponseCode = msg.ResponseCode;
        }

        /// <summary>
        /// For a poll reply, AuthenticationPending sleeps for the server-supplied Delay before
        /// posting the wait event, which spaces out the next poll. LoginAborted is handled exactly
        /// like an unknown code.
        /// </summary>
        private void ProcessAuthenticationPollReplyMessage(GISAuthPollReplyMessage msg)
        {
            string proc = "ProcessAuthenticationPollReplyMessage";
            GISMessageParser.ResponseCode rc = (GISMessageParser.ResponseCode)msg.ResponseCode;
            switch (rc)
            {
                case GISMessageParser.ResponseCode.LoginSuccess:
                    NotifyStateMachine(new GisAuthStatusNotificationEvent(GisAuthStatusNotificationEvent.Status.Success, msg.LogOffURL, msg.RedirectionURL));
                    break;
                case GISMessageParser.ResponseCode.LoginFailed:
                    NotifyStateMachine(new GisBadCredentialsNotificationEvent());
                    break;
                case GISMessageParser.ResponseCode.AccessGatewayInternalError:
                case GISMessageParser.ResponseCode.AuthenticationServerError:
                    ReportGisFailure(proc, rc);
                    break;
                case GISMessageParser.ResponseCode.AuthenticationPending:
                    GisDelay(msg.Delay);
                    NotifyStateMachine(new GisAuthStatusWaitNotificationEvent(GisAuthStatusNotificationEvent.Status.Wait, msg.LogOffURL, msg.LoginResultsURL, msg.RedirectionURL));
                    break;
                case GISMessageParser.ResponseCode.LoginAborted:
                    ReportUnexpectedResponseCode(proc, msg.ResponseCode);
                    break;
                default:
                    ReportUnexpectedResponseCode(proc, msg.ResponseCode);
                    break;
            }
            GisResponseCode = msg.ResponseCode;
        }

        /// <summary>
        /// Here NoError counts as a failure, unlike in a redirect reply. AuthenticationPending
        /// posts the wait event immediately, with no delay, unlike in a poll reply.
        /// </summary>
        private void ProcessAuthenticationReplyMessage(GISAuthReplyMessage msg)
        {
            string proc = "ProcessAuthenticationReplyMessage";
            GISMessageParser.ResponseCode rc = (GISMessageParser.ResponseCode)msg.ResponseCode;
            switch (rc)
            {
                case GISMessageParser.ResponseCode.LoginSuccess:
                    NotifyStateMachine(new GisAuthStatusNotificationEvent(GisAuthStatusNotificationEvent.Status.Success, msg.LogoffURL,msg.RedirectionURL));
                    break;
                case GISMessageParser.ResponseCode.LoginFailed:
                    NotifyStateMachine(new GisBadCredentialsNotificationEvent());
                    break;
                case GISMessageParser.ResponseCode.NoError:
                case GISMessageParser.ResponseCode.AccessGatewayInternalError:
                case GISMessageParser.ResponseCode.AuthenticationServerError:
                    ReportGisFailure(proc, rc);
                    break;
                case GISMessageParser.ResponseCode.AuthenticationPending:
                    NotifyStateMachine(new GisAuthStatusWaitNotificationEvent(GisAuthStatusNotificationEvent.Status.Wait, msg.LogoffURL,msg.LoginResultsURL,msg.RedirectionURL));
                    break;
                case GISMessageParser.ResponseCode.LoginAborted:
                    ReportUnexpectedResponseCode(proc, msg.ResponseCode);
                    break;
                default:
                    ReportUnexpectedResponseCode(proc, msg.ResponseCode);
                    break;
            }
            _troubleShootLog.TroubleshootInfo("GIS_HTTP_POST_RESPONSE", MakeStringFormatable(msg.ToString()));
            GisResponseCode = msg.ResponseCode;
        }

        /// <summary>
        /// logoffSuccess is true only for LogoffSuccess. A gateway internal error posts a logoff
        /// Failure event, not an auth failure, and any other code becomes a protocol error.
        /// </summary>
        private void ProcessLogoffReplyMessage(GISLogOffMessage msg)
        {
            string proc = "ProcessLogoffReplyMessage";
            GISMessageParser.ResponseCode rc = (GISMessageParser.ResponseCode)msg.ResponseCode;
            bool logoffSuccess = false;
            switch (rc)
            {
                case GISMessageParser.ResponseCode.LogoffSuccess:
                    logoffSuccess = true;
                    NotifyStateMachine(new GisLogoffNotificationEvent(GisLogoffNotificationEvent.Status.Success));
                    break;
                case GISMessageParser.ResponseCode.AccessGatewayInternalError:
                    NotifyStateMachine(new GisLogoffNotificationEvent(GisLogoffNotificationEvent.Status.Failure));
                    break;
                default:
                    ReportUnexpectedResponseCode(proc, msg.ResponseCode);
                    break;
            }
            _troubleShootLog.TroubleshootInfo("GIS_LOGOFF_RESPONSE",logoffSuccess,MakeStringFormatable(msg.ToString()));
            GisResponseCode = msg.ResponseCode;
        }

        /// <summary>
        /// The type checks run in the order written and the first match wins. A null message
        /// becomes an auth failure, and a type with no handler reaches Logic.Fail.
        /// </summary>
        private void ProcessMessage(GISMessage gisMessage)
        {
            if(gisMessage == null)
            { 
                ReportProtocolError(); 
                return;
            }
            if(gisMessage is GISProxyMessage)
            { 
                ProcessProxyMessage((GISProxyMessage)gisMessage);
                return;
            }
            if(gisMessage is GISRedirectMessage)
            { 
                ProcessRedirectMessage((GISRedirectMessage)gisMessage);
                return;
            }
            if(gisMessage is GISAuthPollReplyMessage)
            { 
                ProcessAuthenticationPollReplyMessage((GISAuthPollReplyMessage)gisMessage);
                return;
            }
            if(gisMessage is GISAuthReplyMessage) 
            { 
                ProcessAuthenticationReplyMessage((GISAuthReplyMessage)gisMessage);
                return;
            }
            if(gisMessage is GISLogOffMessage )
            {
                ProcessLogoffReplyMessage((GISLogOffMessage)gisMessage);
                return;
            }
            if (gisMessage is GISPreLoginMessage)
            {
                ProcessPreLoginMessage((GISPreLoginMessage)gisMessage);
                return;
            }
            if (gisMessage is GISPreLoginStatusMessage)
            {
                ProcessPreLoginStatusReplyMessage((GISPreLoginStatusMessage) gisMessage);
                return;
            }
            Logic.Fail("Unhandled GIS message");
        }

        /// <summary>
        /// Returns false only when parsing fails, after posting GisProtocolError. Callers treat a
        /// true result with a null message as a body with no GIS content.
        /// </summary>
        private bool ProcessHttpBuffer(string buffer, out GISMessage message)
        {
            var parser = new GISMessageParser();
            var ok = parser.ParseHTTP(buffer, out message);
            if (!ok)
            {
                ReportGisError(ConnectionErrors.GisProtocolError.ToString());
            }
            return ok;
        }

        /// <summary>
        /// Wraps a plain URL as a Proxy message so it can go through the same path as a parsed
        /// proxy reply.
        /// </summary>
        private GISProxyMessage CreateArtificialGisProxymessage(IAppLog log, string url)
        {
            var msg = new GISProxyMessage(log);
            msg.MessageType = (int)GISMessageParser.MessageType.Proxy;
            msg.NextURL = url;
            return msg;
        }

        private string MakeStringFormatable(string inputStr)
        {
            //msg.tmp is a string containing \t (tab)
            //Remove tab
            string outString = inputStr.Replace("\t", "");

            //Remove the first \n (wont work in a loop as the string changes each time)
            //msg.tmp is a string contating \n(newline) followed by a space.
            //We remove the first newline.This avoids printing a newline at the beginning and helps to remove indentation.
            //Regex has the advantage of removing only the the pattern or first instance of occurance.
            var regex = new Regex("\n ", RegexOptions.IgnoreCase);
            // The count of 1 removes only the first newline-plus-space pair.
            outString = regex.Replace(outString, "", 1);

            //Since msg.tmp would be printed in logs, we need to protect {}
            outString = outString.Replace("{", "{{");
            // Worked example: "a\t{b}\n c\n d" loses its tab, giving "a{b}\n c\n d"; loses the
            // first "\n ", giving "a{b}c\n d"; then has its braces doubled, giving "a{{b}}c\n d".
            outString = outString.Replace("}", "}}");

            return outString;
        }

        /// <summary>
        /// Used with a live connection: the Location response header wins, and the body's meta
        /// refresh is the fallback. Unlike the string overload, this one does no &amp;amp;
        /// decoding.
        /// </summary>
        private string GetRedirectUrl(HttpConnector conn, string body)
        {
            _log.Info("header cnt={0} body={1}", conn.ResponseHeaders.Count, body);
            var url = conn.GetLocationHeader();
            if (String.IsNullOrEmpty(url))
            {
                url = GetMetaRefreshUrl(body);
                _log.Info("redirect from meta refresh: {0}", url == null ? "not found" : url);
            }
            else
            {
                _log.Info("redirect from HTTP header: {0}", url);
            }

            return url;
        }

        /// <summary>
        /// Decodes only the &amp;amp; entity and turns an empty input into null. For example,
        /// "x?a=1&amp;amp;b=2" becomes "x?a=1&amp;b=2".
        /// </summary>
        private string Cleanup(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }
            return data.Contains("&amp;") ? data.Replace("&amp;","&") : data;
        }

        /// <summary>
        /// Parses raw header text. Example: "HTTP/1.1 302\r\nLocation: /login?a=1&amp;amp;b=2\r\n"
        /// is cleaned to "...Location: /login?a=1&amp;b=2\r\n". ssPos then points just past
        /// "Location:", ePos is the following CRLF, and the trimmed substring is
        /// "/login?a=1&amp;b=2".
        /// </summary>
        private string GetRedirectUrl(string header, string body)
        {
            const string LocationStr = "Location:";
            string url = null;
            _log.Info("header={0} body={1}", header, body);
            if (!String.IsNullOrEmpty(header))
            {
                header = Cleanup(header);
            }
            if (!ReferenceEquals(header, null))
            {
                int pos = header.IndexOf(LocationStr,StringComparison.CurrentCultureIgnoreCase);
                if(pos != -1)
                {
                    int ePos = header.IndexOf("\r\n", pos,StringComparison.CurrentCultureIgnoreCase);
                    if (ePos == -1)
                    {
                        // With no CRLF after the Location label, the URL runs to the end of the
                        // header text.
                        ePos = header.Length;
                    }
                    int sPos = LocationStr.Length;
                    int ssPos = pos + sPos;
                    url = header.Substring(ssPos,ePos - ssPos).Trim();
                }
            }
            if(url == null)
            {
                if (!String.IsNullOrEmpty(body))
                {
                    // The body is decoded only when non-empty, so an empty body reaches
                    // GetMetaRefreshUrl unchanged.
                    body = Cleanup(body);
                }
                url = GetMetaRefreshUrl(body);
                _log.Info("redirect from meta refresh: {0}", url == null ? "not found" : url);
            }
            else
            {
                _log.Info("redirect from HTTP header: {0}", url);
            }
            return url;
        }

        private string GetMetaRefreshUrl(string body)
        {
            // Returns the URL of the first qualifying meta element in document order, or null if
            // none yields one.
            return GetMetaElements(body).Select(GetUrl).FirstOrDefault(o => o != null);
        }

        /// <summary>
        /// Collects every "&lt;meta" match, searched case-insensitively, through its next "&gt;". A
        /// match with no closing "&gt;" is skipped. The search always resumes one character past
        /// the last match start.
        /// </summary>
        private List<string> GetMetaElements(string body)
        {
            var elements = new List<string>();
            int pos = 0;
            while ((pos = body.IndexOf("<meta", pos, StringComparison.CurrentCultureIgnoreCase))>= 0)
            {
                int end = body.IndexOf(">", pos,StringComparison.CurrentCultureIgnoreCase);
                if (end != -1)
                {
                    var element = body.Substring(pos, end - pos + 1);
                    _log.Info("element: {0}", element);
                    elements.Add(element);
                }
                ++pos;
            }
            _log.Info("{0} meta elements found", elements.Count);
            return elements;
        }

        /// <summary>
        /// All three words must appear somewhere in the element. Example: &lt;meta
        /// http-equiv="refresh" content="0; url=/next"&gt; gives pos at "url=", end at the quote
        /// after /next, and the result "/next". When there is no following double quote, the URL
        /// runs up to "&gt;".
        /// </summary>
        private string GetUrl(string metaElement)
        {
            string urlInfo = null;
            if (metaElement.IndexOf("http-equiv", StringComparison.CurrentCultureIgnoreCase) >= 0 &&
                metaElement.IndexOf("refresh", StringComparison.CurrentCultureIgnoreCase) >= 0 &&
                metaElement.IndexOf("content", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                int pos = 0;
                if ((pos = metaElement.IndexOf("url=", StringComparison.CurrentCultureIgnoreCase)) >= 0)
                {
                    var end = metaElement.IndexOf("\"",pos);
                    if(end < 0)
                    {
                        end = metaElement.IndexOf(">", pos);
                    }
                    if ( end>= 0)
                    {
                        pos = pos + "url=".Length;
                        urlInfo = metaElement.Substring(pos, end - pos);
                        _log.Info("found meta refresh url [{0}]", urlInfo);
                    }
                }
            }
            if (urlInfo == null)
            {
                _log.Info("no meta refresh url found");
            }
            return urlInfo;
        }

        private void LogHttp(string caption, string data)
        {
            if (_debugHttp)
            {
                _log.Info("GisCommTask: {0} {1}",caption,data);
            }
        }

        private HttpConnector CreateHttpConnector(string url, string request, bool allowRedirect, int msTimeout)
        {
            // Every connector uses this instance's interface and user agent, plus the cookies from
            // the latest response.
            HttpConnector http = new HttpConnector(_netInterface, url, request, allowRedirect, _userAgent, _cookies);
            // A non-positive timeout leaves the connector's default in place.
            if (msTimeout > 0)
            {
                http.HttpGetPostTimeout = msTimeout;
            }
            return http;
        }

        private void ReportGisFailure(string proc, GISMessageParser.ResponseCode responseCode)
        {
            _log.Info("GisCommTask: {0}: GisError={1}({2})",proc,responseCode,(int)responseCode);
            // A generic auth Failure with a null logoff URL and an empty redirect. The response
            // code appears only in the log line, as both name and number.
            NotifyStateMachine(new GisAuthStatusNotificationEvent(GisAuthStatusNotificationEvent.Status.Failure,null,""));
        }

        private void ReportUnexpectedResponseCode(string proc, int code)
        {
            Logic.Warning(false,"GisCommTask: {0}: UnexpectedResponseCode={1})",proc,code);
            // Unexpected codes end the same way as protocol errors: as an auth Failure event.
            ReportProtocolError();
        }

        private void ReportProtocolError()
        {
            Logic.Warning(false, "******************** GIS Protocol Error");
            var evt = new GisAuthStatusNotificationEvent(GisAuthStatusNotificationEvent.Status.Failure, null, "");
            NotifyStateMachine(evt);
        }

        private void ReportGisError(string reason)
        {
            // Unlike ReportProtocolError, this posts an HTTP error event carrying a reason string
            // rather than an auth status failure.
            Logic.Warning(false, "******************** GIS Protocol Error");
            GisHttpErrorNotificationEvent evt = new GisHttpErrorNotificationEvent(reason);
            NotifyStateMachine(evt);
        }

        private void ReportHttpFailure(string reason)
        {
            Logic.Warning(false, "******************** GIS HTTP Failure");
            GisHttpErrorNotificationEvent evt = new GisHttpErrorNotificationEvent(reason);
            NotifyStateMachine(evt);
        }

        /// <summary>
        /// Send an event to the invoking task
        /// </summary>
        /// <param name="evt">The event to be added to the invoking task state machine event queue</param>
        private void NotifyStateMachine(GisAbstractNotificationEvent evt)
        {
            // Once Kill has run, events are dropped silently, so a reply to an old request cannot
            // drive the state machine.
            if (_isAlive)
            {
                _stateMachine.PostEvent(evt);
            }
        }

        /// <summary>
        /// Processes the pre login message.
        /// </summary>
        /// <param name="gisMessage">The GIS message.</param>
        private void ProcessPreLoginMessage(GISPreLoginMessage gisMessage)
        {
            string proc = "ProcessPreLoginMessage";
            GISMessageParser.ResponseCode rc = (GISMessageParser.ResponseCode)gisMessage.ResponseCode;
            switch (rc)
            {
                // NoError and AuthenticationPending both launch the captcha flow. It uses the
                // server-supplied method, URLs and retry limit.
                case GISMessageParser.ResponseCode.NoError:
                case GISMessageParser.ResponseCode.AuthenticationPending:
                    _log.Info("GisCommTask: {0} Moving to PRELOGINLAUNCH state : PreLoginUrl={1} PreLoginResultsUrl={2}", proc, gisMessage.PreLoginURL, gisMessage.PreLoginResultsURL);
                    NotifyStateMachine(new PreLoginLaunchNotificationEvent(GisAuthStatusNotificationEvent.Status.CaptchaLaunch, gisMessage.PreLoginMethod, gisMessage.PreLoginURL, gisMessage.PreLoginResultsURL, gisMessage.RetryLimit));
                    break;
                case GISMessageParser.ResponseCode.NetworkAdministratorError:
                case GISMessageParser.ResponseCode.AccessGatewayInternalError:
                    ReportGisFailure(proc, rc);
                    break;
                default:
                    ReportUnexpectedResponseCode(proc, gisMessage.ResponseCode);
                    break;
            }
            GisResponseCode = gisMessage.ResponseCode;
            _troubleShootLog.TroubleshootInfo("GIS_HTTP_PRELOGIN", MakeStringFormatable(gisMessage.ToString()));

        }

        /// <summary>
        /// Processes the pre login status reply message.
        /// </summary>
        /// <param name="msg">The MSG.</param>
        private void ProcessPreLoginStatusReplyMessage(GISPreLoginStatusMessage msg)
        {
            string proc = "ProcessPreLoginStatusReplyMessage";
            GISMessageParser.ResponseCode rc = (GISMessageParser.ResponseCode)msg.ResponseCode;
            switch (rc)
            {
                case GISMessageParser.ResponseCode.LoginSuccess:
                    NotifyStateMachine(new PreLoginStatusNotificationEvent(GisAuthStatusNotificationEvent.Status.Success));
                    break;
                case GISMessageParser.ResponseCode.LoginFailed:
                    NotifyStateMachine(new PreLoginStatusNotificationEvent(GisAuthStatusNotificationEvent.Status.Failure));
                    break;
                case GISMessageParser.ResponseCode.AccessGatewayInternalError:
                case GISMessageParser.ResponseCode.AuthenticationServerError:
                    ReportGisFailure(proc, rc);
                    break;
                case GISMessageParser.ResponseCode.AuthenticationPending:
                    // Example: RetryCount 14 sleeps 2 seconds and then posts CaptchaWait with 14.
                    // RetryCount 15 posts CaptchaMaxRetry at once, with no sleep.
                    if (msg.RetryCount >= MaxRetryCount)
                    {
                        NotifyStateMachine(new PreLoginStatusNotificationEvent(GisAuthStatusNotificationEvent.Status.CaptchaMaxRetry, msg.RetryCount));
                    }
                    else 
                    {
                        GisDelay(captchaPollDelay);
                        NotifyStateMachine(new PreLoginStatusNotificationEvent(GisAuthStatusNotificationEvent.Status.CaptchaWait, msg.RetryCount));
                    }
                    break;
                case GISMessageParser.ResponseCode.LoginAborted:
                    ReportUnexpectedResponseCode(proc, msg.ResponseCode);
                    break;
                default:
                    ReportUnexpectedResponseCode(proc, msg.ResponseCode);
                    break;
            }
            GisResponseCode = msg.ResponseCode;
            _troubleShootLog.TroubleshootInfo("GIS_HTTP_POST_RESPONSE", MakeStringFormatable(msg.ToString()));
        }

        /// <summary>
        /// Sleeps for the given number of seconds.
        /// </summary>
        /// <param name="seconds">The number of seconds to wait.</param>
        private void GisDelay(int seconds) 
        {
            // Zero or negative values return at once. Otherwise the worker thread blocks, so the
            // event that follows is posted only after the wait.
            if(seconds > 0)
            {
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(seconds));
            }
        }

        // check whether internet is already accessible, 
        // if yes we are loggedon already... post loggedon status.
        // if not... post login_lookup notification event
        public void CheckInternet(AmIOnConfig amIOnConfig, string defaultURL, string defaultResponse, int msTimeout)
        {
            string url = defaultURL;
            string rsp = defaultResponse;

            if (amIOnConfig != null)
            {
                // Only the first entry in UrlList is used; an empty list keeps the default URL.
                var amIOnURL = amIOnConfig.UrlList.FirstOrDefault();
                if (amIOnURL != null && !String.IsNullOrEmpty(amIOnURL.Url))
                {
                    url = amIOnURL.Url;
                    // When the configured entry has no ResponseSubstring, rsp can be null, and the
                    // check below then always posts the lookup event.
                    rsp = amIOnURL.ResponseSubstring;
                }
            }

            HttpConnector http = CreateHttpConnector(url, "GET", false, msTimeout);
            _log.Info("GisCommTask: CheckInternet Http GET url={0}", url);
            bool found = http.Connect(false);
            _cookies = http.Cookies;

            if (found && http.ResponseData != null && rsp != null && http.ResponseData.Contains(rsp))
            {
                NotifyStateMachine(new GisAuthStatusNotificationEvent(GisAuthStatusNotificationEvent.Status.Success,null,""));
            }
            else
            {
                NotifyStateMachine(new GisLookupNotificationEvent(url));
            }
        }
    }
}
