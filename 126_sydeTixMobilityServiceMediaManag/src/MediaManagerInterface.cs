using System.Collections.Generic;
using System.Linq;
using sydeTix.EventDispatchAndSink;
using sydeTix.EngineDefinitions;
using sydeTix.Constants;
using sydeTix.GenericMediaHandler;
using sydeTix.BasicStructs;
using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.galroLor;

namespace sydeTix.MobilityServiceMediaManager
{
	/// <summary>
	/// Signature for consumers of media manager events; the concrete event type tells them which
	/// lifecycle step or notification occurred.
	/// </summary>
	public delegate void HandleMediaManagerEventDelegate( MSMediaManagerEvent evt );

	/// <summary>
	/// Interface to the functioanlity provided by the Media Manager Module
	/// </summary>
	public interface IMSMediaManager
	{
        /// <summary>
        /// Initializes the Media handlers that handle the Media type other than Wifi and 
        /// VPN. By virtue of the fact that these media handlers are already deployed, a 
        /// separate context is created for each to execute their code. They are basically 
        /// stand-alone services and are initialized when the service is initialized and 
        /// deinitialized when the service is shutdown. Note that the DeviceEvent mechanism 
        /// gets called back onto the service impl code, where it is then routed to a specific 
        /// media handler. This allows various service impls to make the deployment of the media
        /// handler in their service agnostic.
        /// </summary>
        /// <returns></returns>
		bool Initialize();

        /// <summary>
        /// Service has been stopped
        /// </summary>
        /// <param name="isStoppingService">is the service impl in which the media manager runs is stopping?</param>
		void UnInitialize( bool isStoppingService );

		/// <summary>
		/// Call this to notify the media manager that system initialization is complete so this can go ahead
		/// with any media handler enable calls, if required.
		/// </summary>
		void SystemInitializationComplete();

		/// <summary>
		/// Refreshes the Adapter List by calling Adapter Detection modules on all the Media Handlers and creating the common adapter list
		/// </summary>
		void RefreshAdapterList();

		/// <summary>
		/// Get the list of all the adapters sorted as per the adapter preference rules
		/// Call this API with media manager lock.
		/// </summary>
		/// <param name="msAdapterList">out parameter - the media manager adapter list</param>
		/// <returns></returns>
		bool GetAllAdapters( out List<GenericAdapter> msAdapterList );

		/// <summary>
		/// Get the List of adapters for a particular Media type
		/// </summary>
		/// <param name="mediaType">media type for which the adapter list is required</param>
		/// <param name="msAdapterListByMedia">out parameter - the adapter list by media type</param>
		/// <returns></returns>
		bool GetAdaptersByMedia( EnumMediaType mediaType, out List<GenericAdapter> msAdapterListByMedia );

        /// <summary>
        /// Gets the media handler to provide the adapter with specific ID
        /// </summary>
        /// <param name="adapterId"></param>
        /// <param name="msAdapter"></param>
        /// <returns></returns>
		bool GetAdapterByID( AdapterId adapterId, out GenericAdapter msAdapter );

        /// <summary>
        /// Get the preferred Adapterlist from all media handlers
        /// </summary>
        /// <param name="preferredAdapters"></param>
        /// <returns></returns>
        bool GetPreferredAdapters(out List<GenericAdapter> preferredAdapters);

		/// <summary>
		/// Get the preferred adapter for a media
		/// </summary>
		/// <param name="mediaType"></param>
		/// <param name="ms"></param>
		/// <returns></returns>
		bool GetPreferredAdapterByMedia( EnumMediaType mediaType, out GenericAdapter ms );

		/// <summary>
		/// Set the preferred adapter for a media
		/// </summary>
		/// <param name="mediaType"></param>
		/// <param name="adapterId"></param>
		/// <returns></returns>
		bool SetPreferredAdapterByMedia( EnumMediaType mediaType, AdapterId adapterId );

        /// <summary>
        /// Sets the next adapter for use among the specified adapters in the specified media
        /// </summary>
        /// <param name="mediaType"></param>
        /// <returns></returns>
        bool SetNextAdapter(EnumMediaType mediaType);

        /// <summary>
        /// Gets the adaptors that are scannable, ignores the media/adapter state(enabled/etc)
        /// </summary>
        /// <param name="preferredAdapters"></param>
        /// <returns></returns>
        bool GetScannableAdapters(out List<GenericAdapter> preferredAdapters);

        /// <summary>
        /// Returns the set of supported media that this media manager can manage
        /// </summary>
        /// <returns></returns>
        HashSet<EnumMediaType> GetSupportedMedia();

		/// <summary>
		/// Get the media types which need to be initilaized on start
		/// </summary>
		/// <returns></returns>
		List<EnumMediaType> GetMediaTypesToBeInitialized();

		/// <summary>
		/// Enables the specified media. The media handler initialization happens in the context of the media handler
		/// and is an asynchronous operation. Once the media handler initializes DeviceInterface begins posting 
		/// device notifications on the adapters supported by the media handler. Which adapters should be enabled
		/// is determined by the service policies
		/// </summary>
		/// <param name="media">The media handler to initialize</param>
		void EnableMedia( EnumMediaType media );

		/// <summary>
		/// Disconnects any existing connection on the media, uninstalls any drivers deployed by the media and
		/// removes all security bindings associated with a media
		/// </summary>
		/// <param name="media"></param>
		void ShutdownMedia( EnumMediaType media );

        /// <summary>
        /// Gets the state of the media handler
        /// </summary>
        /// <param name="media"></param>
        /// <returns></returns>
		EnumMediaHandlerState GetMediaHandlerState( EnumMediaType media );

        /// <summary>
        /// Registers for Linkchange notification for gettingthe data about networks connection
        /// </summary>
        /// <param name="linkChangeEvent"></param>
        void RegisterLinkchangeNotification( LinkChangeNotificationDelegate linkChangeEvent );

        /// <summary>
        /// Unregisters from the link change notification
        /// </summary>
        /// <param name="linkChangeEvent"></param>
        void UnRegisterLinkChangeNotification( LinkChangeNotificationDelegate linkChangeEvent );

        /// <summary>
        /// Checks if any of the adapter is in locked state i.e. cannot be used for connection 
        /// </summary>
        /// <returns></returns>
        bool AnyAdapterLinked();

        /// <summary>
        /// Triggers Re-inization of Media based on Updation of EnabledMedia as part of Account
        /// </summary>
        void ReInitializeMediaOnAccountUpdate();
    }
}
