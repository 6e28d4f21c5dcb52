/*
 * Runs one HTTP GET probe per worker on its own background thread and reports completion through a
 * ManualResetEvent that all workers share. Run sets a 60-second deadline and starts a thread. That
 * thread first waits longer for higher worker ids, then resolves the URL's host with one-second
 * retries, then fires an asynchronous request that may be bound to a chosen adapter's unicast
 * address. ResponseCallback reads the headers, and ReadWebStreamCallback reads the body in
 * 1024-byte chunks, while a thread-pool wait aborts the request if the deadline passes first. The
 * outcome is left in the RequestState that AmIOnRequestState exposes, and IsRequestCreated turns
 * false when no request went out; SetCallersSignal must run first, because the failure and finish
 * paths set that shared event.
 */
namespace sydeTix.AmIOn
{
    #region References

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security;
    using System.Text;
    using System.Threading;

    using sydeTix.Logger;
    using sydeTix.galroLor;
    using sydeTix.SystemSettingsHelper;
    using sydeTix.TroubleshootLogger;
    using System.Net.NetworkInformation;

    #endregion

    /// <summary>
    /// Indicates response state of http request
    /// </summary>
    public enum ResponseState
    {
        /// <summary>
        /// UnKnown is the zero value, so it is what an unset field of this enum holds until a
        /// callback or AbortRequest assigns another state.
        /// </summary>
        UnKnown = 0,
        TimedOut,
        Exception,
        Success,
        Aborted
    }

    /// <summary>
    /// This class processes AmIOn request and timeout.
    /// </summary>
    public class AmIOnWorker
    {
        #region Constants

        /// <summary>
        /// The request timeout for HTTP request.
        /// </summary>
        private const int REQUEST_TIMEOUT = 60000; // 60 sec

        /// <summary>
        /// The buffer size
        /// </summary>
        private const int BUFFER_SIZE = 1024;        

        #endregion

        #region Member Variables                                                                       

        /// <summary>
        /// The worker id is used both in the log tag and to stagger start times in
        /// PerformAmIOnWork.
        /// </summary>
        private readonly int _workerId;
        private readonly bool _useProxy;

        /// <summary>
        /// When true, the request is sent unbound and the adapter's addresses are never loaded,
        /// even if an interface was given.
        /// </summary>
        private readonly bool _useAnyInterface;
        private readonly AmIOnURL _amIOnURL;
        /// <summary>
        /// Snapshot of the adapter's unicast addresses that BindIPEndPointCallback picks from; it
        /// stays null for unbound requests and is refreshed on bind retries 1 to 4.
        /// </summary>
        private UnicastIPAddressInformationCollection _adapterAddresses;
        private readonly NetworkInterface _networkInterface;        
        private readonly IAppLog _log;
        private ITroubleShootLog _troubleShootLog;
        /// <summary>
        /// Static logs serve the static callbacks, which get only the RequestState and have no
        /// instance to log through.
        /// </summary>
        private static readonly IAppLog _staticLog;
        private static readonly ITroubleShootLog _staticTroubleShootLog;                
        /// <summary>
        /// Created in FireRequest just before the request is sent, so it is null during staggering
        /// and resolution, and callers of AmIOnRequestState must allow for that.
        /// </summary>
        private RequestState _requestState;
        /// <summary>
        /// Starts true and is set false on each path where no request goes out: failed resolution,
        /// no HttpWebRequest or an expired deadline, or an exception in FireRequest.
        /// </summary>
        private bool _requestCreated = true;
        /// <summary>
        /// Static, so one event is shared by every worker, and any worker that finishes or fails
        /// sets it; the lock object serializes those Set calls.
        /// </summary>
        private static ManualResetEvent _signalCaller = null;
        private static Object _signalLock = new Object();
        private string tag = string.Empty;
        /// <summary>
        /// Deadline set once in Run; ResolveIPAddress and FireRequest both measure against it, so
        /// staggering and resolution time shrink the HTTP timeout.
        /// </summary>
        private DateTime _workerEndTime;
        /// <summary>
        /// Written by AbortRequest from the caller's thread and read by the worker thread only
        /// before resolution and before firing.
        /// </summary>
        private bool _requestAborted;
        #endregion

