/*
 * Runs one captive-portal sign-in session as an event-driven finite state machine, with an
 * optional captcha detour. The IAuthenticator methods load credentials and portal data, then start
 * the machine. ChooseState posts either a fresh-start event or a restore event. Each state's
 * OnEnter handler issues an HTTP request through a new CommTask. Notification events posted to the
 * machine then pick the next transition, and each transition handler records URLs, status and
 * failure codes in shared fields. DoneAuthenticating reports the outcome to the
 * IAuthenticationProgress sink, and Close sends the logoff request whose answer moves the machine
 * to Closed.
 */
using System;
using System.Threading;
using sydeTix.Authentication;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;
using sydeTix.GISEvents;
using sydeTix.Logger;
using sydeTix.StateMachine;
using System.Net.NetworkInformation;

namespace sydeTix.GISTasks
{
    /// <summary>
    ///     Gateway Interface Service is a framework for controlling and monitoring
    ///     the HTTP interaction with a captive portal or captive wired gateway while
    ///     authenticating a user MiPAD.
    /// </summary>
    public class GISCaptchaStateMachine : FiniteStateMachine, IAuthenticator, IGisTask
    {
        /// <summary>
        /// Captcha timeout in seconds. OnEnterCaptchaLaunch passes it through TimeSpan.FromSeconds,
        /// so 300 gives a five-minute one-shot timer.
        /// </summary>
        public const int CAPTCHATIMEOUT = 300; 
        /// <summary>
        /// Limit on Lookup round trips. _redirectCount is raised on each Lookup entry before
        /// authentication starts, and a lookup event is refused once the count is above this value.
        /// With 6, the seventh entry makes the count 7, and the next lookup event ends in
        /// MaxRedirectCountExceeded.
        /// </summary>
        private const int RedirectCountMax = 6;
        /// <summary>
        /// Used as the fallback NextUrl when Lookup has no URL to follow, and passed to
        /// CommTask.Authenticate as the originating server.
        /// </summary>
        private const string OriginatingServerName = "http://sniff.portal.example";
        /// <summary>
        /// Logger for this machine; credentials are logged by user and domain name only, never the
        /// password.
        /// </summary>
        private readonly AppLog _log = new AppLog("", true);

        //static reference count to detect the GC's leakage.
        private static int _instanceCount = 0;

        /// <summary>
        /// ChooseState is the state the machine sits in before Start; both Authenticate and
        /// RestoreLogonState assert it before starting.
        /// </summary>
        private enum CaptchaStates
        {
            ChooseState,
            Lookup,                             // Perform http get initial request and the resolve the redirection URL.
            Authenticate,                       // HTTP Post for the AUTHENTICATION URL
            CaptchaLaunch,           // Captcha Image is received
            CaptchaWait,                 // Captcha Image is not received. poll
            CaptchaComplete,
            AuthenticatePoll,                   // Http GET for the polling URL, can be looped for delays.
            CredentialsWait,                    // Prompt User and wait for response
            DoneAuthenticating,                 // Connection Completed.
            Logoff,                       // Logoff has been Initiated
            Closed,                     // Logging Off or After logging of state with NotificationHandler Pending
        }

        /// <summary>
        /// Written by RestoreLogonState on the caller's thread before Start and read by
        /// OnEnterChooseState, so it is volatile.
        /// </summary>
        private volatile bool _startFromLogonState;

        /// <summary>
        /// Private trigger events posted by the machine to itself: one to begin a fresh sign-in,
        /// one to resume from a cached logon state.
        /// </summary>
        private class _StartAuthentication : AbstractMobilityEngineEvent { }
        private class _RestoreLogonState : AbstractMobilityEngineEvent { }

        /// <summary>
        /// Posted by OnEnterAuthenticate when the user name or password is missing. It moves the
        /// machine to CredentialsWait.
        /// </summary>
        protected class _EmptyCredentials : AbstractMobilityEngineEvent { }

        /// <summary>
        /// Posted on any fatal path. The AnyState transition takes it straight to Closed.
        /// </summary>
        protected class _AbortEvent : AbstractMobilityEngineEvent { }
        

        private readonly uint _sessionId;
        private IAuthenticationProgress _progress;

        /// <summary>
        /// Starts as Failure, so DoneAuthenticating reports a failure unless a handler has recorded
        /// Success.
        /// </summary>
        protected GisAuthStatusNotificationEvent.Status _authCompletionStatus = GisAuthStatusNotificationEvent.Status.Failure;

        private string _userName;
        private string _domainName;
        private string _password;

        /// <summary>
        /// Portal data handed in by Authenticate. When the header is non-empty, the first Lookup
        /// parses this data instead of sending a GET.
        /// </summary>
        private string _initialRedirectResponse;
        private string _initialRedirectHeader;

        //  adding user agent to create http connections
        private string _userAgent;
        /// <summary>
        /// Read from the arguments and logged. It does not change any branch shown here.
        /// </summary>
        private bool _iSEELEnabled;

        // Retry Limit for the sequence of captive portal interactions
        /// <summary>
        ///     Number of redirects received in this session.
        /// </summary>
        private int _redirectCount;

        /// <summary>
        /// Starts empty rather than null. Its setter ignores empty values, so it keeps the last
        /// non-empty redirection URL an event supplied.
        /// </summary>
        private string _redirectionUrl = string.Empty;

        //  Used when redirecting to GC the broken down URL will not be auto filled.
        public GisFailure _authFailure;
        /// <summary>
        /// Set by Close before the logoff GET. OnGisLogoffHttpError accepts an HTTP error in
        /// DoneAuthenticating only while it is true.
        /// </summary>
        private volatile bool _doingLogoff;

        //Communication Endpoint to be used in this session.
        private CommTask _commTask;
        /// <summary>
        /// Becomes true once the captcha succeeds and is passed to later polling GETs.
        /// OnEnterAuthenticate clears it for each credential post.
        /// </summary>
        private bool _isCaptchaSuccess = false;

        /// <summary>
        /// When true, OnEnterLookup skips the network and forces the redirect-limit failure path.
        /// </summary>
        public bool SimulategGisFailure = false;
        private string _captchaUrl;
        /// <summary>
        /// One-shot captcha timer. It is disposed by StopCatpchaTimer on completion, on status
        /// reports and before a new timer is made.
        /// </summary>
        private ManagedTimer _captchaTimer;
        /// <summary>
        /// Gates ReportCaptchaStatus, so captcha status is only sent to the progress sink after a
        /// captcha was actually launched.
        /// </summary>
        private bool _isCaptchaLaunched;
        /// <summary>
        /// Set when credentials are first posted. After that, Lookup entries, for example from
        /// CaptchaLaunch, no longer count toward RedirectCountMax.
        /// </summary>
        private bool _isAuthStarted;

