// Stand-in for Microsoft.WindowsAPICodePack (its Net part), which no registry serves: only the
// members the connections manager calls. NetworkListManager.GetNetworks asks Windows' network list
// manager (the COM class NetworkListManager, netprofm) for its networks; where that class cannot
// be created, as under Mono, it throws.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.WindowsAPICodePack.Net
{
    [Flags]
    public enum NetworkConnectivityLevels
    {
        Connected = 1,
        Disconnected = 2,
        All = 3
    }

    [Flags]
    public enum Connectivity
    {
        Disconnected = 0,
        IPv4NoTraffic = 0x1,
        IPv6NoTraffic = 0x2,
        IPv4Subnet = 0x10,
        IPv4LocalNetwork = 0x20,
        Internet = 0x40,
        IPv6Subnet = 0x100,
        IPv6LocalNetwork = 0x200,
        InternetIPv6 = 0x400
    }

    public class Network
    {
        private readonly INetwork _network;

        internal Network(INetwork network)
        {
            _network = network;
        }

        public string Name { get { return _network.GetName(); } }

        public Connectivity Connectivity { get { return _network.GetConnectivity(); } }
    }

    public class NetworkCollection : IEnumerable<Network>
    {
        private readonly List<Network> _networks = new List<Network>();

        internal NetworkCollection(IEnumerable networks)
        {
            foreach (INetwork network in networks)
            {
                _networks.Add(new Network(network));
            }
        }

        public IEnumerator<Network> GetEnumerator() { return _networks.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public static class NetworkListManager
    {
        public static NetworkCollection GetNetworks(NetworkConnectivityLevels level)
        {
            var manager = (INetworkListManager)new NetworkListManagerClass();
            return new NetworkCollection(manager.GetNetworks(level));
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
