using System;
using System.ServiceProcess;
using System.Threading;
using sydeTix.Logger;

namespace sydeTix.SENSWrapper
{
	/// <summary>
	/// Defines the SessionChange reasons.
	/// </summary>
	public enum EnumSessionChangeReason
	{
		/// <summary>
		/// None
		/// </summary>
		None,
		/// <summary>
		/// A console connect.
		/// </summary>
		ConsoleConnect,
		/// <summary>
		/// A console disconnect.
		/// </summary>
		ConsoleDisconnect,
		/// <summary>
		/// A remote desktop connect.
		/// </summary>
		RemoteConnect,
		/// <summary>
		/// A remote desktop disconnect.
		/// </summary>
		RemoteDisconnect,
		/// <summary>
		/// A session logon.
		/// </summary>
		SessionLogon,
		/// <summary>
		/// A session logoff.
		/// </summary>
		SessionLogoff,
		/// <summary>
		/// A session lock.
		/// </summary>
		SessionLock,
		/// <summary>
		/// A session unlock.
		/// </summary>
		SessionUnlock,
		/// <summary>
		/// A remote control session.
		/// </summary>
		SessionRemoteControl,		
	};

	/// <summary>
	/// This eventargs contains the session change reason.
	/// </summary>
	public class SENSEventArgs : EventArgs
	{
		/// <summary>
		/// Session change reason.
		/// </summary>
		public readonly EnumSessionChangeReason Reason;

		/// <summary>
		/// Create an arg object with supplied reason
		/// </summary>
		/// <param name="r">session change reason.</param>
		public SENSEventArgs(EnumSessionChangeReason r)
		{
			Reason = r;
		}
	}

	/// <summary>
	/// Notification helper class for session change.  
	/// </summary>
	public class SENS 
	{
		/// <summary>
		/// Logger object.
		/// </summary>
		protected readonly static IAppLog _log = new AppLog("SENS: ",true);
		
		private delegate void NotifyAllDelegate(SessionChangeReason reason);
		/// <summary>
		/// Only one notifier exists at a time, and it is replaced or cleared only through
		/// Initialize and Uinitialize.
		/// </summary>
		private static ISessionNotifier _handler;

		private SENS()
		{
		}

		/// <summary>
		/// Specifies whether the module is initialized.
		/// true = subscribed to notifications.
		/// false = notifications not subscribed, events will not fire.
		/// </summary>
		public static bool IsInitialized { get; private set; }

		/// <summary>
		/// Subscribes the SessionChange notfications. SCM/SENS.
		/// </summary>
		public static void Initialize()
		{
			// Repeat calls do nothing, so handlers registered earlier stay attached to the
			// existing notifier.
			if(!IsInitialized)
			{
				// A fresh notifier starts with no handlers; after Uinitialize and Initialize
				// again, earlier registrations are gone and must be made again.
				_handler = new SCMSessionNotifier();
				_handler.Initialize();
				IsInitialized = true;
				_log.Info("SENS Initialized");
			}
		}
		
		/// <summary>
		/// Unsubscribes the SessionChange notifications.
		/// </summary>		
		public static void Uinitialize()
		{
			if(IsInitialized)
			{
				if (_handler != null)
				{
					_handler.Uninitialize();
					// Dropping the notifier also drops every registered handler.
					_handler = null;
				}
				IsInitialized = false;
				_log.Info("SENS UnInitialized");
			}
		}

		
		/// <summary>
		/// Register for SessionChangeNotifications.
		/// </summary>
		/// <param name="del">SessionChangeDelegate handler</param>
		/// <remarks>This should not call before initialize</remarks>
		public static void Register(SessionChangeDelegate del)
		{			
			// Before Initialize, or after Uinitialize, the handler is ignored and nothing is
			// reported back to the caller.
			if(_handler!=null)
			{
				_handler.SessionChangeNotification +=del; 
			}
		}
		
		/// <summary>
		/// Unregister for SessionChangeNotifications.
		/// </summary>
		/// <param name="del">SessionChangeDelegate handler</param>
		/// <remarks>This should not call before initialize</remarks>
		public static void Unregister(SessionChangeDelegate del)
		{
			if(_handler!=null)
			{
				_handler.SessionChangeNotification -=del; 
			}
		}					
		
		/// <summary>
		/// This should be called by the service class to respond the session change notification
		/// received by the OnSessionChange
		/// </summary>
		/// <param name="reason">Session change notification type.</param>
		/// <remarks>If the SENS is not inititalized the notification is not sent.</remarks>
		public static void NotifySessionChange(SessionChangeReason reason)
		{
			_log.Info("SessionChange notification -> {0}",reason);
			
			// This check and the later dispatch are separate steps, so a change queued just before
			// Uinitialize finds _handler null and is dropped quietly in NotifyAll.
			if(!IsInitialized)
			{
				_log.Info("SENS not initialized ignoring {0} notification",reason);
				return;
			}
			// Hands off to the thread pool so the service's session change callback returns at
			// once; the order in which listeners see several quick changes is not guaranteed.
			ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyAll),reason);			
		}		

		private static void NotifyAll(object reason)
		{
			if(_handler !=null)
			{
				// The cast is safe because only NotifySessionChange queues this method, and it
				// always passes a SessionChangeReason.
				_handler.SessionChanged((SessionChangeReason)reason);
			}
		}
	}
}
