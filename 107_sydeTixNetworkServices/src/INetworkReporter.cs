/*
 * Contract for listing known networks, finding one by name and media type, re-probing a network,
 * and fetching reportable networks as a ConnectivityEventArg.
 */
using System.Collections.Generic;
using sydeTix.EngineDefinitions;
using sydeTix.Constants;

namespace sydeTix.NetworkServices
{
    public interface INetworkReporter
    {
        List<OpenMobileNetwork> GetAllNetworks();
        OpenMobileNetwork GetNetwork(string networkName, EnumMediaType mediaType);
        void ReprobeNetwork(OpenMobileNetwork omn);
        void GetReportableNetworks(out ConnectivityEventArg conEvt);
    }
}