        public string NetworkName { get; set; }

        public string UserAgent { get; set; }

        public NetworkInterface NetInterface { get; set; }

        public bool SimulateGisFailure { get; set; }

        /// <summary>
        /// Per-network HTTP timeouts in seconds, keyed by name. May be null, in which case default
        /// timeouts stay in effect.
        /// </summary>
        private HttpTimeoutMap _httpTimeoutMap;

        /// <summary>
        /// Waits for any earlier instance to exit before counting this one. It then wires states
        /// and transitions, but does not start the machine.
        /// </summary>
        public GISCaptchaStateMachine(uint sessionId, IAuthenticationProgress progress)
            : base("GISCaptchaSM", typeof(CaptchaStates))
        {
            _sessionId = sessionId;

            CheckForCleanState();
            // Raised only after CheckForCleanState, so the check sees the count of other instances
            // only. GCStateMachineTaskOnExit lowers it again.
            Interlocked.Increment(ref _instanceCount);

            InitializeStateMachine(progress);
        }

        private void CheckForCleanState()
        {
            // Polls the shared count up to 10 times at 100 ms, so it waits at most about one
            // second for a previous machine's exit handler to run.
            for (int retries = 0; 
                 _instanceCount > 0 && retries < 10; // max waiting time = 1 seconds
                 retries++)
            {
                Thread.Sleep(100);
            }

            // Only asserts. Construction goes on even if an older instance is still counted.
            Logic.Assert(_instanceCount == 0, "Multiple active GISCaptchaStateMachine are unexpected");
        }

