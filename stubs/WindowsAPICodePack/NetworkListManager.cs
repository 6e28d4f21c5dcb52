// Stand-in for Microsoft.WindowsAPICodePack (its Net part), which no registry serves: only the
// members the connections manager calls. NetworkListManager.GetNetworks gives each interface that
// is up (loopback aside) as a connected network, with Internet (IPv4, IPv6) where it has a gateway
// of that family.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Microsoft.WindowsAPICodePack.Net
{
    [Flags]
    public enum NetworkConnectivityLevels
    {
        Connected = 1
    }

    [Flags]
    public enum Connectivity
    {
        Internet = 0x40,
        InternetIPv6 = 0x400
    }

    public class Network
    {
        internal Network(string name, Connectivity connectivity)
        {
            Name = name;
            Connectivity = connectivity;
        }

        public string Name { get; private set; }

        public Connectivity Connectivity { get; private set; }
    }

    public class NetworkCollection : IEnumerable<Network>
    {
        private readonly List<Network> _networks;

        internal NetworkCollection(IEnumerable<Network> networks)
        {
            _networks = networks.ToList();
        }

        public IEnumerator<Network> GetEnumerator() { return _networks.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public static class NetworkListManager
    {
        public static NetworkCollection GetNetworks(NetworkConnectivityLevels level)
        {
            return new NetworkCollection(NetworkInterface.GetAllNetworkInterfaces()
                .Where(ni => ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(ni => new Network(ni.Name, Gateway(ni, AddressFamily.InterNetwork, Connectivity.Internet)
                    | Gateway(ni, AddressFamily.InterNetworkV6, Connectivity.InternetIPv6))));
        }

        private static Connectivity Gateway(NetworkInterface ni, AddressFamily family, Connectivity internet)
        {
            return ni.GetIPProperties().GatewayAddresses.Any(g => g.Address.AddressFamily == family) ? internet : 0;
        }
    }
}
