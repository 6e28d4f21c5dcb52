// Stand-in for Microsoft.WindowsAPICodePack (its Net part), which no registry serves: only the
// members the connections manager calls. NetworkListManager.GetNetworks asks Windows' network list
// manager (the COM class NetworkListManager, netprofm) for its networks; off Windows, where that
// class is not, each interface that is up (loopback aside) is a connected network, with Internet
// (IPv4, IPv6) where it has a gateway of that family.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;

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
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return new NetworkCollection(NetworkInterface.GetAllNetworkInterfaces()
                    .Where(ni => ni.OperationalStatus == OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(ni => new Network(ni.Name, Gateway(ni, AddressFamily.InterNetwork, Connectivity.Internet)
                        | Gateway(ni, AddressFamily.InterNetworkV6, Connectivity.InternetIPv6))));
            }
            var manager = (INetworkListManager)new NetworkListManagerClass();
            return new NetworkCollection(manager.GetNetworks(level).Cast<INetwork>()
                .Select(network => new Network(network.GetName(), network.GetConnectivity())));
        }

        private static Connectivity Gateway(NetworkInterface ni, AddressFamily family, Connectivity internet)
        {
            return ni.GetIPProperties().GatewayAddresses.Any(g => g.Address.AddressFamily == family) ? internet : 0;
        }
    }

    [ComImport, Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B"), ClassInterface(ClassInterfaceType.None)]
    internal class NetworkListManagerClass
    {
    }

    [ComImport, Guid("DCB00000-570F-4A9B-8D69-199FDBA5723B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    internal interface INetworkListManager
    {
        [DispId(1)]
        IEnumerable GetNetworks(NetworkConnectivityLevels flags);
    }

    [ComImport, Guid("DCB00002-570F-4A9B-8D69-199FDBA5723B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    internal interface INetwork
    {
        [DispId(1)]
        string GetName();
        [DispId(11)]
        Connectivity GetConnectivity();
    }
}
