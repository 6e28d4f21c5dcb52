using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.AdapterCommon;
using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.NetworkStructs;

namespace sydeTix.GenericMediaHandler
{
    /// <summary>
    ///  Defines the IAbstractMediaHandler interface.
    /// </summary> 
    public interface IAbstractMediaHandler : IDisposable
    {
        /// <summary>
        /// Returns false on failure; StartUp is expected to follow only a successful Initialize.
        /// </summary>
        bool Initialize();

        /// <summary>
        /// The flag tells the handler whether the whole service is stopping or only this handler.
        /// </summary>
        void UnInitialize(bool isStoppingService);

        bool StartUp();

        void Shutdown();

        EnumMediaHandlerState GetMediaHandlerState();

        MediaHandlerStatus GetMediaHandlerStatus();

        void RefreshAdapterList();

        /// <summary>
        /// The list is delivered through the out parameter; the return value reports success.
        /// </summary>
        bool GetAllAdapters(out List<GenericAdapter> msAdapterList);

        bool GetAdapterByID(AdapterId adapterId, out GenericAdapter msAdapter);
               
        /// <summary>
        /// Selects which adapter GetPreferredAdapter returns from now on; false when the id cannot
        /// be applied.
        /// </summary>
        bool SetPreferredAdapter(AdapterId adapterId);

        bool GetPreferredAdapter(out GenericAdapter msAdapter);
                       
        void DoPostLogonUpdate();

        /// <summary>
        /// Moves the selection to another adapter; false when no other adapter can be chosen.
        /// </summary>
        bool SetNextAdapter();

        /// <summary>
        /// The same delegate passed here must be passed to UnRegisterLinkChangeNotification to stop
        /// notifications.
        /// </summary>
        void RegisterLinkchangeNotification(LinkChangeNotificationDelegate linkChangeEvent);
        void UnRegisterLinkChangeNotification(LinkChangeNotificationDelegate linkChangeEvent);

        /// <summary>
        /// Write-only, so link state is pushed in by the caller and the handler never reports it
        /// through this property.
        /// </summary>
        bool IsAnyMediaLinked { set; }

    }


    /// <summary>
    /// Defines the MediaHandlerStatus type.
    /// </summary>
    public enum MediaHandlerStatus
    {
        /// <summary>
        ///  Service is shutdown.
        /// </summary>
        ServiceShutdown = 0,

        /// <summary>
        ///  Service is shutingdown.
        /// </summary>
        ServiceShutingdown = 1,

        /// <summary>
        ///  Service is starting.
        /// </summary>
        ServiceStarting = 2,

        /// <summary>
        ///  Service is running.
        /// </summary>
        ServiceRunning = 3,
    }


    /// <summary>
    /// Defines the Adapter Manager interface.
    /// </summary>
    public interface IAbstractAdapterManager
    {
        bool Initialize();
        void UnInitialize(bool isStoppingService);
        bool StartUp();
        void Shutdown();

        /// <summary>
        /// Returns the list directly, unlike the handler interface, which uses an out parameter and
        /// a bool.
        /// </summary>
        List<GenericAdapter> GetAllAdapters();
        bool GetAdapterByID(AdapterId adapterId, out GenericAdapter msAdapter);

        bool GetPreferredAdapter(out GenericAdapter msAdapter);
        bool SetPreferredAdapter(AdapterId adapterId);
        bool SetNextAdapter();
        

        /// <summary>
        /// The enumerator and selector are reached through the manager, which owns device listing
        /// and selection.
        /// </summary>
        IAbstractDeviceEnumerator GetDeviceEnumerator();
        IAbstractDeviceSelector GetDeviceSelector();

        void RegisterLinkchangeNotification(LinkChangeNotificationDelegate linkChangeEvent);
        void UnRegisterLinkChangeNotification(LinkChangeNotificationDelegate linkChangeEvent);

        void DoPostLogonUpdate();

        bool IsAnyMediaLinked { set; }
    }

    /// <summary>
    /// Defines the IAbstractDeviceEnumerator interface, it is used to get the Device List
    /// information from the device adapter types. It is implemented by each media system type.
    /// </summary>
    public interface IAbstractDeviceEnumerator
    {
        List<GenericDeviceInfo> GetDevices();
    }

    /// <summary>
    ///  Defines the IAbstractDeviceSelector interface it is called by the
    ///  IAbstractAdapterManager type to select the device adapter.
    ///  An interface that selects the media adapter to work with based on
    ///  preference setting or automated selection.
    /// </summary>
    public interface IAbstractDeviceSelector
    {
        /// <summary>
        /// Picks one adapter from the list when no preference decides the choice.
        /// </summary>
        GenericAdapter AutoSelectDevice(List<GenericAdapter> listAdapters);

        bool SetPreferredDevice(AdapterId adapterId);

        AdapterId GetPreferredDevice();
    }

    /// <summary>
    /// Defines the IAbstractNetworkCollector interface.
    /// Implemented by the Media Handlers to collect network(s) for the specified media types
    /// </summary>
    public interface IAbstractNetworkCollector
    {
        /// <summary>
        /// Fills the supplied list in place rather than returning a new one.
        /// </summary>
        void CollectNetworks(NetworkList networkList);

        /// <summary>
        /// Returns the filtered result; callers should use the returned list rather than assume the
        /// argument was changed.
        /// </summary>
        NetworkList FilterNetworks(NetworkList networkList);
    }

    /// <summary>
    /// This interface can be implemented in the Media Handler layer. This offers the Media Handler to
    /// defer the characterization of different networks to a third party.
    /// </summary>
    public interface IAbstractNetworkCharacterizer
    {
        /// <summary>
        /// Works on the given list; results are not returned from this call.
        /// </summary>
        void PerformCharacterization(NetworkList networks);
    }
}