        #region Object Methods

        /// <summary>
        /// Creates the static logs before any callback can run.
        /// </summary>
        static AmIOnWorker()
        {
            _staticLog = new AppLog("", true);
            _staticTroubleShootLog = new TroubleshootLog();
        }

        private AmIOnWorker()
        {
        }

        public int WorkerId { get { return _workerId; } }

        /// <summary>
        /// Only stores settings and logs them; no network work starts until Run.
        /// </summary>
        public AmIOnWorker(
            int workerId,
            AmIOnURL amIOnURL,
            bool useProxy,
            NetworkInterface networkInterface,
            bool useAnyInterface)
        {
            _workerId = workerId;
            _amIOnURL = amIOnURL;
            _useProxy = useProxy;
            _useAnyInterface = useAnyInterface;
            _networkInterface = networkInterface;

            // For example, worker 2 gets the prefix "AmIOnWorker#2: " on every instance log line.
            tag = String.Format("AmIOnWorker#{0}: ", workerId);

            _log = new AppLog(tag, true);
            _troubleShootLog = new TroubleshootLog();

            _troubleShootLog.TroubleshootInfo("AMION_WORKER_DETAILS", _workerId, _amIOnURL.Url, _useProxy, _amIOnURL.UserAgent);

            VerboseLogger.Instance.Log("..........................................................................");
            VerboseLogger.Instance.Log(String.Format("Starting AmIOn Lookup Thread. ID:{0}", tag));
            VerboseLogger.Instance.Log(String.Format("URL:{0}", _amIOnURL.Url));
            VerboseLogger.Instance.Log(String.Format("UseProxy:{0}", _useProxy));
            VerboseLogger.Instance.Log(String.Format("UserAgent:{0}", _amIOnURL.UserAgent));
            VerboseLogger.Instance.Log(String.Format("ExpectedResponse:{0}", _amIOnURL.ResponseSubstring));
            VerboseLogger.Instance.Log("..........................................................................");
        }

        // Holds the current state as AmIOn request is made 
        public RequestState AmIOnRequestState
        {
            get { return _requestState; }
        }

        public bool IsRequestCreated { get { return _requestCreated; } }

        /// <summary>
        /// The event stored here is shared by all workers, so one call before starting them is
        /// enough.
        /// </summary>
        public static void SetCallersSignal(ManualResetEvent signalCaller)
        {
            _signalCaller = signalCaller;
        }

        private static void SignalCaller()
        {
            lock (_signalLock)
            {
                // Set on a ManualResetEvent stays signaled until reset, so the caller sees the
                // first finishing worker even if it starts waiting later.
                _signalCaller.Set();
            }
        }

        /// <summary>
        /// Returns at once; the deadline starts here, so the whole 60 seconds covers staggering,
        /// resolution and the request itself.
        /// </summary>
        public void Run()
        {
            // Timout for request
            /// This is calculated again while making the request
            _workerEndTime = DateTime.Now.AddMilliseconds(REQUEST_TIMEOUT);

            // Asynchronous request process loop
            Thread t = ManagedThread.CreateThread(
                "AmIOnWorkerThread#" + _workerId, PerformAmIOnWork);

            // As a background thread it does not keep the process alive on shutdown.
            t.IsBackground = true;
            t.Start();
        }

        /// <summary>
        /// Called when caller is aborted (caller asked to abort thread)
        /// </summary>
        public void AbortRequest()
        {
            // Only records the flag and marks an existing state as Aborted; an in-flight HTTP
            // request keeps running until it finishes or times out.
            _requestAborted = true;
            if (_requestState != null && _requestState.Request != null)
            {
                _requestState.ResponseState = ResponseState.Aborted;
                _log.Info("The request#{0} is aborted.", WorkerId);
            }
        }

