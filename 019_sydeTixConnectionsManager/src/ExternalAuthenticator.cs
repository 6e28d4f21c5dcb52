/*
 * Runs an external, browser-driven authentication as a small state machine and reports how it
 * ends. Authenticate creates the NotifyBrowser proxy and starts the machine, and entering it tells
 * the browser side to open. While in Wait, a 10-second timeout polls whether the network is
 * reachable and moves to Connected when it is. A second timeout of the caller's length moves to
 * Closed unless the network is reachable by then. A close request moves Wait or Connected to
 * Closed, and OnEnterClosed reads the abort and timeout flags set on the way to pick which outcome
 * to report.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using sydeTix.AdapterCommon;
using sydeTix.Authentication;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.StateMachine;
using sydeTix.galroLor;
using System.Threading;
using AmIOn = sydeTix.AmIOn;

namespace sydeTix.ConnectionsManager
{
	public class ExternalAuthenticator : FiniteStateMachine, IAuthenticator
	{
		private IAppLog _log = new AppLog("", true);

		/// <summary>
		/// Set by RestoreLogonState; when true, Close reports LogoffNotNeeded at once and posts no
		/// close event to the machine.
		/// </summary>
		private volatile bool _startFromLogonState;

		/// <summary>
		/// Stays null until Authenticate runs, so every Notify helper checks it and does nothing
		/// before then.
		/// </summary>
		private NotifyBrowser _notifyBrowser;

		private string _userAgent;

		#region state def

		public enum AuthStates { Wait, Connected, Closed };

		private class _CloseEvent : AbstractMobilityEngineEvent { };

		#endregion

		GenericAdapter _adapter;
		readonly UniqueNetworkId _uniqueNetworkId;
		private IConnectionStateReporting _connectionManager;
		private uint _sessionId;
		private IAuthenticationProgress _progress;
		private DateTime _startTime;
		/// <summary>
		/// Both flags are set by transition handlers before Closed is entered; OnEnterClosed checks
		/// _isAborted first, then _isTimeout, and otherwise treats the close as a normal one.
		/// </summary>
		private volatile bool _isAborted;
		private volatile bool _isTimeout;

		public ExternalAuthenticator(uint sessionId, GenericAdapter adapter, int timeout, IConnectionStateReporting connectionManager, IAuthenticationProgress progress)
			: base("ExternalAuthenticator", typeof(AuthStates))
		{
			_sessionId = sessionId;

			Logic.Assert(adapter != null && adapter.DeviceInfo != null, "null adaper");

			_adapter = adapter;
			_connectionManager = connectionManager;
			_progress = progress;

			// Built once from the adapter's device id, network name and media; IsConnected and
			// NotifyBrowser both take their network identity from it.
			_uniqueNetworkId = new UniqueNetworkId(adapter.DeviceInfo.Id, adapter.NetworkName, adapter.DeviceInfo.Media);

			OnEnter += new StateDelegate(ExternalAuthenticatorOnEnter);
			OnExit += new StateDelegate(ExternalAuthenticatorOnExit);

			States[AuthStates.Wait].OnEnter += new StateDelegate(OnEnterWait);
			States[AuthStates.Connected].OnEnter += new StateDelegate(OnEnterConnected);
			States[AuthStates.Closed].OnEnter += new StateDelegate(OnEnterClosed);

			// Closing while still waiting counts as an abort, while closing after Connected is a
			// plain close that reports LogoffNotNeeded.
			AddTransition<_CloseEvent>(AuthStates.Wait, AuthStates.Closed, new TransitionDelegate<_CloseEvent>(OnAbort));
			AddTransition<_CloseEvent>(AuthStates.Connected, AuthStates.Closed, new TransitionDelegate<_CloseEvent>(OnClose));
			// PeriodicCheckGotConnected returns the IsConnected result, so Wait moves to Connected
			// on the first 10-second check that finds the network up.
			SetTimeout(new TimeSpan(0, 0, 10), AuthStates.Wait, AuthStates.Connected, new TimeoutDelegate(PeriodicCheckGotConnected));
			// The timeout argument is in seconds, e.g. 60 gives TimeSpan(0, 0, 60).
			SetTimeout(new TimeSpan(0, 0, timeout), AuthStates.Wait, AuthStates.Closed, new TimeoutDelegate(OnTimeoutConnected));
		}

		private void ExternalAuthenticatorOnEnter()
		{
			_startTime = DateTime.UtcNow;
			RequestExternalAuthentication();
		}

		private void RequestExternalAuthentication()
		{
			if (_notifyBrowser != null)
			{
				_notifyBrowser.RequestExternalAuthentication();
			}
		}

		private void ExternalAuthenticatorOnExit()
		{
		}

		private void OnEnterConnected()
		{
			NotifyExternalAuthenticationConnected();
			// Success is reported only on entering Connected, after the browser side has been told
			// it is connected.
			_progress.ReportAuthenticationSuccess(_sessionId, null, null, 23000);

		}

		private void NotifyExternalAuthenticationConnected()
		{
			if (_notifyBrowser != null)
			{
				_notifyBrowser.NotifyExternalAuthenticationConnected();
			}
		}

		private void OnEnterClosed()
		{
			ExternalAuthenticationFailureObject failureObj;
			ExternalAuthenticationCloseResultObject closedObj;
			if (_isAborted)
			{
				NotifyExternalAuthenticationAborted();
			}
			else if (_isTimeout)
			{
				failureObj = new ExternalAuthenticationFailureObject(ExternalAuthenticationFailure.Timeout);
				// A timeout is reported as a failure to the progress sink, unlike an abort, which
				// only notifies the browser side.
				_progress.ReportAuthenticationFailure(_sessionId, failureObj);
				NotifyExternalAuthenticationTimeout();
			}
			else
			{
				// do not disconnect because the browser is already closed
				closedObj = new ExternalAuthenticationCloseResultObject(ExternalAuthenticationCloseResult.LogoffNotNeeded);
				_progress.ReportClosed(_sessionId, closedObj);
				NotifyExternalAuthenticationClosed();
			}
		}

		private void NotifyExternalAuthenticationAborted()
		{
			if (_notifyBrowser != null)
			{
				_notifyBrowser.NotifyExternalAuthenticationAborted();
			}
		}

		private void NotifyExternalAuthenticationTimeout()
		{
			if (_notifyBrowser != null)
			{
				_notifyBrowser.NotifyExternalAuthenticationTimeout();
			}
		}

		private void NotifyExternalAuthenticationClosed()
		{
			if (_notifyBrowser != null)
			{
				_notifyBrowser.NotifyExternalAuthenticationClosed();
			}
		}

		private void OnEnterWait()
		{

		}

		private bool OnAbort(_CloseEvent evt)
		{
			_isAborted = true;
			return true;
		}

		private bool OnClose(_CloseEvent evt)
		{
			return true;
		}

		private bool PeriodicCheckGotConnected()
		{
			ConnectionsManagerUtil.ConsoleWrite(".");
			return IsConnected();
		}

		/// <summary>
		/// Returning false when the network is already up keeps this timeout from closing a session
		/// that is about to reach Connected.
		/// </summary>
		private bool OnTimeoutConnected()
		{
			if (IsConnected()) return false;
			// timeout
			_isTimeout = true;
			return true;
		}

		#region IAuthenticator

		AuthenticationKey[] IAuthenticator.GetAuthenticationKeys()
		{
			// Authenticate reads only UserAgent from the supplied arguments.
			var keys = new AuthenticationKey[] {
					AuthenticationKey.UserName,
					AuthenticationKey.UserAgent
				};
			return keys;
		}

		AuthenticationKey[] IAuthenticator.GetReauthenticationKeys()
		{
			// No keys are requested for reauthentication, and Reauthenticate asserts if it is
			// called.
			var keys = new AuthenticationKey[] {
				};
			return keys;
		}

		void IAuthenticator.Authenticate(IDictionary<AuthenticationKey, object> args)
		{
			// The proxy must exist before Start, because entering the machine calls
			// RequestExternalAuthentication through it. The UserAgent value is cast to string, so
			// a value of another type throws InvalidCastException.
			_notifyBrowser = new NotifyBrowser(_uniqueNetworkId, _connectionManager, _log);

			_userAgent = (string)args[AuthenticationKey.UserAgent];
			Start();
		}

		void IAuthenticator.Reauthenticate(IDictionary<AuthenticationKey, object> args)
		{
			Logic.Assert(false, "ExternalAuthenticator: Reauthenticate is unexpected");
		}

		bool IAuthenticator.RestoreLogonState(string logonState, NetworkInterface networkInterface)
		{
			_log.Info("RestoreLogonState()");
			// Both arguments are ignored; the method only sets the flag and always returns true.
			_startFromLogonState = true;
			return true;
		}

		void IAuthenticator.Close(int msTimeout)
		{
			// A session restored from logon state never posts a close event, so no transition into
			// Closed and no browser notification follow.
			if (_startFromLogonState)
			{
				_progress.ReportClosed(_sessionId, new ExternalAuthenticationCloseResultObject(ExternalAuthenticationCloseResult.LogoffNotNeeded));
				return;
			}

			PostEvent(new _CloseEvent());
		}

		void IAuthenticator.Kill()
		{
			_log.Info("Exiting ExternalAuthenticator");
			Cancel();
		}

		#endregion

		private NetworkInterface NetworkInterface
		{
			get
			{
				NetworkInterface ni = null;

				// Requires LAN device info; any other device info fails the assertion.
				LANDeviceInfo lanDevInfo = _adapter.DeviceInfo as LANDeviceInfo;
				Logic.Assert(lanDevInfo != null, "Not LanDeviceInfo compatible.");
				ni = lanDevInfo.NetworkInterface;
				return ni;
			}
		}

		private bool IsConnected()
		{
			// Checks in two stages: the link must be up before the AmIOn probe runs, and that
			// probe runs with fullCheck false.
			var amILinkedUp = new AmILinkedUp();
			if (!amILinkedUp.AmILinked(NetworkInterface))
				return false;

			// set input params
			string sNetworkName = string.Empty;
			EnumMediaType mediaType = 0;
			// Without a network id the probe gets an empty network name and media type 0.
			if (_uniqueNetworkId != null)
			{
				sNetworkName = _uniqueNetworkId.NetworkName;
				mediaType = _uniqueNetworkId.MediaType;
			}
			string sSSID = string.Empty;
			bool bUseSTALEIP = false;
			var inputParms = new AmIOn.AmIOnInputParams(bUseSTALEIP, mediaType, NetworkInterface, sNetworkName, sSSID, false, false, false);
			var amIOn = new AmIOn.AmIOnHelper(inputParms);
			string logonState;
			string gatewayIP;
			string gatewayMAC;
			const bool fullCheck = false;
			bool isConnected = amIOn.TestAmIOn(out logonState, out gatewayIP, out gatewayMAC, fullCheck);
			return isConnected;
		}
	};
}
