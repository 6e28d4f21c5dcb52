/*
 * Read-only byte counters and a speed value for one network adapter, tied to its parent AdapterId.
 */
using sydeTix.BasicStructs;

namespace sydeTix.EngineDefinitions
{
    public interface IAdapterStatistics
    {
        long BytesSent { get; }
        long BytesReceived { get; }
        long Speed { get; }


        AdapterId ParentID { get; }
    }
}
