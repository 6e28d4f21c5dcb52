using System;
using System.Linq;
using sydeTix.EventDispatchAndSink;
using sydeTix.AdapterCommon;
using sydeTix.Constants;

namespace sydeTix.GenericMediaHandler
{
    /// <summary>  
    ///  Base for all the Media Handler Event  
    /// </summary> 
    public abstract class MediaHandlerEvent : AbstractMobilityEngineEvent
    {
       
        /// <summary>
        /// Specifies the media type for which the event is being notified.
        /// </summary>
        public EnumMediaType Media { get; private set; }

        /// <summary>
        /// The public constructor to create the Base class for the Media Handler
        /// Event Sub-class.
        /// </summary>
        /// <param name="media">EnumMediaType of the Media for which the event is being fired.
        /// One of the EnumMediaType.</param>
        public MediaHandlerEvent(EnumMediaType media) : base() 
        {
            // Set only here and privately afterwards, so a posted event always reports the media
            // it was created for.
            Media = media;
        }  
    }

    /// <summary>
    /// The MediaHandlerInitializedEvent is posted by the Medaia Handler when it has
    /// been initialiazed and its state has been changed to initialized.
    /// </summary>
    public class MediaHandlerInitializedEvent : MediaHandlerEvent
    {
        /// <summary>
        /// Constructor that creates the MediaHandlerInitializedEvent.
        /// Fired by the Media Handler when is has been initialized.
        /// </summary>
        /// <param name="media">EnumMediaType of the Media for which the event is being fired.
        /// One of the EnumMediaType.</param>
        public MediaHandlerInitializedEvent(EnumMediaType media) : base(media)
        {
            // Name is assigned in each subclass after the base constructor runs, so whatever the
            // base sets is overwritten with the concrete type name.
            this.Name = "MediaHandlerInitializedEvent";
        }
    }

    /// <summary>
    ///  The MediaHandlerUnInitializedEvent is posted by the Media Handler when 
    ///  it is about to transition from the Initialized State to the UnInitialized State.
    /// </summary>
    public class MediaHandlerUnInitializedEvent : MediaHandlerEvent
    {
        /// <summary>
        /// The constructor that creates the MediaHandlerUnInitializedEvent.
        /// Fired by the Media Handler when it is about to transition from the
        /// Initialized State to the UnInitialized State.
        /// </summary>
        /// <param name="media">EnumMediaType of the Media for which the event is being fired.
        /// One of the EnumMediaType.</param>
        public MediaHandlerUnInitializedEvent(EnumMediaType media) : base(media)
        {
            // Posted before the state change, so a listener still sees the handler in the
            // Initialized state.
            this.Name = "MediaHandlerUnInitializedEvent";
        }
    }

    /// <summary>
    /// The MediaHandlerStartedEvent Media Handler posts when it is ready to accept
    /// login requestes from the ConsoleMediaController implementation.
    /// </summary>
    public class MediaHandlerStartedEvent : MediaHandlerEvent
    {
        /// <summary>
        /// Constructor that creates the MediaHandlerStartedEvent
        /// “started” state and, therefore, is ready to accept login requests
        /// from the ConsoleMediaController.
        /// </summary>
        /// <param name="media">EnumMediaType of the Media for which the event is being fired.
        /// One of the EnumMediaType.</param>
        public MediaHandlerStartedEvent(EnumMediaType media) : base(media)
        {
            // Only after this event is the handler expected to accept login requests from the
            // ConsoleMediaController.
            this.Name = "MediaHandlerStartedEvent";
        }
    }

    /// <summary>
    /// The MediaHandlerShutdownEvent Media Handler posts when it is has stopped running
    /// in response to a call to the MediaHandler.Shutdown method.
    /// </summary>
    public class MediaHandlerShutdownEvent : MediaHandlerEvent
    {
        /// <summary>
        /// Constructor that creates the MediaHandlerShutdownEvent
        /// response to a call to the MediaHandler.Shutdown method.
        /// </summary>
        /// <param name="media">EnumMediaType of the Media for which the event is being fired.
        /// One of the EnumMediaType.</param>
        public MediaHandlerShutdownEvent(EnumMediaType media) : base(media)
        {
            // Signals that Shutdown has completed, not that it has begun.
            this.Name = "MediaHandlerShutdownEvent";
        }
    }


    /// <summary>
    /// The MediaHandlerDeviceEvent is posted by the Media Handler when a media device state changes.
    /// </summary>
    public class MediaHandlerDeviceEvent : MediaHandlerEvent
    {
        /// <summary>
        /// Property that provides the device event argument.
        /// </summary>
        public DeviceEventArg DeviceEvent { get; private set; }

        /// <summary>
        /// Constructor that creates the MediaHandlerDeviceEvent.
        /// </summary>
        /// <param name="media">EnumMediaType of the Media for which the event is being fired.
        /// One of the EnumMediaType.</param>
        /// <param name="arg">DeviceEventArg, the argument of the event that is notifying changes to a media device.</param>
        public MediaHandlerDeviceEvent(EnumMediaType media, DeviceEventArg arg) : base(media)
        {
            // The event name stays fixed for every device change; the specific change is carried
            // in DeviceEvent.
            this.Name = "MediaHandlerDeviceEvent";
            // Stored as given with no null check, so a listener must allow for a null argument.
            this.DeviceEvent = arg;
        }
    }

    /// <summary>
    /// The MediaHandlerNetworksAvailableEvent is posted by the Media Handler to convey an updated list 
    /// of available networks.
    /// </summary>
    public class MediaHandlerNetworksAvailableEvent : MediaHandlerEvent
    {
        /// <summary>
        /// The public readonly variable that holds the value of the network count. 
        /// </summary>
        public readonly Int32 NetworkCount;

        /// <summary>
        /// The constructor that creates the MediaHandlerNetworksAvailableEvent. 
        /// Fired by the Media Handler to provide an updated list of available networks.
        /// Can be fired when networks go in and out of range, when new networks are discovered,
        /// or as the result of a network refresh request from the engine.
        /// </summary>
        /// <param name="media">EnumMediaType of the Media for which the event is being fired.
        /// One of the EnumMediaType.</param>
        /// <param name="networkCount">Int32, the number of networks available.</param>
        public MediaHandlerNetworksAvailableEvent(EnumMediaType media, Int32 networkCount) : base(media)
        {
            // The event carries only a count, not the networks themselves; a listener that needs
            // the list must obtain it separately.
            this.Name = "MediaHandlerNetworksAvailableEvent";
            // Taken as passed with no range check; zero is a valid report meaning no networks are
            // in range.
            this.NetworkCount = networkCount;
        }
    }
     
    /// <summary>
    /// The MediaHandlerNotifications class defines the delegate method that the engine
    /// can register with the media handler for adapter/device characterization requests.
    /// </summary>
    public class MediaHandlerNotifications
    {
        /// <summary>
        /// Delegate for recieving the asynchronous result of adapter/device characterization
        /// request.
        /// </summary>
        /// <param name="deviceInfo">DeviceCharacterizationInfo</param>
        public delegate void DeviceCharacterizedDelegate(DeviceCharacterizationInfo deviceInfo);
    }
    
}