        private void InitializeStateMachine(IAuthenticationProgress progress)
        {
            // Capture parameters
            // All of these need to be initialized before the first poll as we block all events until we enter ChooseState
            _progress = progress;
   
            // Machine-wide enter and exit hooks. Enter resets per-run state; exit reports closure
            // and releases the instance count.
            this.OnEnter += this.GisStateMachineTaskOnEnter;
            this.OnExit += this.GCStateMachineTaskOnExit;

            //States

            States[CaptchaStates.ChooseState].OnEnter += this.OnEnterChooseState;
            // Each state's OnEnter starts that state's HTTP work or reporting. CredentialsWait and
            // Closed have no enter handler, so they only wait for events.
            States[CaptchaStates.Lookup].OnEnter += this.OnEnterLookup;
            States[CaptchaStates.Authenticate].OnEnter += this.OnEnterAuthenticate;
            States[CaptchaStates.AuthenticatePoll].OnEnter += this.OnEnterAuthenticatePoll;
            States[CaptchaStates.DoneAuthenticating].OnEnter += this.OnEnterDoneAuthenticating;
            
            States[CaptchaStates.CaptchaLaunch].OnEnter += this.OnEnterCaptchaLaunch;
            States[CaptchaStates.CaptchaWait].OnEnter += this.OnEnterCaptchaAuthenticating;
            States[CaptchaStates.CaptchaComplete].OnEnter += this.OnEnterCaptchaAuthDone;
            States[CaptchaStates.Logoff].OnEnter += this.OnEnterLogoff;

            // Enter when a session starts - Note that many events may be pending when we start the state machine, so be careful about ordering
            AddTransition<_StartAuthentication>(
                CaptchaStates.ChooseState, CaptchaStates.Lookup,
                OnStartAuthentication);

            // Enter when bring up a cached network 
            AddTransition<_RestoreLogonState>(
                CaptchaStates.ChooseState, CaptchaStates.DoneAuthenticating,
                OnRestoreLogonState);

            //Seen a Redirection
            AddTransition<GisAuthNotificationEvent>(
                CaptchaStates.Lookup, CaptchaStates.Authenticate,
                OnAuthenticateRedirectReceived);

            // The two GisLookupNotificationEvent transitions out of Lookup have complementary
            // guards. OnLookupReceived accepts while _redirectCount is at most RedirectCountMax,
            // and loops back to Lookup for another GET.
            AddTransition<GisLookupNotificationEvent>(
                CaptchaStates.Lookup, CaptchaStates.Lookup,
                OnLookupReceived);


            // GisCaptchaAuthWait Event
            AddTransition<CaptchaAuthStatusWaitNotificationEvent>(
                CaptchaStates.Lookup, CaptchaStates.CaptchaWait,
                OnCaptchaWaitReceived);


            // OnLookupMaxCountReceived accepts only when _redirectCount is above RedirectCountMax,
            // and records MaxRedirectCountExceeded before DoneAuthenticating.
            AddTransition<GisLookupNotificationEvent>(
                CaptchaStates.Lookup, CaptchaStates.DoneAuthenticating,
                OnLookupMaxCountReceived);

            // A status event while still in Lookup is treated as a lookup error; OnLookupError
            // always records Failure.
            AddTransition<GisAuthStatusNotificationEvent>(
                CaptchaStates.Lookup, CaptchaStates.DoneAuthenticating,
                OnLookupError);

            // Final login status from the credential post. OnAuthCompletedReceived accepts only
            // Success or Failure values.
            AddTransition<GisAuthStatusNotificationEvent>(
                CaptchaStates.Authenticate, CaptchaStates.DoneAuthenticating,
                OnAuthCompletedReceived);

            // {HTTP GET returned status 3 and Redirection URL}
            AddTransition<GisAuthStatusWaitNotificationEvent>(
                CaptchaStates.Authenticate, CaptchaStates.AuthenticatePoll,
                OnAuthWaitReceived);


            // {HTTP GET returned status 5 or HTTP POST Failure}
            AddTransition<GisBadCredentialsNotificationEvent>(
                CaptchaStates.Authenticate, CaptchaStates.CredentialsWait,
                OnAuthBadCredentialsReceived);


            // Missing user name or password takes the same path as bad credentials. The machine
            // waits in CredentialsWait for Reauthenticate.
            AddTransition<_EmptyCredentials>(
                CaptchaStates.Authenticate, CaptchaStates.CredentialsWait,
                OnEmptyCredentials);

            // The portal asked for a captcha after the credential post; the handler stores the
            // captcha, logoff and poll URLs.
            AddTransition<CaptchaAuthStatusLaunchNotificationEvent>(
                CaptchaStates.Authenticate, CaptchaStates.CaptchaLaunch,
                OnCaptchaLaunchReceived);

             
            // Repeated wait events keep re-entering AuthenticatePoll, and each entry sends one
            // more GET to the current poll URL.
            AddTransition<GisAuthStatusWaitNotificationEvent>(
                CaptchaStates.AuthenticatePoll, CaptchaStates.AuthenticatePoll,
                OnAuthWaitReceived);

            // {HTTP GET returned status 5 or HTTP POST Failure}
            AddTransition<GisBadCredentialsNotificationEvent>(
                CaptchaStates.AuthenticatePoll, CaptchaStates.CredentialsWait,
                OnAuthBadCredentialsReceived);

            AddTransition<GisAuthStatusNotificationEvent>(
                CaptchaStates.AuthenticatePoll, CaptchaStates.DoneAuthenticating,
                OnAuthCompletedReceived);

            // GisCaptchaAuthWait Event
            AddTransition<CaptchaAuthStatusWaitNotificationEvent>(
                CaptchaStates.AuthenticatePoll, CaptchaStates.CaptchaWait,
                OnCaptchaWaitReceived);

            // The only exit from CredentialsWait. Reauthenticate posts this event, and re-entering
            // Authenticate retries the post with the new values.
            AddTransition<GisNewCredentialsNotificationEvent>(
                CaptchaStates.CredentialsWait, CaptchaStates.Authenticate,
                OnNewCredentialsReceived);


            // Captcha 
            AddTransition<GisLookupNotificationEvent>(
                CaptchaStates.CaptchaLaunch, CaptchaStates.Lookup,
                OnLookupReceived);

             // GisCaptchaAuthWait Event
            AddTransition<CaptchaAuthStatusWaitNotificationEvent>(
                CaptchaStates.CaptchaLaunch, CaptchaStates.CaptchaWait,
                OnCaptchaWaitReceived);

            // Captcha result from CaptchaLaunch or CaptchaWait. OnCaptchaCompleteReceived stores
            // the status, and CaptchaComplete acts on it.
            AddTransition<CaptchaAuthStatusNotificationEvent>(
                CaptchaStates.CaptchaLaunch, CaptchaStates.CaptchaComplete,
                OnCaptchaCompleteReceived);

            // Captcha Wait state
            // GisCaptchaAuthWait Event
            AddTransition<CaptchaAuthStatusWaitNotificationEvent>(
                CaptchaStates.CaptchaWait, CaptchaStates.CaptchaWait,
                OnCaptchaWaitReceived);
            
            AddTransition<CaptchaAuthStatusNotificationEvent>(
                CaptchaStates.CaptchaWait, CaptchaStates.CaptchaComplete,
                OnCaptchaCompleteReceived);


            // After a captcha success, CaptchaComplete's GET can lead to polling, a final status
            // or bad credentials, just as a credential post can.
            AddTransition<GisAuthStatusWaitNotificationEvent>(
                CaptchaStates.CaptchaComplete, CaptchaStates.AuthenticatePoll,
                OnAuthWaitReceived);

            AddTransition<GisAuthStatusNotificationEvent>(
                CaptchaStates.CaptchaComplete, CaptchaStates.DoneAuthenticating,
                OnAuthCompletedReceived);

            // {HTTP GET returned status 5 or HTTP POST Failure}
            AddTransition<GisBadCredentialsNotificationEvent>(
                CaptchaStates.CaptchaComplete, CaptchaStates.CredentialsWait,
                OnAuthBadCredentialsReceived);



            // Initiate Logout as result of having sent the Logoff URL with DoRedirect=True
            AddTransition<GisLogoffNotificationEvent>(
                CaptchaStates.DoneAuthenticating, CaptchaStates.Closed,
                OnLogoffCompletedReceived);

            // Initiate Logout as result of having sent the Logoff URL with DoRedirect=True but receiveing an http error.
            AddTransition<GisHttpErrorNotificationEvent>(
                CaptchaStates.DoneAuthenticating, CaptchaStates.Closed,
                OnGisLogoffHttpError);

            // Supposedly we have gotten a redirection back. Should this be an error?
            AddTransition<GisLookupNotificationEvent>(
                CaptchaStates.DoneAuthenticating, CaptchaStates.Logoff,
                OnLogoffReceived);

            // Unexpected Event
            AddTransition<GisAbstractNotificationEvent>(
                CaptchaStates.DoneAuthenticating, CaptchaStates.Closed,
                OnLogoffUnexpectedEventReceived);

            // Logoff has been initiated and we have received the Logoff completion
            AddTransition<GisLogoffNotificationEvent>(
                CaptchaStates.Logoff, CaptchaStates.Closed,
                OnLogoffCompletedReceived);

            // Further lookup events during logoff only update NextUrl and stay in Logoff.
            AddTransition<GisLookupNotificationEvent>(
                CaptchaStates.Logoff, CaptchaStates.Logoff,
                OnLogoffReceived);

            // the AnyState handles all cases that we don't specifically process
            AddTransition<GisHttpErrorNotificationEvent>(
                FiniteStateMachine.AnyState, CaptchaStates.DoneAuthenticating,
                OnGisLoginHttpError);

            // Unexpected post close notifications... just ignore
            AddTransition<GisAbstractNotificationEvent>(
                CaptchaStates.Closed, CaptchaStates.Closed,
                OnGisOrphanNotification);

            // abort
            AddTransition<_AbortEvent>(
                FiniteStateMachine.AnyState, CaptchaStates.Closed,
                OnAbort);
        }


        /// <summary>
        /// Clears per-run URL, counter and captcha flags. With these cleared, the first Lookup can
        /// use the initial portal data, since _redirectCount is 0.
        /// </summary>
        protected void GisStateMachineTaskOnEnter()
        {
            _nextUrl        = null;
            _cancelUrl      = null;
            _captchaUrl = null;
            _redirectCount  = 0;
            _isCaptchaLaunched = false;
            _logonUrl = string.Empty;
            _isAuthStarted = false;
        }

        // no meaning if run from the machine task, and must guard the access with a mutex lock if leave in in the destructor.
        protected void GCStateMachineTaskOnExit()
        {
            // Sends a Close captcha status if a captcha was launched, before the instance count is
            // released.
            ReportStateMachineExit();

            // Compare-and-swap loop that lowers the count only while it is positive. A count of 1
            // becomes 0, and a count already at 0 leaves the loop unchanged, so the count never
            // goes negative.
            int oldCount;
            do
            {
                oldCount = _instanceCount;
            } while (oldCount > 0 && Interlocked.CompareExchange(ref _instanceCount, oldCount - 1, oldCount) != oldCount);
        }

