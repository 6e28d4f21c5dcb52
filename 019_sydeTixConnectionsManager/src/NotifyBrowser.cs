using sydeTix.BasicStructs;
using sydeTix.Logger;

namespace sydeTix.ConnectionsManager
{
	/// <summary>
	/// A proxy to the ExternalAuthenticator UserInterface.
	/// Since ExternalAuthenticator is part of ConnectionManager, which is in-proc to the Engine,
	/// while the UserInterface is out-of-proc, all communication are done via CMsgManager event notifications.
	/// To send notification, one call a function declared in this class.
	/// </summary>
	public class NotifyBrowser
	{
		/// <summary>
		/// Replaced by the log passed into the constructor.
		/// </summary>
		private IAppLog _log = new AppLog("", true);

		#region member vars

		readonly UniqueNetworkId _uniqueNetworkId;
		readonly IConnectionStateReporting _connectionManager;
		#endregion


		#region members

		public NotifyBrowser(UniqueNetworkId uniqueNetworkId, IConnectionStateReporting connectionManager, IAppLog log)
		{
			_uniqueNetworkId = uniqueNetworkId;
			_connectionManager = connectionManager;
			_log = log;
		}

		void ReportExternalAuthenticationStatus(ExternalAuthenticationStatus status, string reason)
		{
			// The reason text only goes to the log; the connection manager receives the status
			// alone.
			_log.Info("ReportExternalAuthenticationStatus: Status={0} Reason={1}", status, reason);
			_connectionManager.ReportExternalAuthenticationStatus(_uniqueNetworkId, status);
		}

		#endregion

		public void RequestExternalAuthentication()
		{
			ReportExternalAuthenticationStatus(ExternalAuthenticationStatus.Open,
				"Open");
		}

		public void NotifyExternalAuthenticationConnected()
		{
			ReportExternalAuthenticationStatus(ExternalAuthenticationStatus.Open,
				"Connected");
		}

		public void NotifyExternalAuthenticationAborted()
		{
			// Abort, timeout and close all map to NotNeeded and differ only in the logged reason.
			ReportExternalAuthenticationStatus(ExternalAuthenticationStatus.Close,
				"Aborted");
		}

		public void NotifyExternalAuthenticationTimeout()
		{
			ReportExternalAuthenticationStatus(ExternalAuthenticationStatus.Close,
				"Timeout");
		}

		public void NotifyExternalAuthenticationClosed()
		{
			ReportExternalAuthenticationStatus(ExternalAuthenticationStatus.Close,
				"Closed");
		}

	}
}
