/*
 * Holds the WiFi adapter list for ConnectionStatus, with checks for a connected adapter and for
 * one marked as not inherited.
 */
using sydeTix.Constants;
using System;
using System.Collections;
using System.Xml.Serialization;

namespace sydeTix.EPcmdHelper
{
    [Serializable]
    public class WiFi
    {
        /// <summary>
        /// Each list item is serialized as a WiFiAdapter element and read back as EpWiFiAdapter, so
        /// the casts elsewhere hold for deserialized data.
        /// </summary>
        [XmlArrayItem("WiFiAdapter", typeof(EpWiFiAdapter))]
        public ArrayList WiFiAdapters { get; set; }

        #region Constructor
        public WiFi()
        {
            WiFiAdapters = new ArrayList();
        }
        #endregion

        /// <summary>
        /// A null or empty list gives false. Status text must equal "Connected" exactly.
        /// </summary>
        public bool IsAnyConnected()
        {
            if (WiFiAdapters != null && WiFiAdapters.Count > 0)
            {
                foreach (EpAdapter a in WiFiAdapters)
                {
                    if (a.ConnectionStatus == "Connected")
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Needs some adapter connected, and then any adapter, not necessarily that one, with
        /// Inherited equal to "false" ignoring case. For example, A connected with "true" plus B
        /// disconnected with "false" gives true. A null Inherited never counts.
        /// </summary>
        public bool IsAnyNotInherited()
        {
            if (IsAnyConnected() && WiFiAdapters != null && WiFiAdapters.Count > 0)
            {
                foreach (EpWiFiAdapter wifiAdapter in WiFiAdapters)
                {
                    if (wifiAdapter != null && string.Equals(wifiAdapter.Inherited, "false", StringComparison.OrdinalIgnoreCase))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
