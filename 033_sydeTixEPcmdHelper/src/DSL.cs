/*
 * Keeps the DSL adapters in an ArrayList that XML serialization writes as "DSLAdapter" elements of
 * type EpDSLAdapter, and reports whether any of them shows a connected status. The constructor
 * sets the list to an empty ArrayList so that IsAnyConnected can read Count on a new object
 * without a null check.
 */
using System;
using System.Collections;
using System.Xml.Serialization;


namespace sydeTix.EPcmdHelper
{
    [Serializable]
    public class DSL
    {
        /// <summary>
        /// Collections of DSl Adapters
        /// </summary>
        [XmlArrayItem("DSLAdapter", typeof(EpDSLAdapter))]
        public ArrayList DSLAdapters { get; set; }

        public DSL()
        {
            DSLAdapters = new ArrayList();
        }

        /// <summary>
        /// Check if any connection is Connected
        /// </summary>
        /// <returns></returns>
        public bool IsAnyConnected()
        {
            if (DSLAdapters.Count > 0)
            {
                foreach (var adapter in DSLAdapters)
                {
                    // Each item is cast to EpAdapter, so an item of any other type throws
                    // InvalidCastException. The match is exact and case-sensitive, so "connected"
                    // or a null status counts as not connected.
                    if (((EpAdapter)adapter).ConnectionStatus == "Connected")
                    {
                        return true;
                    }
                }
            }
            else
                return false;

            // Reached only when the list has items but none matched.
            return false;
        }

    }
}
