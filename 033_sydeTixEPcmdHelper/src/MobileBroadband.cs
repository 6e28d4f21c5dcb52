/*
 * Keeps the mobile broadband adapters in an ArrayList that XML serialization writes as "MBAdapter"
 * elements of type EpMBAdapter, and reports whether any of them is connected. The constructor
 * starts with an empty list so that a new object answers false rather than failing on null.
 */
using System;
using System.Collections;
using System.Xml.Serialization;


namespace sydeTix.EPcmdHelper
{
    [Serializable]
    public class MobileBroadband
    {
        /// <summary>
        /// Collections of MB Adapters
        /// </summary>
        [XmlArrayItem("MBAdapter", typeof(EpMBAdapter))]
        public ArrayList MBAdapters { get; set; }

        public MobileBroadband()
        {
            MBAdapters = new ArrayList();
        }

        /// <summary>
        /// Check if any connection is Connected
        /// </summary>
        /// <returns></returns>
        public bool IsAnyConnected()
        {
            if (MBAdapters.Count > 0)
            {
                foreach (var adapter in MBAdapters)
                {
                    // Stops at the first exact, case-sensitive "Connected" match. A null status is
                    // simply unequal here, while a list item that is not an EpAdapter throws on
                    // the cast.
                    if (((EpAdapter)adapter).ConnectionStatus == "Connected")
                    {
                        return true;
                    }
                }
            }
            else
                return false;

            // Reached when the list is non-empty and no status matched.
            return false;
        }

    }
}
