using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using sydeTix.BasicStructs;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Results of the network utilities; NETUTIL_ERROR_NONE (0) is success.
    /// </summary>
    public enum NETUTIL_ERROR_CODES
    {
        NETUTIL_ERROR_NONE = 0,
        NETUTIL_ERROR_FAILED = 1,
        NETUTIL_ERROR_NOT_FOUND = 2
    }

    public interface INetUtilities
    {
        NETUTIL_ERROR_CODES PingHost(string host, int attempts);
    }

    /// <summary>
    /// Reachability, name and DHCP helpers for the connected networks.
    /// </summary>
    public class NetUtilities : INetUtilities
    {
        private const int PING_TIMEOUT_MS = 1000;
        private static readonly IAppLog _log = new AppLog("NetUtil: ", true);

        /// <summary>
        /// Succeeds on the first of up to attempts echo replies.
        /// </summary>
        public NETUTIL_ERROR_CODES PingHost(string host, int attempts)
        {
            using (Ping ping = new Ping())
            {
                for (int i = 0; i < attempts; i++)
                {
                    try
                    {
                        if (IPStatus.Success == ping.Send(host, PING_TIMEOUT_MS).Status)
                        {
                            return NETUTIL_ERROR_CODES.NETUTIL_ERROR_NONE;
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.Info("Ping {0} failed: {1}", host, ex.Message);
                    }
                }
            }
            return NETUTIL_ERROR_CODES.NETUTIL_ERROR_FAILED;
        }

        /// <summary>
        /// Adds the addresses the name resolves to to addresses (created when null).
        /// </summary>
        public NETUTIL_ERROR_CODES GetIPAddressByHostName(string host, ref List<string> addresses)
        {
            if (null == addresses)
            {
                addresses = new List<string>();
            }
            try
            {
                IPAddress[] resolved = Dns.GetHostAddresses(host);
                foreach (IPAddress address in resolved)
                {
                    addresses.Add(address.ToString());
                }
                return resolved.Length > 0 ? NETUTIL_ERROR_CODES.NETUTIL_ERROR_NONE : NETUTIL_ERROR_CODES.NETUTIL_ERROR_NOT_FOUND;
            }
            catch (Exception ex)
            {
                _log.Info("Resolving {0} failed: {1}", host, ex.Message);
                return NETUTIL_ERROR_CODES.NETUTIL_ERROR_FAILED;
            }
        }

        /// <summary>
        /// The DNS domain the machine belongs to (empty when it belongs to none).
        /// </summary>
        public bool GetMachineDomain(ref string domain)
        {
            try
            {
                domain = IPGlobalProperties.GetIPGlobalProperties().DomainName ?? string.Empty;
                return true;
            }
            catch (Exception ex)
            {
                _log.Info("Reading the machine domain failed: {0}", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// The hardware address (e.g. "00-1A-2B-3C-4D-5E") of a host on a local network, found by
        /// ARP.
        /// </summary>
        public NETUTIL_ERROR_CODES GetMACAddressByIPAddress(string ipAddress, ref string macAddress)
        {
            try
            {
                IPAddress address;
                if (!IPAddress.TryParse(ipAddress, out address))
                {
                    return NETUTIL_ERROR_CODES.NETUTIL_ERROR_NOT_FOUND;
                }
                byte[] mac = new byte[6];
                int length = mac.Length;
                int result = SendARP(BitConverter.ToInt32(address.GetAddressBytes(), 0), 0, mac, ref length);
                if (0 != result)
                {
                    _log.Info("ARP for {0} failed, error {1}", ipAddress, result);
                    return NETUTIL_ERROR_CODES.NETUTIL_ERROR_NOT_FOUND;
                }
                macAddress = BitConverter.ToString(mac, 0, length);
                return NETUTIL_ERROR_CODES.NETUTIL_ERROR_NONE;
            }
            catch (Exception ex)
            {
                _log.Error(ex, "ARP for {0} failed", ipAddress);
                return NETUTIL_ERROR_CODES.NETUTIL_ERROR_FAILED;
            }
        }

        /// <summary>
        /// Succeeds when the print system can open the network printer, e.g. "\\server\printer".
        /// </summary>
        public NETUTIL_ERROR_CODES TestNetworkPrinterAvailability(string printerPath)
        {
            IntPtr printer = IntPtr.Zero;
            try
            {
                if (OpenPrinter(printerPath, out printer, IntPtr.Zero))
                {
                    return NETUTIL_ERROR_CODES.NETUTIL_ERROR_NONE;
                }
                _log.Info("Printer {0} is not available, error {1}", printerPath, Marshal.GetLastWin32Error());
            }
            catch (Exception ex)
            {
                _log.Error(ex, "Failed to open printer {0}", printerPath);
            }
            finally
            {
                if (IntPtr.Zero != printer)
                {
                    ClosePrinter(printer);
                }
            }
            return NETUTIL_ERROR_CODES.NETUTIL_ERROR_NOT_FOUND;
        }

        /// <summary>
        /// Releases and/or renews the DHCP lease of the adapter (release first when both are asked).
        /// </summary>
        public NETUTIL_ERROR_CODES ReleaseOrRenewDHCP(AdapterId adapterId, bool renew, bool release)
        {
            try
            {
                IP_ADAPTER_INDEX_MAP adapter;
                if (!FindAdapter(adapterId, out adapter))
                {
                    _log.Info("Adapter {0} not found for DHCP release/renew", adapterId);
                    return NETUTIL_ERROR_CODES.NETUTIL_ERROR_NOT_FOUND;
                }
                int result = 0;
                if (release)
                {
                    result = IpReleaseAddress(ref adapter);
                    _log.Info("IpReleaseAddress({0}) = {1}", adapterId, result);
                }
                if (renew && 0 == result)
                {
                    result = IpRenewAddress(ref adapter);
                    _log.Info("IpRenewAddress({0}) = {1}", adapterId, result);
                }
                return 0 == result ? NETUTIL_ERROR_CODES.NETUTIL_ERROR_NONE : NETUTIL_ERROR_CODES.NETUTIL_ERROR_FAILED;
            }
            catch (Exception ex)
            {
                _log.Error(ex, "DHCP release/renew failed for {0}", adapterId);
                return NETUTIL_ERROR_CODES.NETUTIL_ERROR_FAILED;
            }
        }

        /// The interface list names each adapter "\DEVICE\TCPIP_{guid}"
        private static bool FindAdapter(AdapterId adapterId, out IP_ADAPTER_INDEX_MAP adapter)
        {
            adapter = new IP_ADAPTER_INDEX_MAP();
            int size = 0;
            GetInterfaceInfo(IntPtr.Zero, ref size);
            IntPtr buffer = Marshal.AllocHGlobal(size);
            try
            {
                if (0 != GetInterfaceInfo(buffer, ref size))
                {
                    return false;
                }
                int count = Marshal.ReadInt32(buffer);
                IntPtr row = IntPtr.Add(buffer, sizeof(int));
                string guid = adapterId.Guid.ToString();
                for (int i = 0; i < count; i++)
                {
                    IP_ADAPTER_INDEX_MAP map = (IP_ADAPTER_INDEX_MAP)Marshal.PtrToStructure(row, typeof(IP_ADAPTER_INDEX_MAP));
                    if (null != map.Name && map.Name.IndexOf(guid, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        adapter = map;
                        return true;
                    }
                    row = IntPtr.Add(row, Marshal.SizeOf(typeof(IP_ADAPTER_INDEX_MAP)));
                }
                return false;
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct IP_ADAPTER_INDEX_MAP
        {
            public int Index;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string Name;
        }

        [DllImport("iphlpapi.dll")]
        private static extern int GetInterfaceInfo(IntPtr pIfTable, ref int dwOutBufLen);

        [DllImport("iphlpapi.dll")]
        private static extern int IpReleaseAddress(ref IP_ADAPTER_INDEX_MAP AdapterInfo);

        [DllImport("iphlpapi.dll")]
        private static extern int IpRenewAddress(ref IP_ADAPTER_INDEX_MAP AdapterInfo);

        [DllImport("iphlpapi.dll")]
        private static extern int SendARP(int destIP, int srcIP, byte[] pMacAddr, ref int phyAddrLen);

        [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);
    }
}
