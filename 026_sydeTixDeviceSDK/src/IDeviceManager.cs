using System;
using System.Collections.Generic;
using sydeTix.ClientDefinitions;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.DeviceSDK
{
    /// <summary>
    /// Device Manager interface for sydeTixOnline Framework.
    /// </summary>
    public interface IDeviceManager
    {
        /// <summary>
        /// Subscribes to device status notifications.
        /// </summary>
        /// <param name="handler">Event handler to be hooked to the device notification.</param>
        /// <example>
        /// 
        /// public void Start()
        /// {
        ///         mDeviceManager.SubscribeDeviceUpdates(OnDeviceEventFromUEM);
        /// }
        /// 
        /// public void CleanUp()
        /// {
        ///		mDeviceManager.DeviceManager.UnSubscribeDeviceUpdates(OnDeviceEventFromUEM);
        /// }
        /// 
        ///  public void OnDeviceEventFromUEM(CDeviceEventArg arg)
        ///  {
        ///     //Source has the event details
        ///     // If source is a ethernet adapter, check
        ///     if(arg.AdapterDetail is CEtherNetDeviceInfo)
        ///     {
        ///     }
        ///  }
        /// </example>
        /// <remarks>
        /// This method does not guaranty the same thread context on which the event is raised.
        /// The event raising thread is specific to underlying platform support and may not Synchronize
        /// with calling thread. The user must take this into consideration while writing an implementation
        /// for this event handler.
        /// </remarks>
        void SubscribeDeviceUpdates(Action<CDeviceEventArg> handler);

        /// <summary>
        /// Un-Subscribes to device status notifications.
        /// </summary>
        /// <param name="handler">Event handler to be Un-hooked to the device notification.</param>
        /// <example>
        /// 
        /// public void Start()
        /// {
        ///         mDeviceManager.SubscribeDeviceUpdates(OnDeviceEventFromUEM);
        /// }
		/// 
        /// public void CleanUp()
        /// {
        ///		mDeviceManager.DeviceManager.UnSubscribeDeviceUpdates(OnDeviceEventFromUEM);
        /// }
        /// 
        ///  public void OnDeviceEventFromUEM(CDeviceEventArg arg)
        ///  {
        ///     //Source has the event details
        ///  }
        /// 
        /// </example>
        void UnsubscribeDeviceUpdates(Action<CDeviceEventArg> handler);

        /// <summary>
        /// Queries the UEM for refreshing the adapter list.
        /// Initiator can use GetAdapterList method to retrieve the adapters.
        /// </summary>
        /// <example>
        /// <code>
        ///  public void GetAvailableDevices()
        ///  {
        ///   // It is req to refresh the adapter list.
        ///   //This call in turn call updateAdapter event to UEM to go ahead and update
        ///   //the list
        ///   adapterManager.RefreshAvailableAdapters();
        ///
        ///   List<CDeviceInfo> list;
        ///   adapterManager.GetAdapterList(out list);
        ///   
        ///   // Process the device List           
        ///  }
        /// </code>
        /// </example>
        void RefreshAvailableAdapters();

        /// <summary>
        /// Gets the count of adapters of a particular media type.
        /// </summary>
        /// <param name="mediaType">Medium type to be used for the adapter</param>
        /// <param name="adapterCount">Returns the no of adapters of the given adapter type</param>
        bool GetAdapterCount(EnumMediaType mediaType, out int adapterCount);

        /// <summary>
        /// Gets the list of adapters of a particular media type.
        /// </summary>
        /// <param name="mediaType">Medium type to be used for the adapter</param>
        /// <param name="adapterList">Returns the list of adapters of the given adapter type</param>
        bool GetAdaptersByMedia(EnumMediaType mediaType, out List<CDeviceInfo> adapterList);

        /// <summary>
        /// Gets the list of all physically available adapters.
        /// </summary>
        /// <param name="adapterList">List of adapters available (ethernet, data card, etc)</param>
        /// <returns>true on success, false otherwise.</returns>
        bool GetAdapterList(out List<CDeviceInfo> adapterList);

        /// <summary>
        /// Gets the list of adapters that the sydeTixDeviceSDK currently support.
        /// </summary>
        /// <param name="adapterList">List of adapters that the sydeTixDeviceSDK currently support (ethernet, data card, etc)</param>
        /// <returns>true on success, false otherwise.</returns>
        bool GetSupportedDeviceList(out List<CDeviceInfo> adapterList);

        /// <summary>
        /// Gets the list of media that the sydeTixDeviceSDK currently supports.
        /// </summary>
        /// <param name="mediaList">List of media that the sydeTixDeviceSDK currently supports.</param>
        /// <returns>true on success, false otherwise.</returns>
        bool GetSupportedMediaList(out List<EnumMediaType> mediaList);

        /// <summary>
        /// Gets the dial up adapters list.
        /// </summary>
        /// <param name="adapterList">List of adapters available (ethernet, data card, etc)</param>
        /// <returns>true on success, false otherwise</returns>
        bool GetDialAdapterList(out List<CDialupDeviceInfo> adapterList);

        /// <summary>
        /// Gets the list of DSL adapters
        /// </summary>
        /// <param name="adapterList">Contains the list of the DSL Adapters.</param>
        /// <returns>true on successful retrieval, false otherwise.</returns>
        bool GetDSLAdapterList(out List<CDSLDeviceInfo> adapterList);

        /// <summary>
        /// Gets the list of Ethernet adapters
        /// </summary>
        /// <param name="adapterList">Contains the list of the Ethernet Adapters.</param>
        /// <returns>true on successful retrieval, false otherwise.</returns>
        bool GetEthernetAdapterList(out List<CEtherNetDeviceInfo> adapterList);

        /// <summary>
        /// Gets the list of WiFi adapters.
        /// </summary>
        /// <param name="adapterList">Contains the list of the WiFi Adapters.</param>
        /// <returns>true on successful retrieval, false otherwise.</returns>
        bool GetWifiAdapterList(out List<CWifiDeviceInfo> adapterList);

        /// <summary>
        /// Returns the currently active DSL adapter information.
        ///  </summary>
        /// <param name="activeAdapter">Currently active adapter in the list of adapters available (ethernet, data card, etc)</param>
        /// <returns>true on success, false otherwise.</returns>
        bool GetActiveDSLAdapter(out CDSLDeviceInfo activeAdapter);


        /// <summary>
        /// Returns the currently active Ethernet adapter information.
        ///  </summary>
        /// <param name="activeAdapter">Currently active adapter in the list of adapters available (ethernet, data card, etc)</param>
        /// <returns>true on success, false otherwise.</returns>
        bool GetActiveEthernetAdapter(out CEtherNetDeviceInfo activeAdapter);

        /// <summary>
        /// Returns the currently active mobile data adapter information.
        ///  </summary>
        /// <param name="activeAdapter">Currently active adapter in the list of adapters available (ethernet, data card, etc)</param>
        /// <returns>true on success, false otherwise.</returns>
        bool GetActiveMobileDataAdapter(out CMobileBroadbandDeviceInfo activeAdapter);

        /// <summary>
        /// Returns the currently active WiFi adapter information.
        ///  </summary>
        /// <param name="activeAdapter">Currently active adapter in the list of adapters available (ethernet, data card, etc)</param>
        /// <returns>true on success, false otherwise.</returns>
        bool GetActiveWiFiAdapter(out CWifiDeviceInfo activeAdapter);

        /// <summary>
        /// Sets the active device for usage by iOnline.
        /// Not currently supported in V2.0.
        /// </summary>
        /// <param name="activeAdapter">Device adapter information instance</param>
        /// <returns>true on success, false otherwise.</returns>
        bool SetActiveDSLAdapter(CDeviceInfo activeAdapter);

        /// <summary>
        /// Sets the active device for usage by iOnline.
        /// Not currently supported in V2.0.
        /// </summary>
        /// <param name="activeAdapter">Device adapter information instance</param>
        /// <returns>true on success, false otherwise.</returns>
        bool SetActiveEthernetAdapter(CDeviceInfo activeAdapter);

        /// <summary>
        /// Sets the active device for usage by iOnline.
        /// Not currently supported in V2.0.
        /// </summary>
        /// <param name="activeAdapter">Device adapter information instance</param>
        /// <returns>true on success, false otherwise.</returns>
        bool SetActiveMobileDataAdapter(CDeviceInfo activeAdapter);

        /// <summary>
        /// Sets the active device for usage by iOnline.
        /// Not currently supported in V2.0.
        /// </summary>
        /// <param name="activeAdapter">Device adapter information instance</param>
        /// <returns>true on success, false otherwise.</returns>
        bool SetActiveWiFiAdapter(CDeviceInfo activeAdapter);

        /// <summary>
        /// Returns the media status of the individual media.
        /// </summary>
        /// <param name="mediaType">Type of the media to be started.</param>
        /// <remarks>true, if the media is already initialized. Will not initiate the media.</remarks>
        /// <returns>true, on success; otherwise false.</returns>
        bool IsMediaInitialized(EnumMediaType mediaType);

        /// <summary>
        /// Brings up the specified media with devices in a round robin fashion.
        /// </summary>
        /// <param name="mediaType">Type of the media to be started.</param>
        /// <remarks>If the no media is specified, the media manager starts each media type in the order of
        /// preference set by the user, in a round robin fashion.</remarks>
        /// <returns>true, on success; otherwise false.</returns>
        // Establish network connection attempts to each device for each media type in a 
        // order of user specified in a round robin pattern. 
        // If a media type is supplied, then the connection attempts are made with the adapters 
        // in that type only.
        // If not, it tries on AgTT, DSL, Ethernet, Mobile data for contacting Server
        bool SetNextAdapter(EnumMediaType mediaType);

        /// <summary>
        /// Gets the network Statistics from the currently active adapter.
        /// </summary>        
        /// <returns>Network statistics of the currently active adapter.</returns>
        CAdapterNetworkStatisticsEventArg GetAdapterNetworkStatistics();

        /// <summary>
        ///  Subscribes to network statistics notification for the currently active device.
        /// </summary>
        /// <param name="handler">Event handler to be hooked to the Network statistics notification.</param>
        /// <remarks>
        /// This method does not guaranty the same thread context on which the event is raised.
        /// The event raising thread is specific to underlying platform support and may not Synchronize
        /// with calling thread. The user must take this into consideration while writing an implementation
        /// for this event handler.
        /// </remarks>
        void SubscribeNetworkStatisticsUpdates(Action<CNetworkStatisticsEventArg> handler);

        /// <summary>
        ///  UnSubscribes to network statistics notification for the currently active device.
        /// </summary>
        /// <param name="handler">Event handler to be unhooked from the Network statistics notification.</param>
        /// <remarks>
        /// This method does not guaranty the same thread context on which the event is raised.
        /// The event raising thread is specific to underlying platform support and may not Synchronize
        /// with calling thread. The user must take this into consideration while writing an implementation
        /// for this event handler.
        /// </remarks>
        void UnsubscribeNetworkStatisticsUpdates(Action<CNetworkStatisticsEventArg> handler);

        /// <summary>
        /// Resets the Network Statistics for the specified Adapter.
        /// </summary>
        /// <param name="adapter">Interface instance to the targetted device</param>
        void ResetAdapterNetworkStatistics(CDeviceInfo adapter);

        /// <summary>
        /// Sets the radio state of the specified device.
        /// </summary>
        /// <param name="adapter"> Device Adapter information</param>
        /// <param name="radioState">Radio state of Tranceiver</param>
        /// <returns>true if successful; false if failure in the operation</returns>
        bool SetRadioStatus(CDeviceInfo adapter, EnumRadioState radioState);

        /// <summary>
        /// Gets the radio state of the specified device.
        /// </summary>
        /// <param name="adapter">Device Adapter information</param>
        /// <param name="radioState">Radio state of Tranceiver</param>
        /// <returns>true if successful; false if failure in the operation</returns>
        bool GetRadioStatus(CDeviceInfo adapter, out EnumRadioState radioState);

        /// <summary>
        /// Eject the specified Device.
        /// </summary>
        /// <param name="adapter">Device Adapter information</param>
        /// <returns>true if successful; false if failure in the operation</returns>
        bool EjectDevice(CDeviceInfo adapter);


        /// <summary>
        /// Gets the DSL service name
        /// </summary>
        /// <param name="serviceName">Contains the service name</param>
        /// <returns>true on successful retrieval, false otherwise.</returns>
        bool GetDSLServiceName(out string serviceName);


        /// <summary>
        /// Sets the DSL service name.
        /// </summary>
        /// <param name="serviceName">DSL Service name to be set.</param>
        /// <returns>true on success, false otherwise.</returns>
        bool SetDSLServiceName(string serviceName);        
    }
}
