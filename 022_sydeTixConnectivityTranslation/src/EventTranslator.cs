/*
 * Turns engine-side connectivity and connection-quality event arguments into their client-facing
 * counterparts. The connectivity path copies the active networks, time stamp and ID directly, and
 * passes each available network through Translate2ClientContract. For each unique network ID it
 * keeps only the first network seen and logs the later ones. The connection-quality path copies
 * its fields into a new client object and returns null for a null argument.
 */
using System.Collections.Generic;
using sydeTix.ClientDefinitions;
using sydeTix.EngineDefinitions;
using sydeTix.EventDispatchAndSink;
using sydeTix.Logger;
using sydeTix.TranslationBase;

namespace sydeTix.ConnectivityTranslation
{
    public class EventTranslator : IEventTranslator
    {
        /// <summary>
        /// Log instance used only to report networks dropped as duplicates during conversion.
        /// </summary>
        private readonly IAppLog _log = new AppLog("EvtTrans: ", true);

        public CConnectivityEventArg Convert(ConnectivityEventArg src)
        {
            return new CConnectivityEventArg(
                src.ActiveNetworks,
                Convert(src.AvailableNetworks),
                src.TimeStamp,
                src.ID);
        }

        private List<CNetwork> Convert(IEnumerable<OpenMobileNetwork> src)
        {
            List<CNetwork> networkList = new List<CNetwork>();

            foreach (OpenMobileNetwork network in src)
            {
                CNetwork networkToAdd = Translate2ClientContract.Convert(network);
                // A later network with an ID already in the list is logged and skipped, so the
                // first occurrence wins; for input A, B, A2 where A2 shares A's ID, the result is
                // [A, B] and one log line.
                var searchResult = networkList.Find((o => o.UniqueNetworkId == networkToAdd.UniqueNetworkId));
                if (searchResult != null)
                    _log.Info("Duplicate Network : {0}", networkToAdd.FullToString());
                else
                    networkList.Add(networkToAdd);
            }
            return networkList;
        }

        public CConnectionQualityEventArg Convert(ConnectionQualityEventArg src)
        {
            CConnectionQualityEventArg dst = null;
            // A null argument yields a null result rather than an empty event object, so callers
            // must check the return value.
            if (src != null)
            {
                dst = new CConnectionQualityEventArg(
                    src.ID,
                    src.TimeStamp,
                    src.TestStatus,
                    src.DownloadDataRate,
                    src.UploadDataRate,
                    src.Latency,
                    src.PacketLoss,
                    src.ConnectionQuality,
                    src.Email,
                    src.WebBrowsing,
                    src.Voice,
                    src.Video);
            }
            return dst;
        }
    }
}
