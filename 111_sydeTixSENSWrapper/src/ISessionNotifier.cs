using System.ServiceProcess;

namespace sydeTix.SENSWrapper
{
	/// <summary>
	/// Base Interface for all the session notifier classes.
	/// </summary>
	internal interface ISessionNotifier
	{
		/// <summary>
		/// All initializations are done here.
		/// </summary>
		void Initialize();
		/// <summary>
		/// All Unitializations are done here.
		/// </summary>
		void Uninitialize();
		/// <summary>
		/// Call this method to notify Changes to the Session.
		/// </summary>
		void SessionChanged(SessionChangeReason reason);
		
		/// <summary>
		/// Implementing classes should call NotifySessionChange on this event raise.
		/// </summary>
		event SessionChangeDelegate SessionChangeNotification;		
	}		
}
