using System.ServiceProcess;
using sydeTix.Logger;

namespace sydeTix.SENSWrapper
{
	/// <summary>
	/// Gets the notification from SCM itself.
	/// </summary>
	internal class SCMSessionNotifier : AbstractSessionNotifier
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public SCMSessionNotifier()
		{
			// Every instance makes its own logger; the base class uses _log without checking it,
			// so a derived class has to set it before any dispatch.
			_log = new AppLog("SCMSens: ",true);
		}

		/// <summary>
		/// Derived classes shoudl implement this method to perform all required initializations.
		/// </summary>
		public override void Initialize()
		{
		}

		/// <summary>
		/// Derived classes shoudl implement this method to perform all required Uninitializations.
		/// </summary>
		public override void Uninitialize()
		{
		}

		/// <summary>
		/// This method shoudl be implemented.
		/// Should Call NotifySessionChange to dispatch session changes.
		/// </summary>
		/// <param name="reason">session change type</param>
		public override void SessionChanged(SessionChangeReason reason)
		{			
			// Runs on whatever thread the caller uses; from SENS that is a thread pool thread.
			NotifySessionChange(reason);
		}
	}
}
