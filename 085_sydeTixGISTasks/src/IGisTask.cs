/*
 * Declares what a task exposes to other code: a sink for posted events, plus its network name,
 * user agent and network interface.
 */
using System.Net.NetworkInformation;
using sydeTix.EventDispatchAndSink;

namespace sydeTix.GISTasks
{
    public interface IGisTask
    {
        void PostEvent(IMobilityEngineEvent evt);

        string NetworkName { get; }
        string UserAgent { get; }
        NetworkInterface NetInterface { get; }
    }
}
