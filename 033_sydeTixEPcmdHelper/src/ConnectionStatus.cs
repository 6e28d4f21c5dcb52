/*
 * Holds the network connection state that is read from and written back to the "connectionStatus"
 * bus variable as XML. It has one group per media type: WiFi, Ethernet, mobile broadband, DSL and
 * dial-up. Each group keeps its adapters in an ArrayList, and XmlSerializer maps each group to the
 * element named in its attribute. The two private helpers gather adapters by media type and look
 * one up by ID.
 */
using sydeTix.Constants;
using System;
using System.Collections;
using System.Xml.Serialization;

namespace sydeTix.EPcmdHelper
{
    [Serializable]
    public class ConnectionStatus
    {
        [XmlElement("WiFi")]
        public WiFi WiFi { get; set; }

        [XmlElement("Ethernet")]
        public Ethernet Ethernet { get; set; }

        [XmlElement("MobileBroadband")]
        public MobileBroadband MobileBroadband { get; set; }

        [XmlElement("DSL")]
        public DSL DSL { get; set; }

        [XmlElement("Dial")]
        public Dial Dial { get; set; }

        #region Constructor
        /// <summary>
        /// Every group starts with its own empty adapter list, so a fresh instance serializes to an
        /// empty status and callers can add to any list at once.
        /// </summary>
        public ConnectionStatus()
        {
            WiFi = new WiFi();
            Ethernet = new Ethernet();
            MobileBroadband = new MobileBroadband();
            DSL = new DSL();
            Dial = new Dial();
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Undefined (no media given) joins all the lists. AddRange throws if any list is null.
        /// </summary>
        private ArrayList GetAdapters(EnumMediaType mediaType)
        {
            var list = new ArrayList();

            // An EnumMediaType value with no case here returns an empty list.
            switch (mediaType)
            {
                case EnumMediaType.Undefined:
                    list.AddRange(WiFi.WiFiAdapters);
                    list.AddRange(Ethernet.EnetAdapters);
                    list.AddRange(MobileBroadband.MBAdapters);
                    list.AddRange(DSL.DSLAdapters);
                    list.AddRange(Dial.DialAdapters);
                    break;

                case EnumMediaType.WiFi:
                    list.AddRange(WiFi.WiFiAdapters);
                    break;

                case EnumMediaType.Ethernet:
                    list.AddRange(Ethernet.EnetAdapters);
                    break;

                case EnumMediaType.MobileData:
                    list.AddRange(MobileBroadband.MBAdapters);
                    break;

                case EnumMediaType.DSL:
                    list.AddRange(DSL.DSLAdapters);
                    break;

                case EnumMediaType.Dial:
                    list.AddRange(Dial.DialAdapters);
                    break;
            }

            return list;
        }

        /// <summary>
        /// Compares IDs exactly, with case, and does not stop at a match, so with duplicate IDs the
        /// last one in the list is returned. Returns null when the list is null or nothing matches.
        /// </summary>
        private EpAdapter GetAdapter(ArrayList adapters, string adapterId)
        {
            EpAdapter adapter = null;

            if (adapters != null)
            {
                foreach (EpAdapter ad in adapters)
                {
                    if (ad.ID == adapterId)
                    {
                        adapter = ad;
                    }
                }
            }

            return adapter;
        }
        #endregion
    }
}
