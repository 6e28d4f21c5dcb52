/*
 * Defines the handler signature the workflow registers to receive file download events.
 */
using sydeTix.EventDispatchAndSink;

namespace sydeTix.PBUpdateAgent.Plugin
{
	public delegate void FileDownloadedEventDelegate(FileDownloadedEvent evt);
}
