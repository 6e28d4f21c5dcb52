/*
 * Runs one network-login session as a finite state machine. The IAuthenticator entry points store
 * credentials and settings and start the machine. ChooseState then goes either to a fresh Lookup
 * or, when a saved logon state is restored, straight to DoneAuthenticating. Each state's enter
 * handler hands its HTTP work to a new CommTask, and results come back as notification events
 * posted through IGisTask.PostEvent. Transition handlers record URLs, _authCompletionStatus and
 * _authFailure, which OnEnterDoneAuthenticating turns into a success or failure report to the
 * IAuthenticationProgress sink. Close sends the logoff request, and an _AbortEvent moves any state
 * to Closed.
 */
using sydeTix.EventDispatchAndSink;
using sydeTix.GISEvents;
using sydeTix.Logger;
using sydeTix.StateMachine;
using sydeTix.Constants;
using System.Threading;
using sydeTix.Authentication;
using System.Collections.Generic;
using System;
using System.Net.NetworkInformation;

namespace sydeTix.GISTasks
{
	public class GisStateMachine : FiniteStateMachine, IAuthenticator, IGisTask
	{
		protected AppLog _log = new AppLog("", true);

		#region Private and protected data

		// normally we start in
		// AuthenticationStates.ChooseState, but if we're resuming
		// from a web portal, then it will be
		// AuthenticationStates.DoneAuthenticating
		protected volatile bool _startFromLogonState = false;
		/// <summary>
		/// Identifier passed back with every call to _progress, so the sink can tell which session
		/// a report belongs to.
		/// </summary>
		protected uint _sessionId;
		/// <summary>
		/// Sink for all outcomes: GIS parameters, success, failure, bad credentials and close
		/// results.
		/// </summary>
		protected IAuthenticationProgress _progress;

		public string NetworkName { get; set; }
		public string UserAgent { get; set; }
		public NetworkInterface NetInterface { get; set; }

	    protected string _userName;
		protected string _domainName;
		protected string _password;
		protected string _initialRedirectResponse;
		protected string _initialRedirectHeader;
		protected bool _iSEELEnabled = false;
		/// <summary>
		/// Counts entries into Lookup. It is reset when the machine is entered and incremented
		/// after each Lookup request is issued, then compared with RedirectCountMax by the two
		/// lookup handlers.
		/// </summary>
		protected int _redirectCount = 0;
		protected const int RedirectCountMax = 6;
		protected const string OriginatingServerName = "http://sniff.example";
		/// <summary>
		/// Failure reason chosen by the transition handlers and reported when DoneAuthenticating is
		/// entered with a Failure status. It starts as GisFailure.None.
		/// </summary>
		protected GisFailure _authFailure;
		/// <summary>
		/// Set only by Close. It makes OnGisLogoffHttpError accept an HTTP error as a logoff result
		/// instead of a login error.
		/// </summary>
		protected volatile bool _doingLogoff = false;
		/// <summary>
		/// The current network operation. Each new request builds a CommTask from the previous one,
		/// and Cancel kills it.
		/// </summary>
		protected CommTask _commTask;
		public bool SimulateGisFailure { get; set; }
		/// <summary>
		/// Defaults to Failure, so reaching DoneAuthenticating without a handler that records
		/// Success reports a failure carrying _authFailure.
		/// </summary>
		protected GisAuthStatusNotificationEvent.Status _authCompletionStatus = GisAuthStatusNotificationEvent.Status.Failure;
		/// <summary>
		/// Shared by all instances. It is raised in each constructor and lowered on machine exit;
		/// Interlocked keeps concurrent updates consistent.
		/// </summary>
		protected static int _instanceCount = 0;
		protected HttpTimeoutMap _httpTimeoutMap;
		#endregion

		#region States
		public enum GisStates
		{
			ChooseState,
			Lookup,
			Authenticate,
			CaptchaLaunch,
			CaptchaWait,
			CaptchaComplete,
			CheckAmIOn,
			AuthenticatePoll,
			CredentialsWait,
			DoneAuthenticating,
			Logoff,
			Closed
		};
		#endregion