        private void PerformAmIOnWork()
        {
            // Worker 1 fires at once, worker 2 after 1000 ms, worker 3 after 2000 ms; worker 0
            // would also wait 1000 ms, since the absolute value is taken.
            int sleepTime = Math.Abs(_workerId - 1) * 1000;
            if (sleepTime > 0)
            {
                _log.Info("Waiting for {0} ms before firing request#{1}", sleepTime, WorkerId);
                Thread.Sleep(sleepTime);
            }

            // An abort during the stagger sleep still signals the caller, so a waiter is released
            // even though nothing was sent.
            if (_requestAborted)
            {
                _log.Info("Firing request#{0} is aborted.", WorkerId);
                SignalCaller();
                return;
            }

            bool hostResolved = false;
            hostResolved = ResolveIPAddress();
            // Checked again because resolution can retry for up to the full deadline.
            if (_requestAborted)
            {
                _log.Info("Firing request#{0} is aborted.", WorkerId);
                SignalCaller();
                return;
            }

            if (hostResolved)
            {
                // Addresses are loaded only for a bound request with a known interface; otherwise
                // _adapterAddresses stays null and FireRequest sends unbound.
                if ((!_useAnyInterface) && (_networkInterface != null))
                {
                    /// Get the adpater addresses here.
                    /// On retries, .NET will try to call the callback till all the 
                    /// ip addresses are exhausted
                    IPInterfaceProperties networkProperties = _networkInterface.GetIPProperties();
                    // This snapshot is what BindIPEndPointCallback uses on its first attempt, when
                    // retryCount is 0.
                    _adapterAddresses = networkProperties.UnicastAddresses;
                }

                // Fire out the request.
                FireRequest();
            }
            else
            {
                VerboseLogger.Instance.Log(String.Format("Cannot Resolve IPAddress for url={0}", _amIOnURL.Url));
                _troubleShootLog.TroubleshootInfo("AMION_INTERNET_WEBREQUEST_FAILED", _amIOnURL.Url);
                _log.Error("Cannot Resolve IPAddress for url={0}", _amIOnURL.Url);
                // A host that cannot be resolved counts as a request that was never created.
                _requestCreated = false;
                SignalCaller();
            }
        }