        /// <summary>
        /// Chooses the first real transition. A restored session jumps to DoneAuthenticating, and
        /// any other start begins with Lookup.
        /// </summary>
        private void OnEnterChooseState()
        {
            if (_startFromLogonState)
            {
                PostEvent(new _RestoreLogonState());
            }
            else
            {
                PostEvent(new _StartAuthentication());
            }
        }

        protected void OnEnterLookup()
        {
            // Simulated failure sets the count to 10, above the limit of 6, and posts a lookup
            // event. OnLookupMaxCountReceived then accepts it and records MaxRedirectCountExceeded
            // without any network traffic.
            if (SimulategGisFailure)
            {
                _redirectCount = GISCaptchaStateMachine.RedirectCountMax + 4;
                var nEvt = new GisLookupNotificationEvent(null);
                PostEvent(nEvt);
                return;
            }

                // Only do http-get for the first time with "sniff" URL
                if (_redirectCount == 0 && !string.IsNullOrEmpty(_initialRedirectHeader))
                {
                    _commTask = new CommTask(this, null);
                    _commTask.ProcessInitialGISData(_initialRedirectHeader, _initialRedirectResponse);
                }
                else
                {
                    // NextUrl's setter ignores empty values, so this fallback only applies when no
                    // URL was ever recorded.
                    if (string.IsNullOrEmpty(_nextUrl))
                    {
                        NextUrl = OriginatingServerName; // we shouldn't get here, but, set it just in case!
                    }

                    // Each request gets a fresh CommTask built with the previous one.
                    _commTask = new CommTask(this, _commTask);
                    _commTask.PerformHttpGet(this.NextUrl);
                }

                // Counting stops once credentials have been posted, so post-login lookups cannot
                // trip the redirect limit.
                if (!_isAuthStarted)
                {
                    _redirectCount++;
                }


        }

        protected void OnEnterAuthenticate()
        {
            // All three values are checked so each missing one is logged. Only the user name and
            // password block the post; an empty domain does not.
            bool fEmptyName = CheckForEmptyString(_userName, "Username");
            CheckForEmptyString(_domainName, "DomainName");
            bool fEmptyPass = CheckForEmptyString(_password, "Password");

            if (fEmptyName || fEmptyPass)
            {
                PostEvent(new _EmptyCredentials());
                return;
            }

            // Without a logon URL from a redirect event there is nothing to post to. It aborts and
            // reports LookupFailure directly, rather than going through DoneAuthenticating.
            if (string.IsNullOrEmpty(LogonUrl))
            {
                PostEvent(new _AbortEvent());
                ReportAuthenticationFailure(GisFailure.LookupFailure);
                return;
            }

            // Credentials are only posted to URLs starting with the lower-case text "https". The
            // check is case-sensitive, so an upper-case scheme takes the insecure path below.
            if (LogonUrl.StartsWith("https"))
            {
                _isAuthStarted = true;
                _isCaptchaSuccess = false; // done for the split logon URLS
                _commTask = new CommTask(this, _commTask);
                // Applies the configured post timeout, if any, before Authenticate starts the
                // request.
                SetHttpTimeoutForPostCred(ref _commTask); //task 1453438: set http timeout for external auth
                _commTask.Authenticate(LogonUrl, _userName, _password, OriginatingServerName);
                return;
            }

            // Reuses the HTTP-error path: the AnyState handler turns this reason into
            // GisFailure.InsecureGateway and moves to DoneAuthenticating, which reports the
            // failure.
            var evt = new GisHttpErrorNotificationEvent(ConnectionErrors.InSecureGateway.ToString());

            _log.Error("Authentication is not supported for unsecured url: " + LogonUrl);
            PostEvent(evt);
        }


        /// <summary>
        /// Returns true for null or empty input and logs which field is missing; returns false
        /// otherwise.
        /// </summary>
        private bool CheckForEmptyString(string s, string name)
        {
            if (!string.IsNullOrEmpty(s))
            {
                return false;
            }

            _log.Info("{0} is {1}", name, ((s == null) ? null : "empty"));
            return true;
        }

        private void OnEnterAuthenticatePoll()
        {
            InitiatePolling();
        }

        /// <summary>
        ///     Do a sanity check then summarize the results of the authentication process;
        /// </summary>
        protected void OnEnterDoneAuthenticating()
        {
            switch (_authCompletionStatus)
            {
                case GisAuthStatusNotificationEvent.Status.Success:
                    _progress.ReportAuthenticationSuccess(_sessionId, SerializeLogonState(), RedirectionUrl, 17050);
                    // Sends Connected only when a captcha was launched during this run.
                    ReportConnectionSuccess();
                    return;
                case GisAuthStatusNotificationEvent.Status.Failure:
                    PostEvent(new _AbortEvent());
                    ReportAuthenticationFailure(_authFailure);
                    return;
                default:
                    // Any status other than Success or Failure, such as CaptchaMaxRetry, asserts
                    // and reports the failure without posting an abort.
                    Logic.Assert(false, "Unhandled GisAuthStatusNotificationEvent.Status");
                    ReportAuthenticationFailure(_authFailure);
                    return;
            }
        }

        /// <summary>
        /// Posts a Success logoff at once, so reaching Logoff ends in Closed through
        /// OnLogoffCompletedReceived.
        /// </summary>
        private void OnEnterLogoff()
        {
            PostEvent(new GisLogoffNotificationEvent(GisLogoffNotificationEvent.Status.Success));
        }

        /// <summary>
        /// Pairs the failure code with the last GIS response code held by the comm task.
        /// </summary>
        protected void ReportAuthenticationFailure(GisFailure code)
        {
            var failureObject = new GisFailureObject(code, GISCaptchaCommTask.GisResponseCode);
            _progress.ReportAuthenticationFailure(_sessionId, failureObject);
        }

        private bool OnStartAuthentication(_StartAuthentication evt)
        {
            return true;
        }

        /// <summary>
        /// A restored session has no new HTTP exchange, so it sets Success here, and
        /// DoneAuthenticating reports the cached session as signed in.
        /// </summary>
        private bool OnRestoreLogonState(_RestoreLogonState evt)
        {
            // RestoreLogonState() -- make us think that the authentication was successful
            _authCompletionStatus = GisAuthStatusNotificationEvent.Status.Success;
            return true;
        }

        /// <summary>
        /// The login URL becomes both the next URL and the logon URL that Authenticate posts to.
        /// The abort URL is kept as the cancel URL, and the portal's location details go to the
        /// progress sink.
        /// </summary>
        protected bool OnAuthenticateRedirectReceived(GisAuthNotificationEvent evt)
        {
            NextUrl = evt.LoginURL; // extend the Next URL
            LogonUrl = evt.LoginURL;
            CancelUrl = evt.AbortLoginURL;
            _progress.ReportGISParameters(_sessionId, evt.AccessLocation, evt.LocationName, evt.LoginURL);
            return true;
        }

