/*
 * Drives one captive-portal login attempt as a finite state machine. Authenticate stores the
 * network arguments, creates a fresh diagnostic record and action queue, and starts the machine in
 * ChooseState, which immediately posts the event that moves it to Authenticating. Entering
 * Authenticating loads the probe URL in a web view, asks the database helper whether the network
 * is known, and runs matching page actions one page after another. Each path posts a status event
 * that moves the machine to Authenticated, where the result and diagnostic record go to the
 * progress sink.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.AmIOn;
using sydeTix.Authentication;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.StateMachine;
using sydeTix.Utils;
using System.Net.NetworkInformation;
using System.Timers;
using sydeTix.EngineDefinitions;

namespace sydeTix.FHIS
{
	public class FHStateMachine : FiniteStateMachine, IAuthenticator, ISMTask
	{
	
		protected AppLog _log = new AppLog("`FH: ", true);
		protected const int RedirectCountMax = 6;
		protected uint _sessionId;
		protected IAuthenticationProgress _progress;
		protected string _userName;
		protected string _domainName;
		protected string _password;
		protected string _pageContent;
		protected string _baseUrl;
		protected string _initialRedirectHeader;		
		protected HttpTimeoutMap _httpTimeoutMap;
		protected string _nextUrl { get; set; }
		protected FHAction _action;
		protected string _config;
		protected System.Random _randomGenerator;
		/// <summary>
		/// Replaced by each Authenticate; filled during the attempt and sent by SendDiagRecord.
		/// </summary>
		private FHISDiagRecord _fhDiagRecord;
		protected FHAuthStatusCode _authStatusCode;
		

		/// <summary>
		/// Probe URL the lookup loads; the constructor replaces it with the first AmIOn URL when
		/// one is configured.
		/// </summary>
		protected string ProbeServerName = "http://probe.example/";		
		/// <summary>
		/// Set from the status event in OnAuthenticatedReceived and read by OnEnterAuthenticated;
		/// starts as Failure.
		/// </summary>
		protected FHAuthStatusNotificationEvent.Status _authCompletionStatus = FHAuthStatusNotificationEvent.Status.Failure;
		protected Dictionary<string, object> _diagRecord = new Dictionary<string, object>();
		/// <summary>
		/// Substring CheckInternet looks for in the probe page when no AmIOn entry overrides it; a
		/// lookup page already containing it makes OnEnterAuthenticating reinitialize the web view
		/// and look up again.
		/// </summary>
		protected string ProbeResponse = "57656C636F6D6520746F206950617373";
		/// <summary>
		/// Query parameter name that ConstructProbeUrl gives a random value so each lookup URL
		/// differs.
		/// </summary>
		protected string BypassWBcacheId = "_bwbcId";
		
		internal FHTask _fhTask { get; set; }
		protected AmIOnConfig _amIOnConfig;
		/// <summary>
		/// One entry per executed page action, with the page source and URL seen after it;
		/// recreated by each Authenticate and copied into the diagnostic record by SendDiagRecord.
		/// </summary>
		private List<FhisActionsQueue> _fhActionsQueue;
		public FHStateMachine(uint sessionId,
			IAuthenticationProgress progress, AmIOnConfig amIOnConfig)
			: base("FHAuthStateMachine", typeof(FHAUthStates))
		{
			_diagRecord = new Dictionary<string, object>();
			_sessionId = sessionId;
			_amIOnConfig = amIOnConfig;
			_progress = progress;
			_nextUrl = ProbeServerName;
			_randomGenerator = new System.Random();
			if (amIOnConfig != null)
			{
				// Only the first entry is read; an empty list leaves the default.
				if (amIOnConfig.UrlList.FirstOrDefault() != null)
				{
					_nextUrl = ProbeServerName = amIOnConfig.UrlList[0].Url;
				}
			}
			SetupStateMachine();
		}

		public string NetworkName { get; set; }
		public string UserAgent { get; set; }
		public NetworkInterface NetInterface { get; set; }
		public IFHWebView WebBrowser { get; set; }
		public IFHDBUtil FHDBManager { get; set; }

		protected string NextUrl
		{
			get { return _nextUrl; }
			// Null or empty values are ignored, so the current URL is kept.
			set
			{
				if (!string.IsNullOrEmpty(value))
				{
					_nextUrl = value;
				}
			}
		}

		/// <summary>
		/// The start event moves ChooseState to Authenticating, a status event moves Authenticating
		/// to Authenticated, an HTTP error event from any state also lands in Authenticated, and an
		/// abort from any state goes to Closed. It also creates the web view and database helper
		/// that FHTask reaches through ISMTask.
		/// </summary>
		private void SetupStateMachine()
		{
			OnEnter += FHStateMachineTaskOnEnter;
			OnExit += FHStateMachineTaskOnExit;
			States[FHAUthStates.ChooseState].OnEnter += OnEnterChooseState;
			States[FHAUthStates.Authenticating].OnEnter += OnEnterAuthenticating;
			States[FHAUthStates.Authenticated].OnEnter += OnEnterAuthenticated;
			AddTransition<_StartAuthentication>(
				FHAUthStates.ChooseState, FHAUthStates.Authenticating, OnStartAuthentication);

			AddTransition<FHAuthStatusNotificationEvent>(
				FHAUthStates.Authenticating, FHAUthStates.Authenticated, OnAuthenticatedReceived);
			AddTransition<FHHttpErrorNotificationEvent>(
				AnyState, FHAUthStates.Authenticated, OnFHLoginHttpErrorReceived);
			AddTransition<_AbortEvent>(AnyState, FHAUthStates.Closed, OnAbortReceived);
			WebBrowser = FHWebViewFactory.CreateWebView();
			FHDBManager = FHDBUtilFactory.CreateFHDBUtil();
		}

		protected virtual void FHStateMachineTaskOnEnter()
		{
			_log.Verbose("SM entered");
		}

		protected virtual void FHStateMachineTaskOnExit()
		{
			_log.Verbose("SM exited");
		}

		protected virtual void OnEnterChooseState()
		{
			_log.Verbose("choose entered");
			// Posting here is what advances the machine; without it the machine would stay in
			// ChooseState after Start.
			PostEvent(new _StartAuthentication());
		}

		/// <summary>
		/// Each failing branch posts a Failure status event and returns, so Authenticated is
		/// entered once per attempt. An exception is logged and posts a Failure with UnknownError.
		/// </summary>
		protected virtual void OnEnterAuthenticating()
		{
			try
			{
				_log.Info("OnEnterAuthenticating  entered  with URL:{0}", ProbeServerName);

				// The task is created on first entry and reused afterwards; its constructor
				// asserts that NetInterface and NetworkName are already set, so Authenticate must
				// have filled them.
				if (_fhTask == null)
				{
					_fhTask = new FHTask(this);
				}
				_fhDiagRecord.ProbeURL = ProbeServerName;
				var actionUrl = ConstructProbeUrl();
				//First send http get
				FHAuthStatusCode status = _fhTask.PerformLookup(actionUrl, out _pageContent);
				// Only these three lookup results stop the attempt; CaptivePageFound from
				// FHTask.PerformLookup continues.
				if (status == FHAuthStatusCode.WebviewLoadFailed ||                    
					status == FHAuthStatusCode.CaptivePageNotFoundLoginFailed ||
					status == FHAuthStatusCode.LookupTimedOut)
				{
					AbortConnection(status);
					return;
				}

				_log.Info("Landing page content: {0}", _pageContent);
				_fhDiagRecord.CaptivePageSource = _pageContent;
				//If network is not configured in db, just try to connect normally
				status = _fhTask.IsNetworkConfigured();
				// NetworkConfigured falls through to the action lookup below; the other two
				// statuses try a default form action instead.
				if (status == FHAuthStatusCode.DatabaseNotAvailableLoginFailed)
				{
					ConnectDBUnavailable();
					return;
				}
				else if (status == FHAuthStatusCode.SSIDNotFoundLoginFailed)
				{
					ConnectSSIDUnavailable();
					return;
				}
				bool isDefaultaction = false;
				string config = "";
				FHAction action = null;
				string regex = "";
				// If the first page already holds the probe response substring, the web view is
				// reinitialized and the lookup repeated before matching, and the diagnostic page
				// source is replaced with the new page.
				if (!string.IsNullOrEmpty(_pageContent) && _pageContent.Contains(ProbeResponse))
				{
					_log.Info("Landing page content is invalid, trying refresh");
					WebBrowser.Initialize();
					_fhTask.PerformLookup(ConstructProbeUrl(), out _pageContent);
					action = FHDBManager.FindAction(NetworkName, _pageContent, out config, out regex);
					if (action == null)
					{
						action = FHDBManager.CreateDefaultAction(_pageContent);
						isDefaultaction = true;
					}
					_fhDiagRecord.CaptivePageSource = _pageContent;
					
				}
				else
				{
					action = FHDBManager.FindAction(NetworkName, _pageContent, out config, out regex);
					if (action == null)
					{
						action = FHDBManager.CreateDefaultAction(_pageContent);
						isDefaultaction = true;
					}					
				}
				_fhDiagRecord.RegexMatch = FHDBManager.RegexMatch;
				_fhDiagRecord.Regex = regex;
				_fhDiagRecord.Fhisconfig = config;
				// CreateDefaultAction can still return null; then no page action runs and only
				// connectivity is checked, reported as a default action if it succeeds.
				if (action == null)
				{
					IsConnected(isDefaultaction);
					return;
				}

				PerformAuthentication(action, isDefaultaction);
			}
			catch (Exception ex)
			{
				_log.Error(ex);
				_authStatusCode = FHAuthStatusCode.UnknownError;
				PostEvent(new FHAuthStatusNotificationEvent(FHAuthStatusNotificationEvent.Status.Failure,
					_authStatusCode));
			}
		}

		private string ConstructProbeUrl()
		{
			string actionUrl = ProbeServerName;
			int random = _randomGenerator.Next(1, 1000000);
			if (actionUrl.Contains('?'))
			{
				actionUrl += "&&" + BypassWBcacheId + "=" + random;
			}
			else
			{
				actionUrl += "?" + BypassWBcacheId + "=" + random;
			}
			return actionUrl;
		}

		/// <summary>
		/// Runs the first matched action in the web view and logs it to the queue whether or not it
		/// succeeded. A failed script ends the attempt with UnknownError; an action without
		/// Response is final, so connectivity decides the result; otherwise PerformMultiPageAction
		/// handles the follow-up pages.
		/// </summary>
		private void PerformAuthentication(FHAction action, bool isDefaultaction)
		{	
			//perform authentication on action, add to actionqueue
			PerformActionResult actionResult = _fhTask.PerformAction(action.Action);
			AddToActionsQueue(action);
			if (actionResult != PerformActionResult.SUCCEEDED)
			{
				HandleJqueryExecutionErrorAction();
				return;
			}

			if (action.Response == null)
			{
				IsConnected(isDefaultaction);
				return;
			}
			//This action has response, means there can be more page actions, continue
			PerformMultiPageAction(action);
		}

		/// <summary>
		/// Each pass reads the current page, asks the database for an action matching the previous
		/// action's Response on that page, runs it and records it, continuing while the new action
		/// also has a Response. When no action matches, or the last one has no Response,
		/// connectivity is checked with isDefaultaction false, so success reports LoginSucceeded.
		/// </summary>
		private void PerformMultiPageAction(FHAction action)
		{
			string config = "";
			string tempRegex = "";
			_log.Info("Starting multi page actions.");
			do
			{
				//page actions, get page content
				_pageContent = WebBrowser.GetPageContent();
				// An empty page gets one retry after a one-second pause; a page still empty after
				// that is passed to the lookup as is.
				if (string.IsNullOrEmpty(_pageContent))
				{
					System.Threading.Thread.Sleep(1000);
					_pageContent = WebBrowser.GetPageContent();
				}

				//find the action correspondent to the webview content, out of response ids from old actions(requests without response)
				action = FHDBManager.FindResponseAction(action.Response, NetworkName, _pageContent, out config, out tempRegex);
				if (action == null)
				{
					//previous response is not found, no actions can be performed, break;
					break;
				}

				//peform new action, add to actions queue, check for internet
				PerformActionResult actionResult = _fhTask.PerformAction(action.Action);
				AddToActionsQueue(action);				
				if (actionResult != PerformActionResult.SUCCEEDED)
				{
					//jquery action execution failed. Dont know what to do then.
					HandleJqueryExecutionErrorAction();
					return;
				}
				//check if the action has response associated, if yes, request more actions to wait till the desired page loads
			} while (action != null && action.Response != null);
			//last action was not followed by jquery don't know any actions to execute. Check internet status
			IsConnected(false);
		}

		/// <summary>
		/// The page source and URL are read after the action ran, so each entry pairs an action
		/// with the page it produced.
		/// </summary>
		private void AddToActionsQueue(FHAction action)
		{
			_fhActionsQueue.Add(new FhisActionsQueue
			{
				Req = new RequestRecord
				{
					ActionId = action.Id,
					ActionPerformed = action.Action
				},
				Resp = new ResponseRecord
				{
					PageSource = WebBrowser.GetPageContent(),
					URL = WebBrowser.GetPageURL(),
				}
			}
			);
		}

		/// <summary>
		/// Posted as UnknownError; OnEnterAuthenticated then aborts and reports the failure.
		/// </summary>
		private void HandleJqueryExecutionErrorAction()
		{
			_log.Info("Jquery execution failed.");
			_authStatusCode = FHAuthStatusCode.UnknownError;
			PostEvent(new FHAuthStatusNotificationEvent(FHAuthStatusNotificationEvent.Status.Failure,
				_authStatusCode));
		}

		/// <summary>
		/// Posts Failure with the lookup's own status code, so the reported failure tells which
		/// lookup step failed.
		/// </summary>
		private void AbortConnection(FHAuthStatusCode status)
		{
			_fhDiagRecord.CaptivePageSource = "";
			_authStatusCode = status;
			_log.Info("Aborting connection due to error: {0}.", _authStatusCode);
			PostEvent(new FHAuthStatusNotificationEvent(FHAuthStatusNotificationEvent.Status.Failure,
				_authStatusCode));
		}

		/// <summary>
		/// Used when the database lacks this network: a default action built from the page's form
		/// is run and connectivity alone decides success. A page without a usable form fails with
		/// SSIDNotFoundLoginFailed. The success event carries LoginSucceeded, and
		/// OnAuthenticatedReceived copies the event's code into _authStatusCode, so that is the
		/// code reported.
		/// </summary>
		private void ConnectSSIDUnavailable()
		{
			string config = "";
			_log.Info("Attempting to connect when SSID unavailable in db");
			FHAction action = _fhTask.FindDefaultAction(_pageContent, out config);
			if (action == null)
			{
				_log.Info("SSID unavailable in db, could not create default action as page does not have <form> tag: {0}", _pageContent);
				_authStatusCode = FHAuthStatusCode.SSIDNotFoundLoginFailed;
				PostEvent(new FHAuthStatusNotificationEvent(FHAuthStatusNotificationEvent.Status.Failure,
					_authStatusCode));
				return;
			}
			var result = _fhTask.PerformAction(action.Action);
			var isConnected = _fhTask.CheckInternet(_amIOnConfig, ConstructProbeUrl(), ProbeResponse, 0);
			if (!isConnected)
			{
				_log.Info("SSID unavailable in db, AmIOn failed");
				_authStatusCode = FHAuthStatusCode.SSIDNotFoundLoginFailed;
				PostEvent(new FHAuthStatusNotificationEvent(FHAuthStatusNotificationEvent.Status.Failure,
					_authStatusCode));
			}
			else
			{
				_log.Info("SSID unavailable in db, connection succeeded.");
				_authStatusCode = FHAuthStatusCode.SSIDNotFoundLoginSucceeded;
				PostEvent(new FHAuthStatusNotificationEvent(FHAuthStatusNotificationEvent.Status.Success,
					FHAuthStatusCode.LoginSucceeded));
			}
		}

		/// <summary>
		/// Same flow as ConnectSSIDUnavailable for an unreachable database, with the
		/// DatabaseNotAvailable codes; the success event likewise carries LoginSucceeded.
		/// </summary>
		private void ConnectDBUnavailable()
		{
			string config = "";
			_log.Info("Attempting to connect when Database unavailable");            
			FHAction action = _fhTask.FindDefaultAction(_pageContent, out config);
			if (action == null)
			{
				_authStatusCode = FHAuthStatusCode.DatabaseNotAvailableLoginFailed;
				_log.Info("Database unavailable, page does not have <form> tag: {0}", _pageContent);
				PostEvent(new FHAuthStatusNotificationEvent(FHAuthStatusNotificationEvent.Status.Failure,
					_authStatusCode));
				return;
			}
			var result = _fhTask.PerformAction(action.Action);
			var isConnected = _fhTask.CheckInternet(_amIOnConfig, ConstructProbeUrl(), ProbeResponse, 0);
			if (!isConnected)
			{
				_log.Info("Database unavailable, AmIOn failed");
				_authStatusCode = FHAuthStatusCode.DatabaseNotAvailableLoginFailed;
				PostEvent(new FHAuthStatusNotificationEvent(FHAuthStatusNotificationEvent.Status.Failure,
					_authStatusCode));
			}
			else
			{
				_log.Info("Database unavailable, connection succeeded.");
				_authStatusCode = FHAuthStatusCode.DatabaseNotAvailableLoginSucceed;
				PostEvent(new FHAuthStatusNotificationEvent(FHAuthStatusNotificationEvent.Status.Success,
					FHAuthStatusCode.LoginSucceeded));
			}			
		}

		/// <summary>
		/// Posts AmiOnFailed when the probe page lacks the expected response; otherwise Success
		/// with ActionIDNotFoundLoginSucceed when the action came from CreateDefaultAction, else
		/// LoginSucceeded.
		/// </summary>
		private void IsConnected(bool isDefaultaction = false)
		{
			_log.Info("Check internet connection.");
			if (!_fhTask.CheckInternet(_amIOnConfig,
				ConstructProbeUrl(),
				ProbeResponse))
			{				
				_authStatusCode = FHAuthStatusCode.AmiOnFailed;
				PostEvent(new FHAuthStatusNotificationEvent(FHAuthStatusNotificationEvent.Status.Failure,
					_authStatusCode));
			}
			else
			{
				if (isDefaultaction)
					_authStatusCode = FHAuthStatusCode.ActionIDNotFoundLoginSucceed;
				else
					_authStatusCode = FHAuthStatusCode.LoginSucceeded;
				_log.Info("Auth succeeded with code: {0}.", _authStatusCode);
				PostEvent(new FHAuthStatusNotificationEvent(FHAuthStatusNotificationEvent.Status.Success,
					_authStatusCode));
			}
		}

		/// <summary>
		/// Success reports to the progress sink and sends the diagnostic record. Failure first
		/// posts an abort, which takes the machine to Closed, then reports the failure code and
		/// sends the record.
		/// </summary>
		protected virtual void OnEnterAuthenticated()
		{
			_log.Info("OnEnterAuthenticated  entered with status: {0}", _authStatusCode);
			switch (_authCompletionStatus)
			{
				case FHAuthStatusNotificationEvent.Status.Success:
					_progress.ReportAuthenticationSuccess(_sessionId, "", "", (int)_authStatusCode);
					SendDiagRecord();
					break;
				case FHAuthStatusNotificationEvent.Status.Failure:
					PostEvent(new _AbortEvent());
					ReportAuthenticationFailure(_authStatusCode);
					SendDiagRecord();
					break;
				default:
					Logic.Assert(false, "Unhandled FHTaskAuthStatusNotificationEvent.Status");
					ReportAuthenticationFailure(_authStatusCode);
					SendDiagRecord();
					break;
			}
		}

		/// <summary>
		/// Copies status and code from the event so that OnEnterAuthenticated, which runs after
		/// this transition, can read them; any status other than Success or Failure returns false.
		/// </summary>
		protected bool OnAuthenticatedReceived(FHAuthStatusNotificationEvent evt)
		{
			_log.Verbose("OnAuthenticated event entered");
			bool isValidEvent;
			switch (evt.AuthenticationStatus)
			{
				case FHAuthStatusNotificationEvent.Status.Success:                    
					_authStatusCode = evt.FHAuthStatusCode;
					_authCompletionStatus = evt.AuthenticationStatus;
					isValidEvent = true;
					break;
				case FHAuthStatusNotificationEvent.Status.Failure:
					_authCompletionStatus = evt.AuthenticationStatus;
					_authStatusCode = evt.FHAuthStatusCode;
					isValidEvent = true;
					break;
				default:
					isValidEvent = false;
					break;
			}
			return isValidEvent;
		}

		protected bool OnStartAuthentication(_StartAuthentication evt)
		{
			_log.Verbose("Start auth event entered");
			return true;
		}


		protected bool OnAbortReceived(_AbortEvent evt)
		{
			_log.Verbose("Abort event received");
			return true;
		}

		protected bool OnFHLoginHttpErrorReceived(FHHttpErrorNotificationEvent evt)
		{            
			return true;
		}

		protected void ReportAuthenticationFailure(FHAuthStatusCode code)
		{
			FHFailureObject failureObject = new FHFailureObject(code);
			_progress.ReportAuthenticationFailure(_sessionId, failureObject);
		}

		/// <summary>
		/// The queue is copied to an array at send time, and extAttr3 holds the status code as its
		/// integer text, so the record reflects the end of the attempt.
		/// </summary>
		protected void SendDiagRecord()
		{
			_fhDiagRecord.FhisActionsQueue = _fhActionsQueue.ToArray();
			_diagRecord["payload"] = _fhDiagRecord;
			_diagRecord["extAttr3"] = ((int)(_authStatusCode)).ToString();
			_progress.ReportDiagnosticRecord(_sessionId, AuthenticationMethod.FH, _diagRecord);
		}

		/// <summary>
		/// Authenticate casts the value stored under each key it reads, so the caller's dictionary
		/// must hold values of the matching types.
		/// </summary>
		AuthenticationKey[] IAuthenticator.GetAuthenticationKeys()
		{
			return new AuthenticationKey[]
			{
				AuthenticationKey.NetworkName,
				AuthenticationKey.UserName,
				AuthenticationKey.DomainName,
				AuthenticationKey.Password,
				AuthenticationKey.BaseUrl,
				AuthenticationKey.NetworkInterface,
				AuthenticationKey.InitialRedirectResponse,
				AuthenticationKey.InitialRedirectHeader,
				AuthenticationKey.UserAgent,
				AuthenticationKey.HttpTimeoutMap,
				AuthenticationKey.BSSID
			};
		}

		AuthenticationKey[] IAuthenticator.GetReauthenticationKeys()
		{
			return new AuthenticationKey[]
			{
				AuthenticationKey.UserName,
				AuthenticationKey.DomainName,
				AuthenticationKey.Password
			};
		}

		/// <summary>
		/// The diagnostic record and action queue are recreated before Start because the
		/// Authenticating handlers write to both, and the assert requires the machine to still be
		/// in ChooseState. The initial redirect response is read and then cleared, so the lookup
		/// always starts from an empty page.
		/// </summary>
		void IAuthenticator.Authenticate(IDictionary<AuthenticationKey, object> args)
		{
			RemoveDiagEntries();
			_fhDiagRecord = new FHISDiagRecord();
			_fhActionsQueue = new List<FhisActionsQueue>();
			Logic.Assert((FHAUthStates)CurrentState == FHAUthStates.ChooseState, "Wrong Authenticate");
			NetworkName = (string)args[AuthenticationKey.NetworkName];
			NetInterface = (NetworkInterface)args[AuthenticationKey.NetworkInterface];
			_userName = (string)args[AuthenticationKey.UserName];
			_domainName = (string)args[AuthenticationKey.DomainName];
			_password = (string)args[AuthenticationKey.Password];
			_pageContent = (string)args[AuthenticationKey.InitialRedirectResponse];
			_initialRedirectHeader = (string)args[AuthenticationKey.InitialRedirectHeader];
			UserAgent = (string)args[AuthenticationKey.UserAgent];
			// Applied to the web view before Start so every navigation of this attempt uses it.
			WebBrowser.UserAgent = UserAgent;
			_httpTimeoutMap = (HttpTimeoutMap)args[AuthenticationKey.HttpTimeoutMap];
			_log.Info("Authenticate(NetworkName={0})", NetworkName);
			_fhDiagRecord.SSID = NetworkName;
			_fhDiagRecord.BSSID = (string)args[AuthenticationKey.BSSID];
			_pageContent = "";
			Start();
		}

		/// <summary>
		/// Reads the credentials only to log user and domain; it changes no state and posts no
		/// event.
		/// </summary>
		void IAuthenticator.Reauthenticate(IDictionary<AuthenticationKey, object> args)
		{
			string userName = (string)args[AuthenticationKey.UserName];
			string password = (string)args[AuthenticationKey.Password];
			string domainName = (string)args[AuthenticationKey.DomainName];
			_log.Info("Reauthenticate(UserName={0}, DomainName={1})", userName, domainName);
		}

		/// <summary>
		/// Only stores the interface and returns true; nothing is restored from
		/// serializedLogonState.
		/// </summary>
		bool IAuthenticator.RestoreLogonState(string serializedLogonState, NetworkInterface networkInterface)
		{
			Logic.Assert((FHAUthStates)CurrentState == FHAUthStates.ChooseState, "Wrong RestoreLogonState");
			_log.Info("RestoreLogonState()");
			NetInterface = networkInterface;
			return true;
		}

		/// <summary>
		/// Posts the abort and reports LogoffSuccess at once, without waiting for the machine to
		/// reach Closed; msTimeout is not read.
		/// </summary>
		void IAuthenticator.Close(int msTimeout)
		{
			_log.Info("Close(CurrentState={0})", CurrentState);
			PostEvent(new _AbortEvent());
			FHCloseResultObject closeResult = new FHCloseResultObject(FHCloseResult.LogoffSuccess);
			_progress.ReportClosed(_sessionId, closeResult);
		}

		void IAuthenticator.Kill()
		{
			_log.Info("Kill(CurrentState={0})", CurrentState);
			Cancel();
		}

		/// <summary>
		/// Keys are copied first because removing entries while enumerating the dictionary's own
		/// key collection throws. The same dictionary object is emptied rather than replaced.
		/// </summary>
		private void RemoveDiagEntries()
		{
			if (_diagRecord != null)
			{
				List<string> keys = new List<string>(_diagRecord.Keys);
				foreach (string key in keys)
				{
					_diagRecord.Remove(key);
				}
			}
		}

		/// <summary>
		/// Exposes the base PostEvent through ISMTask.
		/// </summary>
		void ISMTask.PostEvent(IMobilityEngineEvent e)
		{
			base.PostEvent(e);
		}

		protected class _StartAuthentication : AbstractMobilityEngineEvent
		{
		}

		protected class _RestoreLogonState : AbstractMobilityEngineEvent
		{
		}

		protected class _EmptyCredentials : AbstractMobilityEngineEvent
		{
		}

		protected class _AbortEvent : AbstractMobilityEngineEvent
		{
		}

		public enum FHAUthStates
		{
			ChooseState = 0,
			Authenticating = 1,
			Authenticated = 2,
			Closed = 3,
		}
	}

	public class FHCloseResultObject : IAuthenticationCloseResultObject
	{
		public readonly FHCloseResult NativeResult;

		public FHCloseResultObject(FHCloseResult result)
		{
			NativeResult = result;
		}

		/// <summary>
		/// LogoffNotNeeded counts as success as well as LogoffSuccess.
		/// </summary>
		public bool IsSuccessful()
		{
			return NativeResult == FHCloseResult.LogoffNotNeeded || NativeResult == FHCloseResult.LogoffSuccess;
		}

		public string GetMessage()
		{
			return NativeResult.ToString();
		}
	}

	public class FHFailureObject : IAuthenticationFailureObject
	{
		public FHFailureObject(FHAuthStatusCode failure)
		{
			StatusCode = failure;
		}

		public FHAuthStatusCode StatusCode { get; private set; }

		public string GetMessage()
		{
			return StatusCode.ToString();
		}

		public override string ToString()
		{
			return GetMessage();
		}
	}

	#region Factories
	/// <summary>
	/// Each call returns a new FHDbUtil; SetupStateMachine calls it once per state machine.
	/// </summary>
	public class FHDBUtilFactory
	{
		public static IFHDBUtil CreateFHDBUtil()
		{
			return new FHDbUtil();
		}
	}
	#endregion Factories
}