        private void FireRequest()
        {
            // The timestamps feed the timing lines logged after BeginGetResponse returns.
            DateTime startDate_Request = DateTime.Now;
            string url = _amIOnURL.Url;
            bool useProxy = _useProxy;
            string responseSubString = _amIOnURL.ResponseSubstring;

            try
            {
                HttpWebRequest webRequest = WebRequest.Create(url) as HttpWebRequest;
                DateTime startDate_RequestBeginGetResponse = DateTime.Now;
                // Example: Run at time T, then 2000 ms of staggering and 3000 ms of resolution
                // leave a timeout of about 55000 ms; if the deadline has already passed, the
                // timeout is zero or less and the else branch reports failure.
                int timeout = (int)(_workerEndTime - DateTime.Now).TotalMilliseconds;

                if (webRequest != null && timeout > 0)
                {
                    _requestCreated = true;
                    // Set proxy on request
                    if (useProxy)
                    {
                        _log.Info("Using Proxy server ... ");
                        // The proxy is chosen per URL; with useProxy false the proxy is set to
                        // null so the request goes direct.
                        webRequest.Proxy = ProxySettingsServices.GetWebProxy(url);
                    }
                    else
                    {
                        webRequest.Proxy = null;
                    }

                    webRequest.Method = "GET";
                    // With redirects off, a 3xx answer is returned as the response itself rather
                    // than followed to another host.
                    webRequest.AllowAutoRedirect = false;
                    webRequest.UserAgent = _amIOnURL.UserAgent;
                    // Timeout bounds the synchronous parts of the request; the asynchronous wait
                    // is bounded separately by RegisterWaitForSingleObject below.
                    webRequest.Timeout = timeout;
                    // BypassCache forces a real round trip to the server instead of a cached
                    // answer.
                    webRequest.CachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.BypassCache);

                    /// _adapterAddresses will be null ONLY IF 
                    /// 1. _useAnyInterface = true, so request is made without binding to specifc interfaces
                    /// 2. OS lets the application make request without bounding to an specific interface
                    if (_adapterAddresses != null)
                    {
                        VerboseLogger.Instance.Log(String.Format("AmIONWorker {0}  Request made on Adapter = {1}  HTTP Timeout: {2}", tag, _networkInterface.Description, timeout));
                        _log.Info("Request made on Adapter = {0} for URL = {1}, UseProxy = {2}, HTTP Timeout: {3}", _networkInterface.Description, url, useProxy, timeout);

                        /// ConnectionLeaseTimeout:
                        /// Specify that each request should get a new connection 
                        /// (not reuse a previous ConnectionGroup/ConnectionLimit connection),
                        webRequest.ServicePoint.ConnectionLeaseTimeout = 0;
                        // The ServicePoint calls this delegate when it opens a socket, to choose
                        // the local address to bind from.
                        webRequest.ServicePoint.BindIPEndPointDelegate = new BindIPEndPoint(BindIPEndPointCallback);
                    }
                    else
                    {
                        // ServicePoints are shared per host, so the delegate is cleared here in
                        // case an earlier bound request left one in place.
                        webRequest.ServicePoint.BindIPEndPointDelegate = null;
                        VerboseLogger.Instance.Log(String.Format("AmIONWorker {0}  Request made (NOT bound to specific Adapter), HTTP Timeout: {1}", tag, timeout));
                        _log.Info("Request made for URL = {0}, UseProxy = {1} - (NOT bound to specific Adapter), HTTP Timeout: {2}", url, useProxy, timeout);
                    }

                    // The state is created before BeginGetResponse, so the response callback, the
                    // timeout callback and AbortRequest all see the same object.
                    _requestState = new RequestState(_workerId, url, useProxy, webRequest, responseSubString);
                    IAsyncResult asyncResult = webRequest.BeginGetResponse(
                        new AsyncCallback(ResponseCallback), _requestState);

                    double timeTaken_BeginGetResponse = (DateTime.Now - startDate_RequestBeginGetResponse).TotalMilliseconds;
                    double timeTaken_Total = (DateTime.Now - startDate_Request).TotalMilliseconds;

                    VerboseLogger.Instance.Log(String.Format("AmIONWorker {0}  Finished making request Time Taken (total={1:0,0}ms", tag, (int)timeTaken_Total));
                    _log.Info("Finished making request Time Taken (total={0:0,0}ms, BeginGetResponse={1:0,0}ms", (int)timeTaken_Total, (int)timeTaken_BeginGetResponse);

                    // Suppress the flow when making async calls
                    bool restoreFlow = false;
                    AsyncFlowControl threadFlowControl = new System.Threading.AsyncFlowControl();
                    // RegisterWaitForSingleObject captures the execution context; with Windows
                    // identity flow suppressed, the identity is not carried into the wait
                    // callback, and restoreFlow records whether this call did the suppressing.
                    SuppressFlowWindowsIdentity(ref threadFlowControl, ref restoreFlow);

                    // Runs RequestTimeoutCallback once, with timedout true if the response handle
                    // is not signaled within timeout milliseconds, or false if the response
                    // arrived first.
                    ThreadPool.RegisterWaitForSingleObject(
                        asyncResult.AsyncWaitHandle,
                        new WaitOrTimerCallback(RequestTimeoutCallback),
                        _requestState,
                        timeout,
                        true);

                    if (restoreFlow)
                    {
                        // Undoes the suppression only when this method started it.
                        RestoreFlowWindowsIdentity(threadFlowControl);
                    }
                }
                else
                {
                    VerboseLogger.Instance.Log(String.Format("AmIONWorker {0}  ERROR: Cannot create HttpWebRequest for url={1}", tag, url));
                    _troubleShootLog.TroubleshootInfo("AMION_INTERNET_WEBREQUEST_FAILED", url);
                    _log.Error("Cannot create HttpWebRequest for url={0}", url);
                    _requestCreated = false;
                    SignalCaller();
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or sending the request is logged and reported as not
                // created.
                _log.Info("Exception at FireRequest {0}", ex);
                _requestCreated = false;
                SignalCaller();
            }
        }

