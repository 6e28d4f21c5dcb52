using sydeTix.AdapterCommon;
using sydeTix.AdapterCommon.Events;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.MobilityServiceMediaManager
{
	#region MS Media Manager Event Class Hierarchy

	/// <summary>
	/// Base class for MS Media Manager Events
	/// </summary>
	public abstract class MSMediaManagerEvent : AbstractMobilityEngineEvent
	{
        /// <summary>
        /// The private setter fixes the media type at construction, so an event cannot be
        /// retargeted to another media after it is dispatched.
        /// </summary>
        public EnumMediaType Media { get; private set; }

        public MSMediaManagerEvent(EnumMediaType media)
		{
            this.Media = media;
		}
	}

	/// <summary>
	/// Media handler initialized
	/// </summary>
	public class MSMediaHandlerInitializedEvent : MSMediaManagerEvent
	{
		public MSMediaHandlerInitializedEvent( EnumMediaType media )
            :base(media)
		{
			// Every concrete event sets Name to its own class name, so handlers that dispatch on
			// the name string must change along with any rename.
			Name = "MSMediaHandlerInitializedEvent";
		}
	}

	/// <summary>
	/// Media handler is Stopped
	/// </summary>
	public class MSMediaHandlerUnInitializedEvent : MSMediaManagerEvent
	{
		public MSMediaHandlerUnInitializedEvent( EnumMediaType media )
            :base(media)
		{
			Name = "MSMediaHandlerUnInitializedEvent";
		}
	}

	/// <summary>
	/// Media handler is Started
	/// 
	/// Service impl's will use this event to know when to start the connection operation.
	/// </summary>
	public class MSMediaHandlerStartedEvent : MSMediaManagerEvent
	{
		public MSMediaHandlerStartedEvent( EnumMediaType media )
            :base(media)
		{
			Name = "MSMediaHandlerStartedEvent";
		}
	}

	/// <summary>
    /// Event to notify a media is completely shut down
	/// </summary>
	public class MSMediaHandlerShutdownEvent : MSMediaManagerEvent
	{
		public MSMediaHandlerShutdownEvent( EnumMediaType media ) : base( media )
		{
			Name = "MSMediaHandlerShutdownEvent";
		}
	}

	/// <summary>
	/// Event received on a device notification via media handler and media manager is delegating it 
	/// to service impl's for taking a call
	/// </summary>
	public class MSMediaHandlerDeviceEvent : MSMediaManagerEvent
	{
        public DeviceEventArg DeviceEvent { get; private set; }

        public MSMediaHandlerDeviceEvent(EnumMediaType media, DeviceEventArg arg)
            : base (media) 
		{
            this.Name = "MSMediaHandlerDeviceEvent";
            this.DeviceEvent = arg;
		}
	}

    /// <summary>
    /// Carries how many networks the handler reported for this media type.
    /// </summary>
    public class MSMediaHandlerNetworksAvailableEvent : MSMediaManagerEvent
    {
        public readonly int NetworkCount;

        public MSMediaHandlerNetworksAvailableEvent( EnumMediaType media, int networkCount)
            : base(media)
        {
            this.Name = "MSMediaHandlerNetworksAvailableEvent";
            NetworkCount = networkCount;
        }
    }
	#endregion

}