        /// <summary>
        /// Refuses the event above the limit, leaving it to OnLookupMaxCountReceived; otherwise it
        /// records the URL for the next Lookup GET.
        /// </summary>
        protected bool OnLookupReceived(GisLookupNotificationEvent evt)
        {
            if (_redirectCount > RedirectCountMax)
            {
                return false;
            }
 
            NextUrl = evt.NextUrl;   // Next URL
            return true;
        }

        protected bool OnLookupMaxCountReceived(GisLookupNotificationEvent evt)
        {
            if (_redirectCount > RedirectCountMax)
            {
                _authCompletionStatus = GisAuthStatusNotificationEvent.Status.Failure;
                _authFailure = GisFailure.MaxRedirectCountExceeded;
                return true;
            }
            return false;
        }

        /// <summary>
        /// An empty poll URL keeps the previous NextUrl, so polling repeats the last URL. The
        /// logoff URL is also stored as the cancel URL.
        /// </summary>
        protected bool OnAuthWaitReceived(GisAuthStatusWaitNotificationEvent evt)
        {
            if (!string.IsNullOrEmpty(evt.PollUrl))
            {
                NextUrl = evt.PollUrl; // next URL
            }

            RedirectionUrl = evt.RedirectionUrl;    // Redirection URL
            CancelUrl = evt.LogoffUrl;
            LogoffUrl = evt.LogoffUrl;

            return true;
        }

        /// <summary>
        /// Always Failure. The comm task's last response code picks the reason: 105 and 255 map to
        /// specific failures, and any other value maps to LookupFailure.
        /// </summary>
        protected bool OnLookupError(GisAuthStatusNotificationEvent evt)
        {
            // Error during redirection.
            _authCompletionStatus = GisAuthStatusNotificationEvent.Status.Failure;
            if (CommTask.GisResponseCode == 105) //response code 105
            {
                _authFailure = GisFailure.ServerDisabled;
            }
            else if (CommTask.GisResponseCode == 255) //response code 255
            {
                _authFailure = GisFailure.GatewayError;
            }
            else
            {
                _authFailure = GisFailure.LookupFailure;
            }
            return true;
        }

        /// <summary>
        /// For Failure, the comm task's response code refines the reason. Codes 0, 102, 105 and 255
        /// each have a mapping, and any other code maps to AuthenticationFailure. Other status
        /// values are refused.
        /// </summary>
        protected bool OnAuthCompletedReceived(GisAuthStatusNotificationEvent evt)
        {
            switch (evt.AuthenticationStatus)
            {
                case GisAuthStatusNotificationEvent.Status.Success:
                    LogoffUrl = evt.LogoffUrl;
                    _authCompletionStatus = evt.AuthenticationStatus;
                    RedirectionUrl = evt.RedirectionUrl;
                    return true;
                case GisAuthStatusNotificationEvent.Status.Failure:
                    _authCompletionStatus = evt.AuthenticationStatus;
                    if (CommTask.GisResponseCode == 0)
                    {
                        _authFailure = GisFailure.UnexpectedResponseToLoginPost;
                    }
                    else if (CommTask.GisResponseCode == 102)
                    {
                        _authFailure = GisFailure.AuthenticationServerError;
                    }
                    else if (CommTask.GisResponseCode == 105) //response code 105
                    {
                        _authFailure = GisFailure.ServerDisabled;
                    }
                    else if (CommTask.GisResponseCode == 255) //response code 255
                    {
                        _authFailure = GisFailure.GatewayError;
                    }
                    else
                    {
                        _authFailure = GisFailure.AuthenticationFailure;
                    }
                    return true;
            }
            return false;
        }


        /// <summary>
        /// Sends a Close captcha status if a captcha was launched, then asks the progress sink for
        /// new credentials; the machine waits in CredentialsWait.
        /// </summary>
        protected bool OnAuthBadCredentialsReceived(GisBadCredentialsNotificationEvent evt)
        {
            ReportAuthConnectionFailure();
            _progress.ReportBadCredentials(_sessionId);
            return true;
        }

        protected bool OnEmptyCredentials(_EmptyCredentials evt)
        {
            ReportAuthConnectionFailure();
            _progress.ReportBadCredentials(_sessionId);
            return true;
        }
        /// <summary>
        /// Overwrites all three credentials, even with empty values. OnEnterAuthenticate then
        /// checks them again.
        /// </summary>
        protected bool OnNewCredentialsReceived(GisNewCredentialsNotificationEvent evt)
        {
            _userName = evt.UserName;
            _password = evt.Password;
            _domainName = evt.Domain;

            return true;
        }

        /// <summary>
        /// Reached from Logoff, or from DoneAuthenticating when the logoff GET sent by Close
        /// answers. The logoff status becomes the close result, and InternalError is used only for
        /// an unhandled status.
        /// </summary>
        protected bool OnLogoffCompletedReceived(GisLogoffNotificationEvent evt)
        {
            if ((CaptchaStates)CurrentState != CaptchaStates.Logoff)
            {
                // Logoff is a sub-state of DoneAuthenticating, and can be viewed as a sequential extension. However, during that time, we are
                // in a separate state, in which case our error handlers etc, for DoneAuthenticating are in a different state and not executing
                Logic.Assert((CaptchaStates)CurrentState == CaptchaStates.DoneAuthenticating, "Unexpected State");
            }

            //  The Gateway Interface Service successfully logged off the captive portal or hot spot. Thanks!
            var closeResult = GisCloseResult.InternalError;

            switch (evt.LogoffStatus)
            {
                case GisLogoffNotificationEvent.Status.Success:
                    closeResult = GisCloseResult.LogoffSuccess;
                    break;
                case GisLogoffNotificationEvent.Status.Failure:
                    closeResult = GisCloseResult.LogoffFailure;
                    break;
                default:
                    Logic.Assert(false, "Unhandled GisLogoffNotificationEvent.Status");
                    break;
            }

            var closedObject = new GisCloseResultObject(closeResult);
            _progress.ReportClosed(_sessionId, closedObject);

            return true;
        }

        /// <summary>
        /// Stores the URL given by a lookup event after sign-in and moves to, or stays in, Logoff.
        /// </summary>
        private bool OnLogoffReceived(GisLookupNotificationEvent evt)
        {
            // Next is LOGOFF
            NextUrl = evt.NextUrl;
            return true;
        }