        private void ResponseCallback(IAsyncResult asyncResult)
        {
            // The state object passed to BeginGetResponse comes back here as AsyncState.
            RequestState responseState = (RequestState)asyncResult.AsyncState;

            try
            {
                // If the timeout callback already marked the request TimedOut, EndGetResponse is
                // skipped and the caller is released.
                if (responseState.ResponseState != ResponseState.TimedOut)
                {
                    // Get response and encoding
                    HttpWebRequest webRequest = responseState.Request;
                    // An error status such as 404, or an aborted request, surfaces here as a
                    // WebException and is handled by the first catch.
                    responseState.Response = (HttpWebResponse)webRequest.EndGetResponse(asyncResult);
                    // Sets the decoder used for every body chunk.
                    responseState.Encoding = GetEncoding(responseState.Response);
                    VerboseLogger.Instance.Log(String.Format("AmIONWorker {0} Response Properties:  StatusCode={1} Content-Length={2} Encoding={3}",
                        tag, responseState.Response.StatusCode, responseState.Response.ContentLength, responseState.Encoding));
                    _log.Info("Response Properties:  StatusCode = {0} ### Content-Length = {1} ### Encoding = {2} ",
                        responseState.Response.StatusCode,
                        responseState.Response.ContentLength,
                        responseState.Encoding);

                    // Headers are kept as text; ReadWebStreamCallback later treats their presence
                    // as proof that the server answered.
                    responseState.Headers = String.Format("{0}", responseState.Response.Headers);
                    _log.Info("Response Headers: {0}", AmIOnUtils.Truncate(responseState.Headers, 500));

                    // Read the response
                    Stream responseStream = responseState.Response.GetResponseStream();
                    responseState.StreamResponse = responseStream;
                    // Reading goes on in ReadWebStreamCallback, and the caller is signaled only
                    // when the body ends or a read fails.
                    responseStream.BeginRead(responseState.BufferRead,
                        0,
                        BUFFER_SIZE,
                        new AsyncCallback(ReadWebStreamCallback),
                        responseState);
                }
                else
                {
                    SignalCaller();
                }
            }
            catch (WebException ex)
            {
                VerboseLogger.Instance.Log(String.Format("AmIONWorker {0} Exception for response: Message = {1} ### Status = {2} ", tag, ex.Message, ex.Status));
                _log.Error("ResponseCallback Exception for response: Message = {0} ### Status = {1}", ex.Message, ex.Status);
                _troubleShootLog.TroubleshootInfo("AMION_EXCEPTION", ex.Message);
                responseState.ResponseState = ResponseState.Exception;
                // The WebException status tells the caller why the request failed.
                responseState.ResponseExceptionStatus = ex.Status;
                SignalCaller();
            }
            catch (Exception ex)
            {
                VerboseLogger.Instance.Log(String.Format("AmIONWorker {0} Exception for response: Message = {1}", tag, ex.Message));
                _log.Error("ResponseCallback Exception for response: Message = {0}", ex.Message);
                _troubleShootLog.TroubleshootInfo("AMION_EXCEPTION", ex.Message);
                responseState.ResponseState = ResponseState.Exception;
                // Other exceptions carry no WebExceptionStatus, so ConnectFailure is recorded for
                // them.
                responseState.ResponseExceptionStatus = WebExceptionStatus.ConnectFailure;
                SignalCaller();
            }
        }

