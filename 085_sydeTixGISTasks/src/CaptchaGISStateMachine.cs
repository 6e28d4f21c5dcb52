/*
 * Drives a captcha prelogin as a state machine. A launch event in Lookup stores the prelogin URLs.
 * Entering CaptchaLaunch asks the progress sink to show the captcha, restarts a timeout and starts
 * an HTTP poll of the results URL. Each status event either stays in CaptchaWait, which polls
 * again on entry, or reaches CaptchaComplete, which reports and then either posts a CheckAmIOn
 * event or aborts. CheckAmIOn probes for internet access, and a Success status ends
 * authentication. The timer and _isPreLoginLaunched are shared: ReportStatus reports and stops the
 * timer only after a launch.
 */
using System;
using sydeTix.AmIOn;
using sydeTix.Authentication;
using sydeTix.EventDispatchAndSink;
using sydeTix.GISEvents;
using sydeTix.Logger;
using sydeTix.TroubleshootLogger;
using sydeTix.StateMachine;
using sydeTix.BasicStructs;

namespace sydeTix.GISTasks
{
	/// <summary>
	/// Captcha state machine handles prelogin launches.
	/// </summary>
	public class CaptchaGISStateMachine : GisStateMachine
	{
		#region Constants for the class 
		/// <summary>
		/// Converted with TimeSpan.FromSeconds, so 300 gives five minutes from CaptchaLaunch entry
		/// before OnPreLoginTimeout aborts.
		/// </summary>
		private const int PRELOGINTIMEOUT = 300; // Time period to wait for prelogin authentication.

		/// <summary>
		/// Fires once per Restart because AutoReset is false; ReportStatus stops it on every
		/// reported outcome after a launch.
		/// </summary>
		private readonly ManagedTimer _preLoginTimer;
		/// <summary>
		/// Replaced on every poll and probe; polling hands the previous task to the new one's
		/// constructor.
		/// </summary>
		private CommTask _commPreLoginTask;
		private string _preLoginUrl;
		private string _preLoginMethod;
		private int _preLoginRetryLimit;
		private string _preLoginResultsUrl;
		/// <summary>
		/// Until set, ReportStatus neither reports nor stops the timer.
		/// </summary>
		private bool _isPreLoginLaunched;
		private readonly AmIOnConfig _amIOnConfig;
		/// <summary>
		/// Passed with ProbeResponse to CheckInternet as the probe address and the reply it
		/// compares against.
		/// </summary>
		private const string ProbeUrl = "http://sniff.gslb.hotspot.example/";
		private string ProbeResponse = "57656C636F6D6520746F206950617373";
		#endregion

		public CaptchaGISStateMachine(uint sessionId, IAuthenticationProgress progress, AmIOnConfig amIOnConfig) : base(sessionId, progress, "CaptchaGISSM", typeof(GisStates))
		{
			// Kept here for ReportStatus and RequestCaptchaLaunch, which pass it to _progress.
			_sessionId = sessionId;
			
			_preLoginTimer = new ManagedTimer("PreLogin Timeout Timer", TimeSpan.FromSeconds(PRELOGINTIMEOUT), OnPreLoginTimeout)
			{
				AutoReset = false
			};

			_amIOnConfig = amIOnConfig;
		}