		#region Transition Events
		/// <summary>
		/// Private events used only to drive transitions from inside the machine; none of them
		/// carries data.
		/// </summary>
		protected class _StartAuthentication : AbstractMobilityEngineEvent {}
		protected class _RestoreLogonState : AbstractMobilityEngineEvent {}
		protected class _EmptyCredentials : AbstractMobilityEngineEvent { }
		protected class _AbortEvent : AbstractMobilityEngineEvent { }
		#endregion

		/// <summary>
		/// Sets the URL fields directly because the property setters ignore empty values.
		/// </summary>
		public GisStateMachine(uint sessionId, IAuthenticationProgress progress)
			: base("GisSM", typeof(GisStateMachine.GisStates))
		{
			_sessionId = sessionId;
            _logonUrl = _redirectionUrl = string.Empty;

			Logic.Track(false, "GisStateMachine: Entering: instanceCount={0}", _instanceCount);
			Interlocked.Increment(ref _instanceCount);

			InitializeStateMachine(progress);
		}

		/// <summary>
		/// Lets a subclass supply its own thread name and state enum. Unlike the other constructor,
		/// this one leaves _redirectionUrl unset.
		/// </summary>
		public GisStateMachine(uint sessionId, IAuthenticationProgress progress, string threadName, Type enumStates)
			: base(threadName, enumStates)
		{
			_sessionId = sessionId;
            _logonUrl = string.Empty;

			Logic.Track(false, "GisStateMachine: Entering: instanceCount={0}", _instanceCount);
			Interlocked.Increment(ref _instanceCount);

			InitializeStateMachine(progress);
		}

		/// <summary>
		/// Wires the enter handlers and the event-to-transition table. A transition's handler
		/// returns true to take the transition and false to decline it.
		/// </summary>
		protected virtual void InitializeStateMachine(IAuthenticationProgress progress)
		{
			_progress = progress;
			_authFailure = GisFailure.None;

			// Handle state enter/exit actions
			OnEnter += GisStateMachineTaskOnEnter;
			OnExit += GisStateMachineTaskOnExit;

			States[(Enum)GisStates.ChooseState].OnEnter += OnEnterChooseState;

			States[(Enum)GisStates.Lookup].OnEnter += OnEnterLookup;
			States[(Enum)GisStates.Authenticate].OnEnter += OnEnterAuthenticate;
			States[(Enum)GisStates.AuthenticatePoll].OnEnter += OnEnterAuthenticatePoll;
			States[(Enum)GisStates.DoneAuthenticating].OnEnter += OnEnterDoneAuthenticating;
			
			// Handle state transitions
			AddTransition<_StartAuthentication>((Enum)GisStates.ChooseState, (Enum)GisStates.Lookup, OnStartAuthentication);
			// Reached only when RestoreLogonState set _startFromLogonState, which skips all
			// network steps.
			AddTransition<_RestoreLogonState>((Enum)GisStates.ChooseState, (Enum)GisStates.DoneAuthenticating, OnRestoreLogonState);

			AddTransition<GisAuthNotificationEvent>((Enum)GisStates.Lookup, (Enum)GisStates.Authenticate, OnAuthenticateRedirectReceived);
			// Two transitions from Lookup share this event type, with complementary count checks.
			// With RedirectCountMax at 6, a count of 6 or less loops back to Lookup, and 7 or more
			// goes to DoneAuthenticating.
			AddTransition<GisLookupNotificationEvent>((Enum)GisStates.Lookup, (Enum)GisStates.Lookup, OnLookupReceived);
			AddTransition<GisLookupNotificationEvent>((Enum)GisStates.Lookup, (Enum)GisStates.DoneAuthenticating, OnLookupMaxCountReceived);
			AddTransition<GisAuthStatusNotificationEvent>((Enum)GisStates.Lookup, (Enum)GisStates.DoneAuthenticating, OnLookupError);

			// Authenticate and AuthenticatePoll share the completion, wait and bad-credentials
			// handlers, so a poll result is handled exactly like the first post.
			AddTransition<GisAuthStatusNotificationEvent>((Enum)GisStates.Authenticate, (Enum)GisStates.DoneAuthenticating, OnAuthCompletedReceived);
			AddTransition<GisAuthStatusWaitNotificationEvent>((Enum)GisStates.Authenticate, (Enum)GisStates.AuthenticatePoll, OnAuthWaitReceived);
			AddTransition<GisBadCredentialsNotificationEvent>((Enum)GisStates.Authenticate, (Enum)GisStates.CredentialsWait, OnAuthBadCredentialsReceived);
			AddTransition<_EmptyCredentials>((Enum)GisStates.Authenticate, (Enum)GisStates.CredentialsWait, OnEmptyCredentials);
			
			AddTransition<GisAuthStatusWaitNotificationEvent>((Enum)GisStates.AuthenticatePoll, (Enum)GisStates.AuthenticatePoll, OnAuthWaitReceived);
			AddTransition<GisBadCredentialsNotificationEvent>((Enum)GisStates.AuthenticatePoll, (Enum)GisStates.CredentialsWait, OnAuthBadCredentialsReceived);
			AddTransition<GisAuthStatusNotificationEvent>((Enum)GisStates.AuthenticatePoll, (Enum)GisStates.DoneAuthenticating, OnAuthCompletedReceived);

			AddTransition<GisNewCredentialsNotificationEvent>((Enum)GisStates.CredentialsWait, (Enum)GisStates.Authenticate, OnNewCredentialsReceived);

			// The three exits from DoneAuthenticating to Closed cover the logoff reply, a logoff
			// HTTP error and any other notification.
			AddTransition<GisLogoffNotificationEvent>((Enum)GisStates.DoneAuthenticating, (Enum)GisStates.Closed, OnLogoffCompletedReceived);
			AddTransition<GisHttpErrorNotificationEvent>((Enum)GisStates.DoneAuthenticating, (Enum)GisStates.Closed, OnGisLogoffHttpError);
			AddTransition<GisAbstractNotificationEvent>((Enum)GisStates.DoneAuthenticating, (Enum)GisStates.Closed, OnLogoffUnexpectedEventReceived);
			// Catches HTTP errors in every state. OnGisLoginHttpError records the failure, and
			// entering DoneAuthenticating reports it.
			AddTransition<GisHttpErrorNotificationEvent>(AnyState, (Enum)GisStates.DoneAuthenticating, OnGisLoginHttpError);

			// Late notifications after Closed are absorbed here and only logged.
			AddTransition<GisAbstractNotificationEvent>((Enum)GisStates.Closed, (Enum)GisStates.Closed, OnGisOrphanNotification);
			AddTransition<_AbortEvent>(AnyState, (Enum)GisStates.Closed, OnAbort);
		}

