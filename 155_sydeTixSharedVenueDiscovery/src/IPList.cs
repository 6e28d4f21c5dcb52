using System;
using System.Net;
using System.Net.Sockets;

namespace sydeTix.Shared.VenueDiscovery
{
    /// <summary>
    /// IPv4 address ranges stored as masked networks, one IPArrayList per prefix length, e.g.
    /// 10.0.0.0-10.0.1.255 becomes 10.0.0.0/23. Addresses that are not IPv4 throw FormatException.
    /// </summary>
    class IPList
    {
        // index = prefix length 0..32
        private readonly IPArrayList[] ipRangeList = new IPArrayList[33];

        public void AddRange(string fromIP, string toIP)
        {
            ulong from = IpToUint(fromIP);
            ulong to = IpToUint(toIP);
            while (from <= to)
            {
                // widen the network that starts at 'from' while it stays aligned and inside 'to'
                int level = 32;
                while (level > 0)
                {
                    ulong size = 1UL << (33 - level);
                    if ((from & (size - 1)) != 0 || from + size - 1 > to)
                    {
                        break;
                    }
                    level--;
                }
                if (ipRangeList[level] == null)
                {
                    ipRangeList[level] = new IPArrayList(level == 0 ? 0 : uint.MaxValue << (32 - level));
                }
                ipRangeList[level].Add((uint)from);
                from += 1UL << (32 - level);
            }
        }

        public bool CheckNumber(string ipNumber)
        {
            uint ip = IpToUint(ipNumber);
            foreach (IPArrayList list in ipRangeList)
            {
                if (list != null && list.Check(ip))
                {
                    return true;
                }
            }
            return false;
        }

        private static uint IpToUint(string ipNumber)
        {
            IPAddress address = IPAddress.Parse(ipNumber.Trim());
            if (address.AddressFamily != AddressFamily.InterNetwork)
            {
                throw new FormatException("Not an IPv4 address: " + ipNumber);
            }
            byte[] bytes = address.GetAddressBytes();
            return (uint)bytes[0] << 24 | (uint)bytes[1] << 16 | (uint)bytes[2] << 8 | bytes[3];
        }
    }
}
