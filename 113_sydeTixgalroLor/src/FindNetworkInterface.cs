/*
 * Finds a network interface on the local machine by matching an adapter identifier or a formatted
 * MAC address against the system's interface list, and lists the interfaces that are up. Each
 * lookup enumerates NetworkInterface.GetAllNetworkInterfaces again, and if that throws it logs the
 * error and returns whatever it has so far. The AdapterId constructor and FindByMAC both store
 * their match in the field behind NI, so NI holds the result of whichever ran last.
 */
using System;
using System.Net.NetworkInformation;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.BasicStructs;
using System.Collections.Generic;

namespace sydeTix.galroLor
{
    public class FindNetworkInterface
    {
        readonly IAppLog _log = new AppLog("", true);

        NetworkInterface _ni;
        /// <summary>
        /// Stays null after the parameterless constructor or when a lookup finds no match, and a
        /// later failed FindByMAC replaces an earlier match with null.
        /// </summary>
        public NetworkInterface NI
        {
            get { return _ni; }
        }

        public FindNetworkInterface()
        { }

        public FindNetworkInterface(AdapterId guid)
        {
            _log.Info("GUID = {0}", guid);
            _ni = FindMyNetworkInterface(guid);
        }

        public void FindByMAC(string macAddress, string separator)
        {
            _ni = this.InternalFindByMAC(macAddress, separator);
        }

        /// <summary>
        /// Builds a new array on every call, and if enumeration throws it logs the error and
        /// returns an empty or partial array.
        /// </summary>
        public NetworkInterface[] FindAllLinkedUp()
        {
            List<NetworkInterface> niReturn = new List<NetworkInterface>();

            try
            {
                NetworkInterface[] niArray = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var ni in niArray)
                {
                    if (ni.OperationalStatus == OperationalStatus.Up)
                        niReturn.Add(ni);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            return niReturn.ToArray();
        }


        /// <summary>
        /// Uses ordinal, case-sensitive string equality and keeps the first match, so macAddress
        /// must use uppercase hex pairs and the same separator, for example "00-1A-2B-3C-4D-5E"
        /// with separator "-".
        /// </summary>
        internal NetworkInterface InternalFindByMAC(string macAddress, string separator)
        {
            _log.Info("macAddress = {0}, separator = {1}", macAddress, separator);
            NetworkInterface niReturn = null;

            try
            {
                NetworkInterface[] niArray = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var ni in niArray)
                {
                    string mac = this.FormatMACAccress(ni.GetPhysicalAddress(), separator);

                    if (mac == macAddress)
                    {
                        niReturn = ni;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            _log.Info("niReturn == {0}", niReturn != null ? niReturn.Description : "null");

            return niReturn;
        }

        /// <summary>
        /// Writes each byte as two uppercase hex digits and puts the separator only between pairs,
        /// so bytes 0x00, 0x1A, 0x2B with ":" give "00:1A:2B", and an address with no bytes gives
        /// an empty string.
        /// </summary>
        internal string FormatMACAccress(PhysicalAddress pa, string separator)
        {
            _log.Info("pa = {0}, separator = {1}", pa.ToString(), separator);
            string sReturn = "";

            byte[] bytes = pa.GetAddressBytes();
            for (int i = 0; i < bytes.Length; i++)
            {
                if (i > 0)
                    sReturn += separator;

                sReturn += string.Format("{0:X2}", bytes[i]);
            }

            _log.Info("sReturn = {0}", sReturn);

            return sReturn;
        }

        NetworkInterface FindMyNetworkInterface(AdapterId GUID)
        {
            NetworkInterface niReturn = null;

            try
            {
                NetworkInterface[] niArray = NetworkInterface.GetAllNetworkInterfaces();
                foreach (var ni in niArray)
                {
                    // Each interface Id is wrapped in an AdapterId so the match is decided by how
                    // AdapterId defines ==.
                    AdapterId myAdapter = new AdapterId(ni.Id);
                    if (myAdapter == GUID)
                    {
                        niReturn = ni;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }

            _log.Info("niReturn == {0}", niReturn != null ? niReturn.Description : "null");

            return niReturn;
        }
    }
}
