using sydeTix.BasicStructs;
using sydeTix.Constants;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.AdapterCommon.Events
{
	/// <summary>
	/// <see cref="AbstractAdapterEvent"/> sets the event name, AdapterGUID and AdapterName
	/// of an <see cref="AbstractMobilityEngineEvent"/>
	/// </summary>
	public abstract class AbstractAdapterEvent : AbstractMobilityEngineEvent
	{
		public AbstractAdapterEvent (string name, AdapterId adapterId, string adapterName)
		{
			// Stored as given, with no null check; these properties are inherited from
			// AbstractMobilityEngineEvent.
			Name = name;
			AdapterGUID = adapterId;
			AdapterName = adapterName;
		}

	}
}