		protected override void InitializeStateMachine(IAuthenticationProgress progress)
		{
			States[GisStates.CaptchaLaunch].OnEnter += OnEnterCaptchaLaunch;
			// Also runs on the CaptchaWait self-transition, so each accepted pending status starts
			// a new poll.
			States[GisStates.CaptchaWait].OnEnter += OnEnterPreLoginWait;
			States[GisStates.CaptchaComplete].OnEnter += OnCaptchaComplete;
			States[GisStates.CheckAmIOn].OnEnter += OnCheckAmIOn;

			AddTransition<PreLoginLaunchNotificationEvent>(GisStates.Lookup, GisStates.CaptchaLaunch, OnCaptchaLaunchReceived);
			// The guards on these transitions accept disjoint statuses: CaptchaWait, Success, and
			// CaptchaMaxRetry or Failure. At most one transition applies to a given event, and any
			// other status is not accepted by these guards.
			AddTransition<PreLoginStatusNotificationEvent>(GisStates.CaptchaLaunch,
				GisStates.CaptchaWait, OnCaptchaPending);
			AddTransition<PreLoginStatusNotificationEvent>(GisStates.CaptchaLaunch,
				GisStates.CaptchaComplete, OnCaptchaPassed);
			// CaptchaMaxRetry and Failure are taken only through OnPreLoginEnd, since OnCaptchaPending
			// and OnCaptchaPassed both return false for them.
			AddTransition<PreLoginStatusNotificationEvent>(GisStates.CaptchaLaunch, GisStates.CaptchaComplete, OnPreLoginEnd);
			AddTransition<PreLoginStatusNotificationEvent>(GisStates.CaptchaWait, GisStates.CaptchaWait, OnCaptchaPending);
			AddTransition<PreLoginStatusNotificationEvent>(GisStates.CaptchaWait, GisStates.CaptchaComplete, OnCaptchaPassed);
			AddTransition<PreLoginStatusNotificationEvent>(GisStates.CaptchaWait, GisStates.CaptchaComplete, OnPreLoginEnd);
			
			AddTransition<PostLoginStatusNotificationEvent>(GisStates.CaptchaComplete, GisStates.CheckAmIOn, OnCheckAmIOn);
			
			AddTransition<GisLookupNotificationEvent>(GisStates.CheckAmIOn, GisStates.Lookup, OnLookupReceived);	
			AddTransition<GisAuthStatusNotificationEvent>(GisStates.CheckAmIOn, GisStates.DoneAuthenticating, OnInternetAvailable);

			base.InitializeStateMachine(progress);
		}

		protected bool OnCheckAmIOn(GisAuthStatusNotificationEvent evt)
		{
			// Guard for the CaptchaComplete to CheckAmIOn transition; it always accepts and
			// enables ReportStatus.
			_isPreLoginLaunched = true;
			return true;
		}

		protected void OnCheckAmIOn()
		{
			// Passes null rather than the previous task, unlike InitiatePreLoginPolling.
			_commPreLoginTask = new CommTask(this, null);
			_commPreLoginTask.CheckInternet(_amIOnConfig, ProbeUrl, ProbeResponse, 0);
		}

		private void OnEnterCaptchaLaunch()
		{
			_log.Info("PreLogin Enabled network. URL: {0}", _preLoginUrl);
			RequestCaptchaLaunch(_preLoginUrl);
			// Set before the timer restarts so that a later timeout is reported through
			// ReportStatus.
			_isPreLoginLaunched = true;
			_preLoginTimer.Restart();
			InitiatePreLoginPolling(_preLoginResultsUrl);
		}

		private void OnEnterPreLoginWait()
		{
			InitiatePreLoginPolling(_preLoginResultsUrl);
		}

		private void OnCaptchaComplete()
		{
			// Holds the status stored by the guard that led here: Success from OnCaptchaPassed, or
			// Failure or CaptchaMaxRetry from OnPreLoginEnd.
			switch (_authCompletionStatus)
			{

				case GisAuthStatusNotificationEvent.Status.Success:
					_preLoginTimer.Stop();
					// The timer is stopped before the CheckAmIOn event is posted so that a
					// late timeout cannot abort after success.
					ReportStatus(ExternalAuthenticationStatus.Connected, "Captcha Success");
					PostEvent(new PostLoginStatusNotificationEvent(GisAuthStatusNotificationEvent.Status.CheckAmIOn));
					break;

				case GisAuthStatusNotificationEvent.Status.Failure:
					ReportStatus(ExternalAuthenticationStatus.Close, "Captcha Failed");
					// The abort is posted before the failure is reported; _authFailure gets the
					// same value OnPreLoginEnd already stored.
					PostEvent(new GisStateMachine._AbortEvent());
					_authFailure = GisFailure.CaptchaFailure;
					ReportAuthenticationFailure(_authFailure);
					break;

				case GisAuthStatusNotificationEvent.Status.CaptchaMaxRetry:
					ReportStatus(ExternalAuthenticationStatus.Close, "Captcha Max Retry");
					PostEvent(new GisStateMachine._AbortEvent());
					_authFailure = GisFailure.CaptchaMaxRetry;
					ReportAuthenticationFailure(_authFailure);
					break;
                        
				default:
					// Reports whatever failure value _authFailure already holds.
					Logic.Fail("CaptchaGISStateMachine: Unhandled GisAuthStatusNotificationEvent.Status in OnCaptchaComplete " );
					ReportStatus(ExternalAuthenticationStatus.Close, "PreLogin Failed");
					ReportAuthenticationFailure(_authFailure);
					break;
			}
		}

