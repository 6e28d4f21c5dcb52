using System.Collections.Generic;
using System.Runtime.Serialization;

namespace sydeTix.UpdateAgent.Plugin.BrownList
{
    /// <summary>
    /// The brown-list server's answer (JSON): one entry per region list to download.
    /// </summary>
    [DataContract]
    public class Regions
    {
        [DataMember]
        public List<Region> RegionsList { get; set; }
    }

    [DataContract]
    public class Region
    {
        [DataMember]
        public string RegionId { get; set; }

        [DataMember]
        public string MD5Sum { get; set; }

        [DataMember]
        public string DownloadSize { get; set; }

        [DataMember]
        public string DownloadURL { get; set; }

        /// <summary>"sql/db", "sql/text" or another content type.</summary>
        [DataMember]
        public string ContentType { get; set; }
    }
}