        /// <summary>
        /// Catch-all for any other GIS notification after sign-in. It closes the session with
        /// UnexpectedLogoffEvent instead of leaving it open.
        /// </summary>
        protected bool OnLogoffUnexpectedEventReceived(GisAbstractNotificationEvent evt)
        {
            Logic.Assert((CaptchaStates)CurrentState == CaptchaStates.DoneAuthenticating, "Unexpected State");

            Logic.Warning(false, "GISCaptchaStateMachine: OnLogoffUnexpectedEventReceived: Unexpected Status=" + evt);

            var closedObject = new GisCloseResultObject(GisCloseResult.UnexpectedLogoffEvent);
            _progress.ReportClosed(_sessionId, closedObject);

            return true; // event is handled at this point
        }

        /// <summary>
        /// Accepts HTTP errors in DoneAuthenticating only during a logoff started by Close,
        /// reporting LogoffHttpError; otherwise it returns false.
        /// </summary>
        protected bool OnGisLogoffHttpError(GisHttpErrorNotificationEvent evt)
        {
            if (_doingLogoff)
            {
                var closedObject = new GisCloseResultObject(GisCloseResult.LogoffHttpError);
                _progress.ReportClosed(_sessionId, closedObject);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Maps the failure reason text to a GisFailure by comparing it with ConnectionErrors
        /// names. When no name matches, the current state decides: Lookup gives RedirectUrlError,
        /// AuthenticatePoll gives AuthPollError, and any other state gives HttpError.
        /// </summary>
        protected bool OnGisLoginHttpError(GisHttpErrorNotificationEvent evt)
        {
            Logic.Assert(!_doingLogoff, "Unexpected event");

            _authCompletionStatus = GisAuthStatusNotificationEvent.Status.Failure;
            if (evt.FailureReason.Equals(ConnectionErrors.CertValidationFailure.ToString()))
            {
                _authFailure = GisFailure.CertificateValidationFailure;
            }
            else if (evt.FailureReason.Equals(ConnectionErrors.RemoteCertificateChainErrors.ToString()))
            {
                _authFailure = GisFailure.RemoteCertificateChainErrors;
            }
            else if (evt.FailureReason.Equals(ConnectionErrors.RemoteCertificateNoChain.ToString()))
            {
                _authFailure = GisFailure.RemoteCertificateNoChain;
            }
            else if (evt.FailureReason.Equals(ConnectionErrors.RemoteCertificateNameMismatch.ToString()))
            {
                _authFailure = GisFailure.RemoteCertificateNameMismatch;
            }
            else if (evt.FailureReason.Equals(ConnectionErrors.RemoteCertificateNotAvailable.ToString()))
            {
                _authFailure = GisFailure.RemoteCertificateNotAvailable;
            }
            else if (evt.FailureReason.Equals(ConnectionErrors.AuthenticationFailure.ToString()))
            {
                _authFailure = GisFailure.LoginPostFailure;
            }
            else if (evt.FailureReason.Equals(ConnectionErrors.InSecureGateway.ToString()))
            {
                _authFailure = GisFailure.InsecureGateway;
            }
            else if (evt.FailureReason.Equals(ConnectionErrors.GisProtocolError.ToString())) // 17001
            {
                _authFailure = GisFailure.GisProtocolError;
            }
            else if (evt.FailureReason.Equals(ConnectionErrors.NoRedirectUrl.ToString())) // 17302
            {
                _authFailure = GisFailure.NoRedirectUrl;
            }
            else if (evt.FailureReason.Equals(ConnectionErrors.NoGisTagsFound.ToString())) // 17501
            {
                // CurrentState is still the state in which the error arrived, so the same reason
                // gives RedirectUrlError in Lookup and HttpError elsewhere.
                _authFailure = CurrentState.CompareTo(CaptchaStates.Lookup) == 0 ? GisFailure.RedirectUrlError : GisFailure.HttpError;
            }
            else if (CurrentState.CompareTo(CaptchaStates.Lookup) == 0) //this error is relatd to splash page while getting redirect from a url
            {
                _authFailure = GisFailure.RedirectUrlError;
            }
            else if (CurrentState.CompareTo(CaptchaStates.AuthenticatePoll) == 0) //this error is related to polling in login page after posting credentials
            {
                _authFailure = GisFailure.AuthPollError;
            }
            else                                            
            {
                _authFailure = GisFailure.HttpError; 
            }
            return true;
        }

        protected bool OnAbort(_AbortEvent evt)
        {
            Logic.Warning(false, "Aborting GIS");
            return true;
        }

        /// <summary>
        ///     This is probably a redundant statemenet. 
        ///         in which case it might be useful to log it as a serious error.
        ///
        /// Every statement should be evaulated for its exception handling.
        ///
        /// </summary>
        /// <param name="evt"></param>
        /// <returns>Always true</returns>
        protected bool OnGisOrphanNotification(GisAbstractNotificationEvent evt)
        {
            Logic.Warning(false, "Orphan GIS Notification" + evt.ToString());
            return true;
        }

        #region IAuthenticator Members

        /// <summary>
        /// Every key listed here is read by Authenticate with the dictionary indexer, so callers
        /// must supply all ten.
        /// </summary>
        AuthenticationKey[] IAuthenticator.GetAuthenticationKeys()
        {
            return new[] 
                       {
                           AuthenticationKey.NetworkName,
                           AuthenticationKey.UserName,
                           AuthenticationKey.DomainName,
                           AuthenticationKey.Password,
                           AuthenticationKey.iSEELEnabled,
                           AuthenticationKey.NetworkInterface,
                           AuthenticationKey.InitialRedirectResponse,
                           AuthenticationKey.InitialRedirectHeader,
                           AuthenticationKey.UserAgent,
                           AuthenticationKey.HttpTimeoutMap
                       };
        }

        /// <summary>
        /// Only credentials are needed to retry, matching what Reauthenticate reads.
        /// </summary>
        AuthenticationKey[] IAuthenticator.GetReauthenticationKeys()
        {
            return new[] { AuthenticationKey.UserName, AuthenticationKey.DomainName, AuthenticationKey.Password };
        }

        /// <summary>
        /// Loads the session inputs and starts the machine, which enters ChooseState and goes on to
        /// Lookup. A missing key makes the indexer throw, and a null iSEELEnabled value fails the
        /// unboxing cast.
        /// </summary>
        void IAuthenticator.Authenticate(System.Collections.Generic.IDictionary<AuthenticationKey, object> args)
        {
            Logic.Assert((CaptchaStates)CurrentState == CaptchaStates.ChooseState, "Wrong Authenticate");

            NetworkName = (string)args[AuthenticationKey.NetworkName];
            NetInterface = (NetworkInterface)args[AuthenticationKey.NetworkInterface];
            _userName = (string)args[AuthenticationKey.UserName];
            _domainName = (string)args[AuthenticationKey.DomainName];
            _password = (string)args[AuthenticationKey.Password];

            _initialRedirectResponse = (string)args[AuthenticationKey.InitialRedirectResponse];
            _initialRedirectHeader = (string)args[AuthenticationKey.InitialRedirectHeader];
            _userAgent = (string)args[AuthenticationKey.UserAgent];

            _iSEELEnabled = (bool)args[AuthenticationKey.iSEELEnabled];
            _httpTimeoutMap = (HttpTimeoutMap)args[AuthenticationKey.HttpTimeoutMap];

            _log.Info("Authenticate(UserName={0}, DomainName={1}, iSEELEnabled={2})", _userName, _domainName, _iSEELEnabled);
            Start();
        }

        /// <summary>
        /// Does not change fields directly. It queues a credentials event, which is acted on only
        /// by the CredentialsWait transition.
        /// </summary>
        void IAuthenticator.Reauthenticate(System.Collections.Generic.IDictionary<AuthenticationKey, object> args)
        {
            string userName = (string)args[AuthenticationKey.UserName];
            string password = (string)args[AuthenticationKey.Password];
            string domain = (string)args[AuthenticationKey.DomainName];

            _log.Info("Reauthenticate(UserName={0}, DomainName={1})", userName, domain);

            var cEvt = new GisNewCredentialsNotificationEvent(userName, password, domain);
            PostEvent(cEvt);
        }

        /// <summary>
        /// Returns false and posts an abort when the cached state cannot be deserialized. On
        /// success it restores the network name and logoff URL, flags the restore and starts the
        /// machine.
        /// </summary>
        bool IAuthenticator.RestoreLogonState(string serializedLogonState, NetworkInterface networkInterface)
        {
            Logic.Assert((CaptchaStates)CurrentState == CaptchaStates.ChooseState, "Wrong RestoreLogonState");
            _log.Info("RestoreLogonState()");
            NetInterface = networkInterface;
            LogonState logonState = DeserializeLogonState(serializedLogonState);
            bool success = logonState != null;
            if (success)
            {

                NetworkName = logonState.NetworkName;
                LogoffUrl = logonState.LogoffUrl;
                _startFromLogonState = true;
                Start();
            }
            else
            {
                // message posted within its state machine
                PostEvent(new _AbortEvent());
            }

            return success;
        }

        /// <summary>
        /// With a logoff URL, sends the logoff GET and marks _doingLogoff; the answer moves
        /// DoneAuthenticating or Logoff to Closed. Without a logoff URL, it aborts straight to
        /// Closed.
        /// </summary>
        void IAuthenticator.Close(int msTimeout)
        {
            _log.Info("Close(CurrentState={0}, LogoffUrl={1})", CurrentState, this.LogoffUrl);
            // note: no timeout support
            if (LogoffUrl != null)
            {
                _commTask = new CommTask(this, _commTask);
                _doingLogoff = true;
                _commTask.PerformHttpGet(LogoffUrl, LogoffTimeout);
                // Cleared through the field because the LogoffUrl setter ignores null, which keeps
                // a second Close from repeating the GET.
                _logoffUrl = null;
            }
            else
            {
                PostEvent(new _AbortEvent());
            }
        }

        /// <summary>
        /// Cancels the machine without a logoff request or a close report.
        /// </summary>
        void IAuthenticator.Kill()
        {
            _log.Info("Kill(CurrentState={0})", CurrentState);
            Cancel();
        }

        #endregion

        /// <summary>
        /// Timeout passed with the logoff GET in Close.
        /// </summary>
        const int LogoffTimeout = 10000;

        private string _nextUrl;
        private string _cancelUrl;
        private string _logonUrl;
        private string _logoffUrl;

        /// <summary>
        /// Tells the progress sink where the captcha is, arms a fresh timeout and starts polling
        /// NextUrl, which OnCaptchaLaunchReceived set to the poll URL.
        /// </summary>
        private void OnEnterCaptchaLaunch()
        {
            _log.Info("Captcha Enabled network. URL: {0}", _captchaUrl);
            RequestCaptchaLaunch();
            _isCaptchaLaunched = true;
            StopCatpchaTimer();
            _captchaTimer = new ManagedTimer("Captcha Timeout Timer", TimeSpan.FromSeconds(CAPTCHATIMEOUT), OnCaptchaTimeout);
            _captchaTimer.AutoReset = false;
            _captchaTimer.Start();
            InitiatePolling();
        }

        /// <summary>
        /// Runs when the timer fires without a captcha result. It reports a Close captcha status,
        /// records CaptchaTimeout, aborts the machine and reports the failure.
        /// </summary>
        private void OnCaptchaTimeout(object sender, EventArgs e)
        {
            StopCatpchaTimer();
            ReportCaptchaTimeout();
            _authFailure = GisFailure.CaptchaTimeout;
            PostEvent(new _AbortEvent());
            ReportAuthenticationFailure(_authFailure);
        }

        /// <summary>
        /// Disposes the current timer if one exists; the reference itself is kept.
        /// </summary>
        private void StopCatpchaTimer()
        {
            if (_captchaTimer != null)
            {
                _captchaTimer.Dispose();
            }
        }

        private void OnEnterCaptchaAuthenticating()
        {
            InitiatePolling();
        }

        /// <summary>
        /// Success stops the timeout and sends a GET to NextUrl with the captcha-success flag.
        /// Failure and CaptchaMaxRetry report the captcha closed, abort and report _authFailure.
        /// Other values report without aborting.
        /// </summary>
        private void OnEnterCaptchaAuthDone()
        {
            switch (_authCompletionStatus)
            {
                case GisAuthStatusNotificationEvent.Status.Success:
                    _isCaptchaSuccess = true; //done for captcha URL
                    StopCatpchaTimer();
                    _commTask = new CommTask(this, _commTask);
                    _commTask.PerformHttpGet(this.NextUrl, _isCaptchaSuccess);
                    return;
                case GisAuthStatusNotificationEvent.Status.Failure:
                    ReportCaptchaFailed();
                    PostEvent(new _AbortEvent());
                    ReportAuthenticationFailure(_authFailure);
                    return;
                case GisAuthStatusNotificationEvent.Status.CaptchaMaxRetry:
                    ReportCaptchaMaxRetry();
                    PostEvent(new _AbortEvent());
                    ReportAuthenticationFailure(_authFailure);
                    return;
                default:
                    Logic.Fail("GISCaptchaStateMachine: Unhandled GisAuthStatusNotificationEvent.Status in OnEnterCaptchaAuthDone ");
                    ReportCaptchaFailed();
                    ReportAuthenticationFailure(_authFailure);
                    return;
            }
        }

        /// <summary>
        /// Empty values in the event leave the earlier logoff and poll URLs in place, because those
        /// setters ignore them.
        /// </summary>
        private bool OnCaptchaLaunchReceived(CaptchaAuthStatusLaunchNotificationEvent evt)
        {
            _captchaUrl = evt.CaptchaUrl;
            LogoffUrl = evt.LogoffUrl;
            NextUrl = evt.PollUrl;
            return true;
        }
       
        private bool OnCaptchaWaitReceived(CaptchaAuthStatusWaitNotificationEvent evt)
        {
            NextUrl = evt.PollUrl; // next URL
            return true;
        }

        /// <summary>
        /// Records the captcha outcome and failure code for OnEnterCaptchaAuthDone, and refuses any
        /// other status value.
        /// </summary>
        private bool OnCaptchaCompleteReceived(CaptchaAuthStatusNotificationEvent evt)
        {
            switch (evt.AuthenticationStatus)
            {
                case GisAuthStatusNotificationEvent.Status.Success:
                    _authCompletionStatus = evt.AuthenticationStatus;
                    return true;
                case GisAuthStatusNotificationEvent.Status.Failure:
                    _authCompletionStatus = evt.AuthenticationStatus;
                    _authFailure = GisFailure.CaptchaFailure;
                    return true;
                case GisAuthStatusNotificationEvent.Status.CaptchaMaxRetry:
                    _authCompletionStatus = evt.AuthenticationStatus;
                    _authFailure = GisFailure.CaptchaMaxRetry;
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Shared by AuthenticatePoll, CaptchaLaunch and CaptchaWait: one GET to the current
        /// NextUrl with the current captcha-success flag.
        /// </summary>
        private void InitiatePolling()
        {
            _commTask = new CommTask(this, _commTask);
            _commTask.PerformHttpGet(this.NextUrl, _isCaptchaSuccess);
        }

        private void RequestCaptchaLaunch()
        {
            _progress.ReportWaitingForCaptcha(_sessionId, _captchaUrl);
        }

        /// <summary>
        /// Does nothing unless a captcha was launched. Each report also stops the timer, so a late
        /// timeout cannot follow a reported outcome.
        /// </summary>
        private void ReportCaptchaStatus(ExternalAuthenticationStatus status, string reason)
        {
            // Report status only if captcha is launched. 
            if (_isCaptchaLaunched)
            {
                StopCatpchaTimer();
                _log.Info("ReportCaptchaStatus: Status={0} Reason={1}", status, reason);
                _progress.ReportCaptchaStatus(_sessionId, status);
            }
        }

        private void ReportCaptchaTimeout()
        {
            ReportCaptchaStatus(ExternalAuthenticationStatus.Close, "Captcha Timeout");
        }

        private void ReportCaptchaMaxRetry()
        {
            ReportCaptchaStatus(ExternalAuthenticationStatus.Close, "Captcha Max Retry");
        }

        private void ReportCaptchaFailed()
        {
            ReportCaptchaStatus(ExternalAuthenticationStatus.Close, "Captcha Failed");
        }

        private void ReportConnectionSuccess()
        {
            ReportCaptchaStatus(ExternalAuthenticationStatus.Connected, "Captcha Validation success");
        }

        private void ReportAuthConnectionFailure()
        {
            ReportCaptchaStatus(ExternalAuthenticationStatus.Close, "Authentication failied");
        }

        private void ReportStateMachineExit()
        {
            ReportCaptchaStatus(ExternalAuthenticationStatus.Close, "GC State machine exited");
        }

        /// <summary>
        /// Reads the AuthPostCredTimeout entry in seconds and converts it to milliseconds for the
        /// comm task, so 30 becomes 30000. A null map or task, or a missing entry, keeps the
        /// default.
        /// </summary>
        private void SetHttpTimeoutForPostCred(ref CommTask commTask)
        {
            if (_httpTimeoutMap == null || commTask == null)
            {
                return;
            }
            int timeout = -1;
            if (_httpTimeoutMap.TryGetValue("AuthPostCredTimeout", out timeout))
            {
                commTask.SetHttpGetPostTimeout(timeout*1000);
                _log.Info("set http timeout {0}seconds for network {1} for authentication", timeout, NetworkName);
            }
            else
            {
                _log.Verbose("no http timeout configured for network {0} for authentication, will use default", NetworkName);
            }
        }

        /// <summary>
        /// Stores only the network name and logoff URL, which RestoreLogonState and Close need to
        /// resume and later log off.
        /// </summary>
        private string SerializeLogonState()
        {
            var serializer = new LogonStateSerializer();
            var logonState = new LogonState(NetworkName, LogoffUrl);
            string serializedLogonState = serializer.Serialize(logonState);
            Logic.Assert(serializedLogonState != null, "SerializeLogonState Error");
            return serializedLogonState;
        }

        /// <summary>
        /// A null result is treated as failure by RestoreLogonState.
        /// </summary>
        private LogonState DeserializeLogonState(string serializedLogonState)
        {
            var serializer = new LogonStateSerializer();
            return serializer.Deserialize(serializedLogonState);
        }

        #region properties
        /// <summary>
        /// Like the other URL properties below, the setter ignores null and empty values, so an
        /// event without a URL keeps the last good one. Code that must clear a URL writes the field
        /// directly.
        /// </summary>
        protected string NextUrl
        {
            get { return _nextUrl; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _nextUrl = value;
                }
            }
        }

        protected string RedirectionUrl
        {
            get { return _redirectionUrl; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _redirectionUrl = value;
                }
            }
        }

        protected string LogonUrl
        {
            get { return _logonUrl; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _logonUrl = value;
                }
            }
        }

        protected string LogoffUrl
        {
            get { return _logoffUrl; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _logoffUrl = value;
                }
            }
        }

        protected string CancelUrl
        {
            get { return _cancelUrl; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _cancelUrl = value;
                }
            }
        }

        #endregion

        /// <summary>
        /// Lets holders of the machine as an IGisTask queue events on it through the base
        /// PostEvent.
        /// </summary>
        void IGisTask.PostEvent(IMobilityEngineEvent e)
        {
            base.PostEvent(e);
        }
    }
}