		#region AndroidGisTaskStateMachine Implementation
		/// <summary>
		/// Clears per-session URLs and the redirect count when the machine is entered. It writes
		/// the fields directly because the setters cannot store null.
		/// </summary>
		protected virtual void GisStateMachineTaskOnEnter()
		{
			_nextUrl = null;
			_cancelUrl = null;
			_logonUrl = string.Empty;
			_redirectCount = 0;
		}

		/// <summary>
		/// Balances the constructor's increment. A negative count means more exits than constructed
		/// instances.
		/// </summary>
		protected virtual void GisStateMachineTaskOnExit()
		{
			Interlocked.Decrement(ref _instanceCount);
			Logic.Track(false, "GisStateMachine: Exited: instanceCount={0}", _instanceCount);
			Logic.Assert(_instanceCount >= 0, "Multiple unexpected GisStateMachines exits: instanceCount={0}", _instanceCount);
		}
		#endregion

		#region Common states' handlers
		/// <summary>
		/// The start-up fork, chosen by the flag that only RestoreLogonState sets.
		/// </summary>
		protected void OnEnterChooseState()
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

		/// <summary>
		/// The first branch forces a failure without network access. The second reuses redirect
		/// data the caller already captured, on the first entry only. Otherwise a GET is sent to
		/// NextUrl.
		/// </summary>
		protected virtual void  OnEnterLookup()
		{
			if (SimulateGisFailure)
			{
				// Pushes the count past RedirectCountMax (10, then 11 after the increment below),
				// so OnLookupMaxCountReceived takes the posted event and the session fails with
				// MaxRedirectCountExceeded.
				_redirectCount = RedirectCountMax + 4;
                PostEvent(new GisLookupNotificationEvent(null));
			}
			else if ((_redirectCount == 0) && !string.IsNullOrEmpty(_initialRedirectHeader))
			{
				// No earlier task exists on this path, so null is passed and no HTTP request is
				// made.
				_commTask = new CommTask(this, null);
				_commTask.ProcessInitialGISData(_initialRedirectHeader, _initialRedirectResponse);
			}
			else
			{
				// With no URL from an earlier redirect, the first probe goes to
				// OriginatingServerName.
				if (string.IsNullOrEmpty(NextUrl))
				{
					NextUrl = OriginatingServerName;
				}

				_commTask = new CommTask(this, _commTask);
				_commTask.PerformHttpGet(NextUrl);
			}
			// Runs after the request is issued, so the first lookup reply is checked against a
			// count of 1.
			_redirectCount++;
		}

