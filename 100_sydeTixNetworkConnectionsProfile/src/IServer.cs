/*
 * Contract for a speed-test server: InitTest returns an opaque handle, and the caller passes that
 * handle to the other three methods.
 */
using System.Net;
using sydeTix.Constants;
namespace sydeTix.NetworkConnectionsProfiler
{
    public interface IServer
    {
        object InitTest(IPAddress connectedIP,bool isManualTest);
        void PerformTest(object testData);
        void CancelTest(object testData);
        EnumConnectionQualityTestStatus GetConnectionQuality(object testData, out long latency, out long downloadSpeed, out long uploadSpeed);
    }
}
