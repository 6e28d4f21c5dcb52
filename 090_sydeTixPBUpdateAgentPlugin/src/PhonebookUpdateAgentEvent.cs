/*
 * Defines this plugin's engine events: a download notice built from a name, which the workflow
 * reads as a comma-separated file list, and a signal raised once updates finish.
 */
using sydeTix.EventDispatchAndSink;

namespace sydeTix.PBUpdateAgent.Plugin
{
  public class PhonebookUpdateAgentEvent : AbstractMobilityEngineEvent
  {
    public PhonebookUpdateAgentEvent()
      : base()
    {
    }
  }

	public class FileDownloadedEvent : PhonebookUpdateAgentEvent
	{
		public FileDownloadedEvent(string name):base()
		{
			this.Name = name;
		}
	}

	public class PBUpdatesCompletedEvent : PhonebookUpdateAgentEvent
	{
		public PBUpdatesCompletedEvent():base()
		{ }
	}

	public enum EnumFileOperationStatus { Success, Failure }
	public enum EnumFileOperationType { Copy, Delete }
}