        /// <summary>
        /// Static because all the data it needs travels in the RequestState.
        /// </summary>
        private static void ReadWebStreamCallback(IAsyncResult asyncResult)
        {
            RequestState responseState = (RequestState)asyncResult.AsyncState;
            try
            {
                Stream responseStream = responseState.StreamResponse;
                // EndRead returns the number of bytes in this chunk; zero means the end of the
                // stream.
                int read = responseStream.EndRead(asyncResult);
                if (read > 0)
                {
                    // Each chunk of up to BUFFER_SIZE bytes is decoded with the response's
                    // encoding and appended.
                    responseState.ResponseBody.Append(
                        responseState.Encoding.GetString(responseState.BufferRead, 0, read));

                    // Chains the next read to this same callback until a read returns zero bytes.
                    responseStream.BeginRead(responseState.BufferRead,
                        0,
                        BUFFER_SIZE,
                        new AsyncCallback(ReadWebStreamCallback),
                        responseState);
                }
                else
                {
                    string responseText = null;
                    // An empty body only logs a warning; it is still marked Success below.
                    if (responseState.ResponseBody.Length > 0)
                    {
                        responseText = responseState.ResponseBody.ToString();
                    }

                    if (responseText != null)
                    {
                        VerboseLogger.Instance.Log(String.Format("AmIOnWorker#{0}: Recieved Response", responseState.Id));
                        // Only the first 500 characters of the body are logged.
                        _staticLog.Info("AmIOnWorker#{0}: Response contents = {1}",
                            responseState.Id, AmIOnUtils.Truncate(responseText, 500));
                    }
                    else
                    {
                        VerboseLogger.Instance.Log(String.Format("AmIOnWorker#{0}: Warning: Response content is EMPTY", responseState.Id));
                        _staticLog.Info("AmIOnWorker#{0}: Warning: Response content is EMPTY", responseState.Id);
                    }

                    // Close streams
                    responseStream.Close();
                    // Both the stream and the response are closed so the connection is released.
                    responseState.Response.Close();
                    // Success here means the body was read to its end; its content is only logged.
                    responseState.ResponseState = ResponseState.Success;
                    _staticLog.Info("AmIOnWorker#{0}: Closing ResponseStream & Response HTTP resources.", responseState.Id);

                    // The caller is signaled only after the state is marked Success, so a waiter
                    // never sees a half-done state.
                    SignalCaller();
                }
            }
            catch (Exception ex)
            {
                // WebException is logged with its status; other exceptions are logged with their
                // message only.
                if (ex is WebException)
                {
                    WebException wex = ex as WebException;
                    VerboseLogger.Instance.Log(String.Format("AmIOnWorker#{0}: Exception reading data from response: Exception = {1} ### Status: {2}", responseState.Id, wex.Message, wex.Status));

                    _staticLog.Error("AmIOnWorker#{0}: Exception reading data from response: Exception = {1} ### Status: {2}",
                        responseState.Id, wex.Message, wex.Status);
                }
                else
                {
                    VerboseLogger.Instance.Log(String.Format("AmIOnWorker#{0}: Exception reading data from response: Exception: {1}", responseState.Id, ex.Message));
                    _staticLog.Error("AmIOnWorker#{0}: Exception reading data from response: Exception: {1}",
                        responseState.Id, ex.Message);
                }

                _staticTroubleShootLog.TroubleshootInfo("AMION_EXCEPTION", ex.Message);

                // A read failure after headers arrived still counts as Success, since the server
                // did answer; without headers it is an Exception.
                if (!string.IsNullOrEmpty(responseState.Headers))
                {
                    _staticLog.Error(
                        "AmIOnWorker#{0}: Header available. Marking response as success",
                        responseState.Id);
                    responseState.ResponseState = ResponseState.Success;
                }
                else
                {
                    responseState.ResponseState = ResponseState.Exception;
                }

                // The caller is signaled on this failure path too, so the waiter is always
                // released.
                SignalCaller();
            }
        }

        /// <summary>
        /// Static; the state object is the RequestState registered in FireRequest.
        /// </summary>
        private static void RequestTimeoutCallback(Object state, bool timedout)
        {
            // timedout is false when the response handle was signaled in time, and then nothing is
            // done.
            if (timedout)
            {
                RequestState requestState = (RequestState)state;
                if (requestState != null)
                {
                    _staticTroubleShootLog.TroubleshootInfo("AMION_REQUEST_TIMEDOUT");
                    VerboseLogger.Instance.Log(String.Format("AmIOnWorker#{0}: Request TIMED OUT ... so aborted.", requestState.Id));
                    _staticLog.Info("AmIOnWorker#{0}: Request TIMED OUT ... so aborted.", requestState.Id);
                    // Abort cancels the pending request, and the state is marked TimedOut for
                    // ResponseCallback and the caller to see.
                    requestState.Request.Abort();
                    requestState.ResponseState = ResponseState.TimedOut;
                }
            }
        }

