/*
 * Describes a speed-test provider: its download and upload servers, its automatic and manual test
 * files, and a factory that builds test modules.
 */
using System.Collections.Generic;
using System.Net;

namespace sydeTix.NetworkConnectionsProfiler
{
    public interface IProvider
    {
        List<SpeedTestServer> DownloadServers { get; }

        List<SpeedTestServer> UploadServers { get;  }

        TestFile AutoTestFiles { get;  }

        TestFile ManualTestFiles { get; }

        AbstractTestModule CreateTestModule(TestFile testFile, object synchronizationData, IPAddress connectedIP);
    }
}