		/// <summary>
		/// Timer callback; by now ReportStatus's Stop has no pending tick to cancel.
		/// </summary>
		private void OnPreLoginTimeout(object sender, EventArgs e)
		{
			ReportStatus(ExternalAuthenticationStatus.Close, "PreLogin Timeout");
			_authFailure = GisFailure.CaptchaTimeout;
			PostEvent(new GisStateMachine._AbortEvent());
			ReportAuthenticationFailure(_authFailure);
		}

		/// <summary>
		/// Stores the prelogin details carried by the launch event.
		/// </summary>
		/// <param name="evt">Notification event from PreLogin</param>
		/// <returns>Transition to next step</returns>
		private bool OnCaptchaLaunchReceived(PreLoginLaunchNotificationEvent evt)
		{
			// This event carries the relevant Captcha info passed from MobilityEngine
			_preLoginRetryLimit = evt.PreLoginRetryLimit;
			_preLoginMethod = evt.PreLoginMethod;
			_preLoginUrl = evt.PreLoginUrl;
			_preLoginResultsUrl = evt.PreLoginResultsUrl;
			// Always accepts, so a launch event moves Lookup to CaptchaLaunch whatever its
			// contents.
			return true;
		}

		private bool OnInternetAvailable(GisAuthStatusNotificationEvent evt)
		{
			// Only Success finishes authentication; any other status leaves the machine
			// in CheckAmIOn.
			bool rc = evt.AuthenticationStatus == GisAuthStatusNotificationEvent.Status.Success;
			if (rc)
			{
				_authCompletionStatus = GisAuthStatusNotificationEvent.Status.Success;
			}
			return rc;
		}

		private bool OnCaptchaPassed(PreLoginStatusNotificationEvent evt)
		{
			bool rc = false;
			
			// Check for passed-notification
			if (evt.AuthenticationStatus == GisAuthStatusNotificationEvent.Status.Success)
			{
				_authCompletionStatus = evt.AuthenticationStatus;
				rc = true;
			}
			return rc;
		}

		// Check for Captcha pending
		private bool OnCaptchaPending(PreLoginStatusNotificationEvent evt)
		{
			bool rc = false;
			switch (evt.AuthenticationStatus)
			{
				case GisAuthStatusNotificationEvent.Status.CaptchaWait:
                	        
					// Accepting re-enters CaptchaWait, whose entry handler issues the next poll.
					_authCompletionStatus = evt.AuthenticationStatus;
					rc = true; // nothing to do just keep polling
					break;
			}
			return rc;
		}

		// Check for all failure condition in Captcha callbacks
		private bool OnPreLoginEnd(PreLoginStatusNotificationEvent evt)
		{
			bool rc = false;
                
			if (evt.AuthenticationStatus == GisAuthStatusNotificationEvent.Status.CaptchaMaxRetry)
			{
				_authCompletionStatus = evt.AuthenticationStatus;
				// Recorded here so OnCaptchaComplete can report the matching failure.
				_authFailure = GisFailure.CaptchaMaxRetry;
				rc = true;
			}
			else if (evt.AuthenticationStatus == GisAuthStatusNotificationEvent.Status.Failure)
			{
				_authCompletionStatus = evt.AuthenticationStatus;
				_authFailure = GisFailure.CaptchaFailure;
				rc = true;
			}
			// Logged for every status event, whether or not it was accepted.
			_log.Info("Captcha Retry is: {0}", evt.RetryCount);
			return rc;
		}

		private void InitiatePreLoginPolling(string url)
		{
			// The new task receives the previous one, so each poll builds on the last task instead
			// of starting from null.
			_commPreLoginTask = new CommTask(this, _commPreLoginTask);
			_commPreLoginTask.PerformHttpGet(url);
		}

		private void RequestCaptchaLaunch(string url)
		{
			// Only notifies the progress sink with the URL; the state machine waits for status
			// events instead of a return value.
			_progress.ReportWaitingForCaptcha(_sessionId, url);
		}

		void ReportStatus(ExternalAuthenticationStatus status, string reason)
		{
			// Example: if a timeout arrives before CaptchaLaunch was entered, the flag is false
			// and nothing is reported to _progress.
			if (_isPreLoginLaunched)
			{
				_preLoginTimer.Stop();
				_log.Info("ReportPreLoginStatus: Status={0} Reason={1}", status, reason);
				_progress.ReportCaptchaStatus(_sessionId, status);
			}
		}
	}
}