        private Encoding GetEncoding(HttpWebResponse response)
        {
            try
            {
                // A missing charset falls back to UTF-8; an unrecognized charset name makes
                // GetEncoding throw, and the catch also returns UTF-8.
                return response.CharacterSet == null ? Encoding.UTF8 : Encoding.GetEncoding(response.CharacterSet);
            }
            catch (Exception e)
            {
                _log.Error(e.Message);
                _log.Info("Invalid encoding, setting to UTF8");
                return Encoding.UTF8;
            }
        }

        /// <summary>
        /// Binds the callback.
        /// </summary>
        /// <param name="servicePoint">The service point.</param>
        /// <param name="remoteEndPoint">The remote end point.</param>
        /// <param name="retryCount">The retry count.</param>
        /// <returns>Returns IP EndPoint</returns>
        private IPEndPoint BindIPEndPointCallback(ServicePoint servicePoint, IPEndPoint remoteEndPoint, int retryCount)
        {
            // IPAddress.Any binds to no particular address; it stays the choice if the adapter has
            // no address of the remote's family.
            IPAddress bindingIP = IPAddress.Any;

            // On retries 1 to 4 for a bound request, the adapter's addresses are read again in
            // case they changed since the request was fired.
            if ((!_useAnyInterface) && (_networkInterface != null) && (retryCount>0) && (retryCount<5))
            {
                _log.Info("Adapter IP properties might have changed. Get IP properties again, retry attempt={0}", retryCount);
                /// Adapter IP properties might have changed. Get IP properties again
                IPInterfaceProperties networkProperties = _networkInterface.GetIPProperties();
                _adapterAddresses = networkProperties.UnicastAddresses;
            }

            if (_adapterAddresses != null)
            {
                foreach (UnicastIPAddressInformation unicastAddress in _adapterAddresses)
                {
                    // The address family must match: for an IPv4 remote, the adapter's first IPv4
                    // address is chosen, and IPv6 addresses are skipped.
                    bool addrFound = unicastAddress.Address.AddressFamily == remoteEndPoint.AddressFamily;                    
                    if (addrFound)
                    {
                        bindingIP = unicastAddress.Address;
                        break;
                    }
                }

                // Attempts 0 to 4 return an endpoint; from attempt 5 on, null is returned.
                if (retryCount < 5)
                {
                    _log.Info("BindIPEndPointCallback: Attempt#={0} {1} -> {2}, AddressFamily={3}", retryCount, bindingIP, remoteEndPoint, remoteEndPoint.AddressFamily);                    
                    // Port 0 lets the operating system choose the local port.
                    return new IPEndPoint(bindingIP, 0);
                }
                _log.Error("BindIPEndPointCallback: Failed to bind to IP Endpoint {0}, using default route, Attempt#={1}", bindingIP, retryCount);
                // The log line calls this the default route.
                return null;
            }
            
            // Unbound requests have no addresses, so no endpoint is chosen.
            return null;
        }

        /// <summary>
        /// Get the HostName from the AmIOn URL
        /// </summary>
        /// <param name="amionurl">AmIOn url</param>
        /// <returns>HostName from AmIOn URL</returns>
        private string GetHostName(AmIOnURL amionurl)
        {
            string host = string.Empty;
            try
            {
                Uri url = new Uri(amionurl.Url);
                host = url.GetComponents(UriComponents.Host, UriFormat.Unescaped);
            }
            catch(Exception ex)
            {
                // A malformed URL is logged and yields an empty host, which ResolveIPAddress then
                // tries to resolve.
                _log.Error(ex);
            }

            return host;
        }

