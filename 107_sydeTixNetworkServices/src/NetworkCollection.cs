/*
 * Decides whether a freshly received list of networks differs from the stored ones of a given
 * media type, and makes score-ordered copies of the stored list. The collection itself is the
 * stored state. IsDifferent first compares counts, and only when they match does it search for
 * each stored network in the new list, using the chosen comparator. GetCopy clones every item and
 * sorts the copy by score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using sydeTix.EngineDefinitions;
using sydeTix.Constants;

namespace sydeTix.NetworkServices
{
    public class NetworkCollection:List<OpenMobileNetwork>
    {
        /// <summary>
        /// Provide the networklist sent by REST and the comparision level.
        /// This will return true if networklist has new or updated connections
        /// </summary>
        /// <param name="comparator"></param>
        /// <param name="newNetworks"></param>
        public bool IsDifferent( NetworkComparer comparator, List<OpenMobileNetwork> newNetworks, EnumMediaType mediaType)
        {
            // Starts true so that any count mismatch, including an empty list against a non-empty
            // one, reports a difference without comparing items.
            bool returnValue = true;
            if (newNetworks == null)
                newNetworks = new List<OpenMobileNetwork>();

            // Only the stored side is filtered by media type; newNetworks is counted and searched
            // as given, e.g. 2 stored networks of this type against 2 new ones of any type go on
            // to item comparison.
            List<OpenMobileNetwork> existingNetworkList = this.FindAll(om => om.MediaType == mediaType);
            if (newNetworks.Count == existingNetworkList.Count)
            {
                returnValue = false;
                switch (comparator)
                {
                    case NetworkComparer.NetworkName:
                        // Each stored network must find a new one with an equal name; the check
                        // runs one way only, so repeated names in the new list can still all
                        // match.
                        for (int nw = 0; nw < existingNetworkList.Count; nw++)
                        {
                            OpenMobileNetwork existingNtwk = existingNetworkList[nw];
                            OpenMobileNetwork matchingNetwork = newNetworks.Find(
                                                delegate(OpenMobileNetwork newNtwk)
                                                {
                                                    return (newNtwk.NetworkName == existingNtwk.NetworkName); 
                                                });

                            if (null == matchingNetwork)
                            {
                                returnValue = true;
                                // This break leaves the for loop at the first unmatched network;
                                // the break after the loop then ends the switch.
                                break;
                            }

                        }
                        break;
                    case NetworkComparer.DirAuthFormat:
                        for (int nw = 0; nw < existingNetworkList.Count; nw++)
                        {
                            OpenMobileNetwork existingNtwk = existingNetworkList[nw];
                            OpenMobileNetwork matchingNetwork = newNetworks.Find(
                                                delegate(OpenMobileNetwork newNtwk)
                                                {
                                                    // Null and empty formats count as equal to each
                                                    // other.
                                                    if (string.IsNullOrEmpty(newNtwk.DirAuthFormat))
                                                        return string.IsNullOrEmpty(existingNtwk.DirAuthFormat);
                                                    return (newNtwk.DirAuthFormat == existingNtwk.DirAuthFormat);
                                                });

                            if (null == matchingNetwork)
                            {
                                returnValue = true;
                                break;
                            }

                        }
                        break;
                    // Name-and-signal comparison does no checking, so equal counts alone report the lists as
                    // the same.
                    case NetworkComparer.NetworkNameSignalStrength:
                        break;

                    // Any other comparator with equal counts reports no difference.
                    default:
                        break;
                }
            }

            return returnValue;
        }

        public NetworkCollection GetCopy()
        {
            NetworkCollection sortedList = new NetworkCollection();
            // The copy holds the results of Clone rather than this collection's own item
            // references.
            for (int index = 0; index < this.Count; index++)
            {
                OpenMobileNetwork omobnetwork = this[index];
                sortedList.Add( (OpenMobileNetwork) omobnetwork.Clone());
            }
            sortedList.Sort(SortNetworks);
            return sortedList;
        }

        private int SortNetworks(OpenMobileNetwork x, OpenMobileNetwork y)
        {
            // Comparing y to x gives descending order, highest GrandTotalScore first; List.Sort is
            // not stable, so networks with equal scores may come out in any order.
            return y.GrandTotalScore.CompareTo(x.GrandTotalScore);
        }
    }

}
