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
		/// Id of the adapter the event is about
		public AdapterId AdapterGUID { get; set; }

		public string AdapterName { get; set; }

		public AbstractAdapterEvent (string name, AdapterId adapterId, string adapterName)
		{
			// Stored as given, with no null check.
			Name = name;
			AdapterGUID = adapterId;
			AdapterName = adapterName;
		}

	}
}
