using System.ServiceProcess;
using sydeTix.Logger;

namespace sydeTix.SENSWrapper
{
	/// <summary>
	/// Base class of all the session notifiers.
	/// </summary>
	internal abstract class AbstractSessionNotifier : ISessionNotifier
	{
		/// <summary>
		/// Logger object used by all derived classes.
		/// </summary>
		protected IAppLog _log;

		/// <summary>
		/// Derived classes shoudl implement this method to perform all required initializations.
		/// </summary>
		public abstract void Initialize();
		/// <summary>
		/// Derived classes shoudl implement this method to perform all required Uninitializations.
		/// </summary>
		public abstract void Uninitialize();

		/// <summary>
		/// This method shoudl be implemented.
		/// Should Call NotifySessionChange to dispatch session changes.
		/// </summary>
		/// <param name="reason">session change type</param>
		public abstract void SessionChanged(SessionChangeReason reason);


		/// <summary>
		/// Store the Session Changed event handlers.
		/// </summary>
		protected event SessionChangeDelegate _notifier;
		/// <summary>
		/// Event hander registration for SessionChangeDelegate delegate.
		/// </summary>
		public event SessionChangeDelegate SessionChangeNotification
		{
			add
			{
				// The lock object is static, so every notifier instance shares it; adding or
				// removing a handler on one blocks the same operation on any other.
				lock(_syncObj)
				{
					_notifier += value;
				}
			}
			remove
			{
				lock(_syncObj)
				{
					_notifier -= value;
				}
			}
		}
		
		/// <summary>
		/// Triggers the session changed event.
		/// </summary>
		protected virtual void NotifySessionChange(SessionChangeReason reason)
		{
			// Stays None for any reason not listed below, so listeners still get called for it,
			// with Reason set to None.
			EnumSessionChangeReason translatedReason = EnumSessionChangeReason.None;
			
			switch(reason)
			{
				case SessionChangeReason.ConsoleConnect:
					translatedReason = EnumSessionChangeReason.ConsoleConnect;
					break;
				case SessionChangeReason.ConsoleDisconnect:
					translatedReason = EnumSessionChangeReason.ConsoleDisconnect;
					break;
				case SessionChangeReason.RemoteConnect:
					translatedReason = EnumSessionChangeReason.RemoteConnect;
					break;
				case SessionChangeReason.RemoteDisconnect:
					translatedReason = EnumSessionChangeReason.RemoteDisconnect;
					break;
				case SessionChangeReason.SessionLogon:
					translatedReason = EnumSessionChangeReason.SessionLogon;
					break;
				case SessionChangeReason.SessionLogoff:
					translatedReason = EnumSessionChangeReason.SessionLogoff;
					break;
				case SessionChangeReason.SessionLock:
					translatedReason = EnumSessionChangeReason.SessionLock;
					break;
				case SessionChangeReason.SessionUnlock:
					translatedReason = EnumSessionChangeReason.SessionUnlock;
					break;
				case SessionChangeReason.SessionRemoteControl:
					translatedReason = EnumSessionChangeReason.SessionRemoteControl;
					break;
				default:
					break;
			}

			// The new args object carries only the translated reason; the original
			// SessionChangeReason is not passed to listeners.
			SENSEventArgs newArg = new SENSEventArgs(translatedReason);
			OnSessionChanged(newArg);									
		}

		/// <summary>
		/// Emits notification for session change
		/// </summary>
		/// <param name="e">session change arguments</param>
		protected virtual void OnSessionChanged(SENSEventArgs e)
		{
			// The field is read here without taking _syncObj, so a handler added or removed on
			// another thread while this runs may or may not be called this time.
			if(_notifier!=null)
			{
				// Logs before the call, so the count reflects the handlers present when dispatch
				// begins.
				_log.Info("Calling SessionChanged delegates. Registered delegates count {0}",_notifier.GetInvocationList().Length);
				// Handlers run one after another on the calling thread; an exception in one stops
				// the rest and leaves this method.
				_notifier(this, e);				
			}			
		}

		private static readonly object _syncObj = new object();
	}
}
