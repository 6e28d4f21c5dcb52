using System.Xml.Serialization;
using System.Collections;
/**
 * Server in SpeedTest XML File
 * <providers>
 *      <OOKLA>
 *          <servers>
 *              <server hostname="ookla.com" />
 *          </servers>
 *      </OOKLA>
 * </providers>
 */

namespace sydeTix.NetworkConnectionsProfiler
{
    public class OOKLAProvider : IProvider
    {
        [XmlArray("Servers")]
        [XmlArrayItem("Server",typeof(OOKLAServer))]
        public ArrayList ServerList { get; set; }

        /// <summary>
        /// Returns the first configured server without measuring any of them; null when the list is
        /// missing or empty.
        /// </summary>
        public IServer GetBestServer()
        {
            if (ServerList != null && ServerList.Count > 0)
            {
                return (IServer)ServerList[0];
            }
            return null;
        }
    }
}
