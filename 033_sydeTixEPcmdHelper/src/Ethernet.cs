/*
 * Holds the Ethernet adapter list for ConnectionStatus and reports whether any adapter in it is
 * connected.
 */
using sydeTix.Constants;
using System;
using System.Collections;
using System.Xml.Serialization;

namespace sydeTix.EPcmdHelper
{
    [Serializable]
    public class Ethernet
    {
        /// <summary>
        /// Each list item is serialized as an EnetAdapter element and read back as EpEnetAdapter.
        /// </summary>
        [XmlArrayItem("EnetAdapter", typeof(EpEnetAdapter))]
        public ArrayList EnetAdapters { get; set; }

        public Ethernet()
        {
            EnetAdapters = new ArrayList();
        }

        /// <summary>
        /// A connection requires the exact, case-sensitive text "Connected". This method does not
        /// check the list for null.
        /// </summary>
        public bool IsAnyConnected()
        {
            if (EnetAdapters.Count > 0)
            {
                foreach (EpAdapter ad in EnetAdapters)
                {
                    if (ad.ConnectionStatus == "Connected")
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
