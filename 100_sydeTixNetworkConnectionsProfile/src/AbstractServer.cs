using System.Xml.Serialization;
using System.Collections;
using System.Net.NetworkInformation;
using System;
/**
 * Server XML entry for Native HTTP/FTP tests. e.g :
 * <server hostname="server.contoso.com">
 *      <URLs>
 *			<URL direction="both">http://server.contoso.com:8080/speedTest</URL>
 *		</URLs>
 *      <Files>
 *          <AutoTest>
 *              <InitialTest maxdownloadtime="15" maxuploadtime="15" unit="Seconds">bigfile_1.1</InitialTest>
 *              <FinalTest>marginfile_2.5</FinalTest>
 *          </AutoTest>
 *          <ManualTest>
 *              <InitialTest maxdownloadtime="15" unit="Seconds">bigfile_20.0</InitialTest>
 *              <FinalTest>marginfile_1.1</FinalTest>
 *          </ManualTest>
 *      </Files>
 *  </server>
 */
namespace sydeTix.NetworkConnectionsProfiler
{
    /// <summary>
    /// Base for servers read from XML, with the hostname, URL list and a single ping used for
    /// latency.
    /// </summary>
    public abstract class AbstractServer
    {
        /**
         * Read from this property, not the backing field;
         * for backwards compatibility,
         * if the backing field is not set we will try to infer hostname from URL property(if available)
         */
        [XmlAttribute("HostName")]
        public string Hostname 
        {
            // Falls back to the host of the download URL when no hostname attribute was set, and
            // never returns null.
            get
            {
                string retVal = _hostname;
                if (string.IsNullOrEmpty(retVal)) //for backwards compatibility
                {
                    string tmpDownload, tmpUpload;
                    GetURLs(out tmpDownload, out tmpUpload);
                    if (!string.IsNullOrEmpty(tmpDownload))
                    {
                        retVal = Utils.GetHostName(tmpDownload);
                    }
                }
                return retVal ?? string.Empty;
            }
            set
            {
                _hostname = value;
            }
        }
        private string _hostname;

        [XmlArray("URLs")]
        [XmlArrayItem("URL", typeof(URL))]
        public ArrayList URLList { get; set; }

        /// <summary>
        /// Pings the host once with a 5000 ms timeout; on failure or an empty hostname it returns
        /// false and leaves responseTime at long.MaxValue.
        /// </summary>
        public bool GetResponseTime(out long responseTime)
        {
            bool success = false;
            responseTime = long.MaxValue;
            if (!string.IsNullOrEmpty(Hostname))
            {
                // The protocol prefix is removed because Ping needs a bare host name or address.
                string host = Utils.RemoveProtocol(Hostname);
                int timeOut = 5000;
                Ping pinger = new Ping();
                try
                {
                    PingReply rep = pinger.Send(host, timeOut);
                    if (rep.Status == IPStatus.Success)
                    {
                        responseTime = rep.RoundtripTime;
                        success = true;
                    }
                }
                catch (PingException)
                {
                    success = false;
                }
            }
            return success;
        }


        /// <summary>
        /// Helper method to Extract download, upload URLs from XML
        /// </summary>
        public void GetURLs(out string downloadURL, out string uploadURL)
        {
            uploadURL = string.Empty;
            downloadURL = string.Empty;
            if (URLList != null && URLList.Count > 0)
            {
                foreach (URL url in URLList)
                {
                    if (!string.IsNullOrEmpty(url.Direction) && !string.IsNullOrEmpty(url.Value))
                    {
                        // ToLower makes the direction match case-insensitive, so "Both" and "BOTH"
                        // are accepted.
                        switch (url.Direction.ToLower()) {
                            case "both":
                                uploadURL = url.Value;
                                downloadURL = url.Value;
                                break;
                            case "upload":
                                uploadURL = url.Value;
                                break;
                            case "download":
                                downloadURL = url.Value;
                                break;
                        }
                        
                    }
                }
            }
        }
    }
}
