using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using sydeTix.BasicStructs;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    /// <summary>
    /// How an adapter got its IPv4 address.
    /// </summary>
    public enum NETIPAddressType
    {
        Unknown,
        Manual,
        DHCP,
        /// Self-assigned 169.254.x.x address: DHCP gave no lease
        APIPA
    }

    /// <summary>
    /// Link and IPv4 address settings of one network adapter.
    /// </summary>
    public interface INETAdapterAddressProperties
    {
        bool IsLinkedUp { get; }

        NETIPAddressType ENetIPAddressType { get; }

        /// First IPv4 address, 0.0.0.0 when there is none
        IPAddress IPAddress { get; }

        List<IPAddress> IPAddressList { get; }

        /// First IPv4 gateway, 0.0.0.0 when there is none
        IPAddress DefaultGatewayAddress { get; }

        /// Null when no DHCP server is known
        IPAddress DhcpServerAddress { get; }

        IPAddress[] DnsServerAddresses { get; }

        bool HasDHCPLease { get; }

        PhysicalAddress AdapterMACAddress { get; }

        /// DNS suffix of the connection
        string Domain { get; }

        /// Overrides the linked-up state read from the system, e.g. once the port is seen down.
        void RefreshLinkedUpState(bool linkedUp);
    }

    /// <summary>
    /// The settings of an adapter as the system reports them when the object is made; make a new
    /// one to see later changes.
    /// </summary>
    public class NETAdapterAddressProperties : INETAdapterAddressProperties
    {
        private static readonly IAppLog _log = new AppLog("NETAdapterProps: ", true);

        public NETAdapterAddressProperties(NetworkInterface networkInterface)
        {
            Read(networkInterface);
        }

        public NETAdapterAddressProperties(AdapterId adapterId)
        {
            Read(new FindNetworkInterface(adapterId).NI);
        }

        public bool IsLinkedUp { get; private set; }
        public NETIPAddressType ENetIPAddressType { get; private set; }
        public IPAddress IPAddress { get; private set; }
        public List<IPAddress> IPAddressList { get; private set; }
        public IPAddress DefaultGatewayAddress { get; private set; }
        public IPAddress DhcpServerAddress { get; private set; }
        public IPAddress[] DnsServerAddresses { get; private set; }
        public PhysicalAddress AdapterMACAddress { get; private set; }
        public string Domain { get; private set; }

        public bool HasDHCPLease
        {
            get { return ENetIPAddressType == NETIPAddressType.DHCP && !IPAddress.Any.Equals(IPAddress); }
        }

        public void RefreshLinkedUpState(bool linkedUp)
        {
            IsLinkedUp = linkedUp;
        }

        private void Read(NetworkInterface ni)
        {
            IPAddress = IPAddress.Any;
            IPAddressList = new List<IPAddress>();
            DefaultGatewayAddress = IPAddress.Any;
            DnsServerAddresses = new IPAddress[0];
            AdapterMACAddress = PhysicalAddress.None;
            Domain = string.Empty;
            ENetIPAddressType = NETIPAddressType.Unknown;
            if (null == ni)
            {
                return;
            }

            try
            {
                IsLinkedUp = (OperationalStatus.Up == ni.OperationalStatus);
                AdapterMACAddress = ni.GetPhysicalAddress();

                IPInterfaceProperties props = ni.GetIPProperties();
                Domain = props.DnsSuffix ?? string.Empty;
                foreach (UnicastIPAddressInformation unicast in props.UnicastAddresses)
                {
                    if (AddressFamily.InterNetwork == unicast.Address.AddressFamily)
                    {
                        IPAddressList.Add(unicast.Address);
                    }
                }
                if (IPAddressList.Count > 0)
                {
                    IPAddress = IPAddressList[0];
                }
                foreach (GatewayIPAddressInformation gateway in props.GatewayAddresses)
                {
                    if (AddressFamily.InterNetwork == gateway.Address.AddressFamily)
                    {
                        DefaultGatewayAddress = gateway.Address;
                        break;
                    }
                }
                DnsServerAddresses = new List<IPAddress>(props.DnsAddresses).ToArray();
                DhcpServerAddress = ReadDhcpServer(props);

                if (IPAddress.ToString().StartsWith("169.254"))
                {
                    ENetIPAddressType = NETIPAddressType.APIPA;
                }
                else
                {
                    ENetIPAddressType = IsDhcpEnabled(props) ? NETIPAddressType.DHCP : NETIPAddressType.Manual;
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Failed to read the settings of {0}", ni.Description);
            }
        }

        private static bool IsDhcpEnabled(IPInterfaceProperties props)
        {
            try
            {
                return props.GetIPv4Properties().IsDhcpEnabled;
            }
            catch (Exception)
            {
                // Not every platform reports it; the address is then taken as set by hand
                return false;
            }
        }

        private static IPAddress ReadDhcpServer(IPInterfaceProperties props)
        {
            try
            {
                foreach (IPAddress dhcp in props.DhcpServerAddresses)
                {
                    return dhcp;
                }
            }
            catch (Exception)
            {
                // Not every platform reports it
            }
            return null;
        }
    }
}