		/// <summary>
		/// Needs the credentials and a LogonUrl recorded by OnAuthenticateRedirectReceived.
		/// </summary>
		protected virtual void OnEnterAuthenticate()
		{
			bool abort = CheckForEmptyString(_userName, "Username");
			// An empty domain name is only logged; it does not block the post.
			CheckForEmptyString(_domainName, "DomainName");
			abort |= CheckForEmptyString(_password, "Password");

			if (abort)
			{
				PostEvent(new _EmptyCredentials());
				return;
			}

			// No login URL was learned during lookup, so the session aborts and reports a lookup
			// failure.
			if (string.IsNullOrEmpty(LogonUrl))
			{
				PostEvent(new _AbortEvent());
				ReportAuthenticationFailure(GisFailure.LookupFailure);
			}
			else
			{
				// Credentials are posted only when the logon URL starts with the lowercase prefix
				// "https". Every other URL is reported as InSecureGateway, which
				// OnGisLoginHttpError maps to InsecureGateway.
				if (LogonUrl.StartsWith("https"))
				{
					_commTask = new CommTask(this, _commTask);
					
					// Only the credential post gets the configured timeout; the other requests
					// keep the CommTask default.
					SetHttpTimeoutForPostCred(ref _commTask);

					_commTask.Authenticate(LogonUrl, _userName, _password, OriginatingServerName);
				}
				else
				{
					// Sent through the normal HTTP error path, so OnGisLoginHttpError records the
					// failure and the machine moves to DoneAuthenticating.
					var httpEvt = new GisHttpErrorNotificationEvent(ConnectionErrors.InSecureGateway.ToString());
					_log.Error("Authentication is not supported for unsecured url: " + LogonUrl);
					PostEvent(httpEvt);
				}
			}
		}

		/// <summary>
		/// Returns true for null or empty and logs which of the two it was.
		/// </summary>
		protected bool CheckForEmptyString(string s, string name)
		{
			if (string.IsNullOrEmpty(s))
			{
				_log.Info("{0} is {1}", name, s == null ? "null" : "empty");
				return true;
			}

			return false;
		}

		/// <summary>
		/// Re-polls the URL from the latest wait event; OnAuthWaitReceived updates NextUrl each
		/// time.
		/// </summary>
		protected virtual void OnEnterAuthenticatePoll()
		{
			_commTask = new CommTask(this, _commTask);
			_commTask.PerformHttpGet(NextUrl);
		}

		/// <summary>
		/// Turns the status recorded by the incoming transition into a report to _progress.
		/// </summary>
		protected virtual void OnEnterDoneAuthenticating()
		{
			switch (_authCompletionStatus)
			{
			case GisAuthStatusNotificationEvent.Status.Success:
				// Passes the serialized network name and logoff URL, so a later RestoreLogonState
				// can resume this session.
				_progress.ReportAuthenticationSuccess(_sessionId, SerializeLogonState(), RedirectionUrl, 17050);
				break;

			case GisAuthStatusNotificationEvent.Status.Failure:
				// Closes the machine via OnAbort before the failure is reported.
				PostEvent(new _AbortEvent());
				ReportAuthenticationFailure(_authFailure);
				break;

			default:
				Logic.Assert(false, "Unhandled GisAuthStatusNotificationEvent.Status");
				ReportAuthenticationFailure(_authFailure);
				break;
			}
		}

        /// <summary>
        /// Pairs the failure reason with the last GIS response code read from CommTask.
        /// </summary>
        protected void ReportAuthenticationFailure(GisFailure code)
        {
            GisFailureObject failObj = new GisFailureObject(code, CommTask.GisResponseCode);
            _progress.ReportAuthenticationFailure(_sessionId, failObj);
        }
		#endregion

		#region State transitions' on event handlers

		protected bool OnStartAuthentication(_StartAuthentication evt)
		{
			return true;
		}