        /// <summary>
        /// Returns weather the device is linked
        /// </summary>
        /// <returns>Returns true if the interface or adapter is Linked up, false otherwise</returns>
        private bool IsLinkedUp()
        {
            bool isDeviceConnected = false;
            // Without a specific interface, any connected device counts; with one, only that
            // interface's link state counts.
            if (null == _networkInterface)
            {
                if (AmIOnUtils.IsDeviceConnected())
                {
                    isDeviceConnected = true;
                }
            }
            else
            {
                AmILinkedUp amilinkedup = new AmILinkedUp();
                if (amilinkedup.AmILinked(_networkInterface))
                {
                    isDeviceConnected = true;
                }
            }
            return isDeviceConnected;
        }
        /// <summary>
        /// Attempt to resolve the ip address
        /// </summary>
        /// <returns>Returns true if the hostname resolution succeeds, false otherwise</returns>
        private bool ResolveIPAddress()
        {
            /// Variable isResolving is used to keep track of whether
            /// the for loop should run again to retry hostname resolution
            bool isResolving = true;
            // Stays false unless an attempt returns no error and at least one address.
            bool isHostNameResolved = false;

            NetUtilities nt = new NetUtilities();
            // Filled by GetIPAddressByHostName; only its count is used here.
            var list=new List<string>();            
            int attemptCount = 1;
            // retry every second
            int sleepTime = 1000;
            string host=GetHostName(_amIOnURL);
            // Each pass checks the deadline, tries once, sleeps one second, then checks the link,
            // so a 60-second deadline allows about 60 attempts.
            while(isResolving)
            {
                // The deadline is shared with the request, so slow resolution leaves less time for
                // the HTTP call.
                if (DateTime.Now > _workerEndTime)
                {
                    isResolving = false;
                    _log.Info("Hostname resolution attempt #{0} timed out", attemptCount);
                    break;
                }
                _log.Info("Attempt #{0} to resolve hostname:{1}", attemptCount, host);
                NETUTIL_ERROR_CODES result = nt.GetIPAddressByHostName(host, ref list);
                // Success needs both an error-free result and a non-empty address list.
                if (result == NETUTIL_ERROR_CODES.NETUTIL_ERROR_NONE && list.Count > 0)
                {
                    isHostNameResolved = true;
                    _log.Info("Hostname resolution attempt #{0} succeeded", attemptCount);
                    break;
                }
                // Sleeps only after a failed attempt, so a first-try success returns at once.
                Thread.Sleep(sleepTime);

                // Break out of this loop if the technology is already down after waking up.
                if(IsLinkedUp()==false)
                {
                    _log.Info("No Device is Connected, return");
                    // A lost link ends the loop after this pass instead of retrying until the
                    // deadline.
                    isResolving = false;
                }                
                attemptCount++;                                
            }
            return isHostNameResolved;
        }
        /// <summary>
        /// Suppress the windows Identity flow.
        /// </summary>
        /// <param name="threadFlowControl">The thread flow control.</param>
        /// <param name="restore">if set to <c>true</c> [restore].</param>
        private void SuppressFlowWindowsIdentity(ref AsyncFlowControl threadFlowControl, ref bool restore)
        {
            // Cleared first so the caller never restores a suppression this call did not start.
            restore = false;
            // When flow is already suppressed, threadFlowControl is left as passed and restore
            // stays false.
            if (!SecurityContext.IsWindowsIdentityFlowSuppressed())
            {
                // The returned AsyncFlowControl is what RestoreFlowWindowsIdentity later undoes.
                threadFlowControl = SecurityContext.SuppressFlowWindowsIdentity();
                restore = true;
            }
        }

        /// <summary>
        /// Restore windows identity flow.
        /// </summary>
        /// <param name="threadFlowControl">The thread flow control.</param>
        private void RestoreFlowWindowsIdentity(AsyncFlowControl threadFlowControl)
        {
            // Undo runs only while the flow is still suppressed.
            if (SecurityContext.IsWindowsIdentityFlowSuppressed())
            {
                threadFlowControl.Undo();
            }
        }
        #endregion
    }
}