		/// <summary>
		/// The session was already logged on, so DoneAuthenticating reports success without
		/// contacting the network.
		/// </summary>
		protected bool OnRestoreLogonState(_RestoreLogonState evt)
		{
			_authCompletionStatus = GisAuthStatusNotificationEvent.Status.Success;
			return true;
		}

		/// <summary>
		/// The login URL is used both as the next request and as the credential post target, and it
		/// is reported to the sink with the location details.
		/// </summary>
		protected bool OnAuthenticateRedirectReceived(GisAuthNotificationEvent evt)
		{
			NextUrl = evt.LoginURL;
            LogonUrl = evt.LoginURL;
			CancelUrl = evt.AbortLoginURL;

            _progress.ReportGISParameters(_sessionId, evt.AccessLocation, evt.LocationName, evt.LoginURL);

            return true;
		}

		/// <summary>
		/// Follows the next redirect while within the limit. It declines once the count passes
		/// RedirectCountMax, leaving the event to OnLookupMaxCountReceived.
		/// </summary>
		protected virtual bool OnLookupReceived(GisLookupNotificationEvent evt)
		{
			if (_redirectCount <= RedirectCountMax)
			{
				NextUrl = evt.NextUrl;

				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Accepts only past the limit. For example, a count of 7 records Failure and
		/// MaxRedirectCountExceeded.
		/// </summary>
		protected bool OnLookupMaxCountReceived(GisLookupNotificationEvent evt)
		{
			if (_redirectCount > RedirectCountMax)
			{
				_authCompletionStatus = GisAuthStatusNotificationEvent.Status.Failure;
				_authFailure = GisFailure.MaxRedirectCountExceeded;
				return true;
			}
			else 
			{
				return false ;
			}
		}

		/// <summary>
		/// Stores the poll URL and the logoff URL. The logoff URL is saved at this point so that
		/// Close can log off even while polling.
		/// </summary>
		protected bool OnAuthWaitReceived(GisAuthStatusWaitNotificationEvent evt)
		{
			NextUrl = evt.PollUrl;
			CancelUrl = evt.LogoffUrl;
			LogoffUrl = evt.LogoffUrl;
            RedirectionUrl = _redirectionUrl;

            return true;
		}

		/// <summary>
		/// Lookup ended with a status instead of a login URL. Response code 105 maps to
		/// ServerDisabled, 255 to GatewayError, and anything else to LookupFailure.
		/// </summary>
		protected bool OnLookupError(GisAuthStatusNotificationEvent evt)
		{
			_authCompletionStatus = GisAuthStatusNotificationEvent.Status.Failure;

			if (CommTask.GisResponseCode == 105)
			{
				_authFailure = GisFailure.ServerDisabled;
			}
			else if (CommTask.GisResponseCode == 255)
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
		/// Success records the logoff and redirection URLs for later logoff and for the success
		/// report. Failure picks the reason from the last response code. Any other status returns
		/// false, so no transition is taken.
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
                // Response code 0 maps to UnexpectedResponseToLoginPost, 102 to
                // AuthenticationServerError, 105 to ServerDisabled, 255 to GatewayError, and any
                // other value to AuthenticationFailure.
                if (CommTask.GisResponseCode == 0)
                {
                    _authFailure = GisFailure.UnexpectedResponseToLoginPost;
                }
                else if (CommTask.GisResponseCode == 102)
                {
                    _authFailure = GisFailure.AuthenticationServerError;
                }
                else if (CommTask.GisResponseCode == 105)
                {
                    _authFailure = GisFailure.ServerDisabled;
                }
                else if (CommTask.GisResponseCode == 255)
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
		/// Goes to CredentialsWait and tells the sink, which is expected to answer through
		/// Reauthenticate.
		/// </summary>
		protected bool OnAuthBadCredentialsReceived(GisBadCredentialsNotificationEvent evt)
		{
			_progress.ReportBadCredentials(_sessionId);

			return true;
		}
		
		protected bool OnEmptyCredentials(_EmptyCredentials evt)
		{
			_progress.ReportBadCredentials(_sessionId);

			return true;
		}

		/// <summary>
		/// The new credentials are read again when Authenticate is re-entered.
		/// </summary>
		protected bool OnNewCredentialsReceived(GisNewCredentialsNotificationEvent evt)
		{
			_userName = evt.UserName;
			_password = evt.Password;
			_domainName = evt.Domain;			

			return true;
		}

		/// <summary>
		/// Maps the logoff status to a close result. An unrecognised status leaves InternalError as
		/// the result.
		/// </summary>
		protected virtual bool OnLogoffCompletedReceived(GisLogoffNotificationEvent evt)
		{
			Logic.Assert((GisStates)CurrentState == GisStates.DoneAuthenticating, "Unexpected State");

			GisCloseResult resultCode = GisCloseResult.InternalError;
			switch (evt.LogoffStatus)
			{
			case GisLogoffNotificationEvent.Status.Success:
				resultCode = GisCloseResult.LogoffSuccess;
				break;
			case GisLogoffNotificationEvent.Status.Failure:
				resultCode = GisCloseResult.LogoffFailure;
				break;
			default:
				Logic.Assert(false, "Unhandled GisLogoffNotificationEvent.Status");
				break;
			}
			
			GisCloseResultObject result = new GisCloseResultObject(resultCode);
			_progress.ReportClosed(_sessionId, result);
			
			return true;
		}

		/// <summary>
		/// Any other notification received during logoff still closes the session, with an
		/// UnexpectedLogoffEvent result.
		/// </summary>
		protected virtual bool OnLogoffUnexpectedEventReceived(GisAbstractNotificationEvent evt)
		{
			Logic.Assert((GisStates)CurrentState == GisStates.DoneAuthenticating, "Unexpected State");

			Logic.Warning(false, "GisStateMachineTask: OnLogoffUnexpectedEventReceived: Unexpected Status=" + evt);

			GisCloseResultObject result = new GisCloseResultObject(GisCloseResult.UnexpectedLogoffEvent);
			_progress.ReportClosed(_sessionId, result);

			return true;
		}

		/// <summary>
		/// Declines when no logoff is in progress, so the error falls through to the AnyState
		/// login-error transition.
		/// </summary>
		protected virtual bool OnGisLogoffHttpError(GisHttpErrorNotificationEvent evt)
		{
			if (_doingLogoff)
			{
				GisCloseResultObject result = new GisCloseResultObject(GisCloseResult.LogoffHttpError);
				_progress.ReportClosed(_sessionId, result);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Records Failure and picks the failure reason. The string comparisons are case-sensitive,
		/// and the first match wins.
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
			else if (evt.FailureReason.Equals(ConnectionErrors.PostFailure.ToString()))
			{
				_authFailure = GisFailure.LoginPostFailure;
			}
			else if (evt.FailureReason.Equals(ConnectionErrors.InSecureGateway.ToString()))
			{
				_authFailure = GisFailure.InsecureGateway;
			}
			else if (evt.FailureReason.Equals(ConnectionErrors.GisProtocolError.ToString()))
			{
				_authFailure = GisFailure.GisProtocolError;
			}
			else if (evt.FailureReason.Equals(ConnectionErrors.NoRedirectUrl.ToString()))
			{
				_authFailure = GisFailure.NoRedirectUrl;
			}
			else if (evt.FailureReason.Equals(ConnectionErrors.NoGisTagsFound.ToString()))
			{
				// A NoGisTagsFound error means a redirect error during Lookup and a plain HTTP
				// error in any other state.
				_authFailure = CurrentState.CompareTo(GisStates.Lookup) == 0 ? GisFailure.RedirectUrlError : GisFailure.HttpError;
			}
			else if (CurrentState.CompareTo(GisStates.Lookup) == 0)
			{
				// Unrecognised reasons are classified by the state the error arrived in.
				_authFailure = GisFailure.RedirectUrlError;
			}
			else if (CurrentState.CompareTo(GisStates.AuthenticatePoll) == 0)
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

		protected bool OnGisOrphanNotification(GisAbstractNotificationEvent evt)
		{
			Logic.Warning(false, "Orphan GIS Notification" + evt);

			return true;
		}
		#endregion

		#region IAuthenticator Implementation
		/// <summary>
		/// Lists the ten keys that Authenticate reads. The dictionary passed to Authenticate must
		/// hold every one of them, because a missing key throws.
		/// </summary>
		AuthenticationKey[] IAuthenticator.GetAuthenticationKeys()
		{
			var keys = new AuthenticationKey[]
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

			return keys;
		}

		/// <summary>
		/// The three keys that Reauthenticate reads.
		/// </summary>
		AuthenticationKey[] IAuthenticator.GetReauthenticationKeys()
		{
			var keys = new AuthenticationKey[]
		   {
			   AuthenticationKey.UserName,
			   AuthenticationKey.DomainName,
			   AuthenticationKey.Password
		   };
			return keys;
		}

		/// <summary>
		/// Valid only before the machine has started. It stores every argument and then calls
		/// Start, which leads to ChooseState and a fresh Lookup.
		/// </summary>
		void IAuthenticator.Authenticate(IDictionary<AuthenticationKey, object> args)
		{
			Logic.Assert((GisStates)CurrentState == GisStateMachine.GisStates.ChooseState, "Wrong Authenticate");
			
			NetworkName = (string)args[AuthenticationKey.NetworkName];
			UserAgent = (string)args[AuthenticationKey.UserAgent];
			NetInterface = (NetworkInterface)args[AuthenticationKey.NetworkInterface];

			_userName = (string)args[AuthenticationKey.UserName];
			_domainName = (string)args[AuthenticationKey.DomainName];
			_password = (string)args[AuthenticationKey.Password];
			_initialRedirectResponse = (string) args[AuthenticationKey.InitialRedirectResponse] ;
			_initialRedirectHeader = (string)args[AuthenticationKey.InitialRedirectHeader] ;
			// Unboxing into bool throws if this entry is null.
			_iSEELEnabled = (bool) args[AuthenticationKey.iSEELEnabled];
            _httpTimeoutMap = (HttpTimeoutMap)args[AuthenticationKey.HttpTimeoutMap];

			_log.Info("Authenticate(UserName={0}, DomainName={1}, iSEELEnabled={2})", _userName, _domainName, _iSEELEnabled);
			
			Start();
		}

		/// <summary>
		/// Posts the new credentials as an event. This class defines a transition for that event
		/// only from CredentialsWait.
		/// </summary>
		void IAuthenticator.Reauthenticate(IDictionary<AuthenticationKey, object> args)
		{
			string userName = (string)args[AuthenticationKey.UserName];
			string password = (string)args[AuthenticationKey.Password];
			string domainName = (string)args[AuthenticationKey.DomainName];

			_log.Info("Reauthenticate(UserName={0}, DomainName={1})", userName, domainName);

			GisNewCredentialsNotificationEvent evt = new GisNewCredentialsNotificationEvent(userName, password, domainName);
			PostEvent(evt);
		}

		/// <summary>
		/// Returns false when the saved state cannot be deserialized, and in that case aborts
		/// instead of starting.
		/// </summary>
		bool IAuthenticator.RestoreLogonState(string serializedLogonState, NetworkInterface networkInterface)
		{
			Logic.Assert((GisStates)CurrentState == GisStates.ChooseState, "Wrong RestoreLogonState");
			_log.Info("RestoreLogonState()");
			
			NetInterface = networkInterface;
			LogonState logonState = DeserializeLogonState(serializedLogonState);
			bool succeeded = logonState != null;
			
			if (succeeded)
			{
				NetworkName = logonState.NetworkName;
				LogoffUrl = logonState.LogoffUrl;
				// Must be set before Start, because OnEnterChooseState reads it to choose the
				// restore path.
				_startFromLogonState = true;

				Start();
			}
			else
			{
                PostEvent(new _AbortEvent());
			}

			return succeeded;
		}

		/// <summary>
		/// With a known logoff URL it sends the logoff request, and the reply moves
		/// DoneAuthenticating to Closed. Without one it aborts straight to Closed.
		/// </summary>
		void IAuthenticator.Close(int msTimeout)
		{
            _log.Info("Close(CurrentState={0}, LogoffUrl={1})", CurrentState, LogoffUrl);

			if (LogoffUrl != null)
			{
				_commTask = new CommTask(this, _commTask);
				// Set before the request so that an HTTP error reply is treated as a logoff error.
				_doingLogoff = true;
				_commTask.PerformHttpGet(LogoffUrl, msTimeout);
				// Cleared through the field because the LogoffUrl setter ignores null. This keeps
				// a second Close from repeating the logoff request.
				_logoffUrl = null;
			}
			else
			{
				PostEvent(new _AbortEvent());
			}
		}

        /// <summary>
        /// Stops the machine through Cancel, which kills any live network task first.
        /// </summary>
        void IAuthenticator.Kill()
        {
            _log.Info("Kill(CurrentState={0})", CurrentState);

            Cancel();
        }

        /// <summary>
        /// The configured AuthPostCredTimeout is in seconds. For example, 30 becomes 30000 ms on
        /// the task. With no map, no task or no entry, the task keeps its own default.
        /// </summary>
        private void SetHttpTimeoutForPostCred(ref CommTask commTask)
        {
            if (_httpTimeoutMap == null || commTask == null)
            {
                return;
            }

            int timeout;
            if (_httpTimeoutMap.TryGetValue("AuthPostCredTimeout", out timeout))
            {
                commTask.SetHttpGetPostTimeout(timeout * 1000);  // configured value is in seconds
                _log.Info("set http timeout {0}seconds for network {1} for authentication", timeout, NetworkName);
            }
            else
            {
                _log.Verbose("no http timeout configured for network {0} for authentication, will use default", NetworkName);
            }
        }

        #endregion

        #region FiniteStateMachine
        /// <summary>
        /// Kills and drops the current CommTask before the base class cancels the machine.
        /// </summary>
        public override void Cancel()
		{
			// Network operations must be killed syncrhonously to guarantee predictability.
			if (_commTask != null)
			{
				_commTask.Kill();
				_commTask = null;
			}
			base.Cancel();
		}
		#endregion

		#region Serialization of persistent state
		/// <summary>
		/// Stores only the network name and logoff URL, which is all RestoreLogonState needs to
		/// resume.
		/// </summary>
		protected string SerializeLogonState()
		{
			LogonStateSerializer logonStateSerializer = new LogonStateSerializer();
			LogonState logonState = new LogonState(NetworkName, LogoffUrl);
			string serializedLogonState = logonStateSerializer.Serialize(logonState);
			Logic.Assert(serializedLogonState != null, "SerializeLogonState Error");
			return serializedLogonState;
		}

		/// <summary>
		/// RestoreLogonState treats a null result as failure.
		/// </summary>
		protected LogonState DeserializeLogonState(string serializedLogonState)
		{
			LogonStateSerializer logonStateSerializer = new LogonStateSerializer();
			return logonStateSerializer.Deserialize(serializedLogonState);
		}
		#endregion

		#region Properties
		/// <summary>
		/// Backing fields for the URL properties. Their setters ignore null or empty values and
		/// trim the rest, so a stored URL can be replaced but not cleared through its property.
		/// </summary>
		private string _nextUrl;
		protected string NextUrl
		{
			// next url to try; can be null or empty
			get { return _nextUrl; }
			set { if (!string.IsNullOrEmpty(value)) _nextUrl = value.Trim(); }
        }

        // OriginalurlTried
        private string _redirectionUrl;
        protected string RedirectionUrl
        {
            get { return _redirectionUrl; }
            set { if (!string.IsNullOrEmpty(value)) _redirectionUrl = value.Trim(); }
        }

		private string _logonUrl;
		protected string LogonUrl // normalized
		{
			get { return _logonUrl; }

			set { if (!string.IsNullOrEmpty(value)) _logonUrl = value.Trim(); }
		}

		private string _logoffUrl;
		protected string LogoffUrl // normalized
		{
			// LogoffUrl becomes non null once the GIS have been accessed (here: DoneAuthenticating)
			// LogoffUrl can remain NULL if the network returns an empty Portal URL ie response.RedirectUrlPortal=""
			get { return _logoffUrl; }
			set { if (!string.IsNullOrEmpty(value)) _logoffUrl = value.Trim(); }
		}

		private string _cancelUrl;
		protected string CancelUrl // normalized
		{
			get { return _cancelUrl; }

			set { if (!string.IsNullOrEmpty(value)) _cancelUrl = value.Trim(); }
		}

		#region IGisTask Members

		/// <summary>
		/// Lets holders of the IGisTask interface, such as the CommTask created with this machine,
		/// post result events to it.
		/// </summary>
		void IGisTask.PostEvent(IMobilityEngineEvent e)
		{
			PostEvent(e as IMobilityEngineEvent);
		}

		#endregion

		#endregion Properties
	}
}
