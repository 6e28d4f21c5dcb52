namespace sydeTix.AdapterCommon
{
    using System;
    using System.Net.NetworkInformation;
    using System.Runtime.InteropServices;
    using sydeTix.BasicStructs;
    using sydeTix.Constants;
    using sydeTix.Logger;

    /// <summary>
    /// A physical device as the device helpers enumerate it. Every enumeration builds new objects,
    /// so two infos are the same device when their ids match.
    /// </summary>
    public class GenericDeviceInfo
    {
        public AdapterId Id { get; set; }

        public string FriendlyName { get; set; }

        public string Description { get; set; }

        public EnumMediaType Media { get; set; }

        /// Colon separated hex, e.g. "00:1A:2B:3C:4D:5E"
        public string MacAddress { get; set; }

        /// Plugged in from outside (USB, card) rather than built in
        public bool IsExternal { get; set; }

        public DateTime ArrivalDateTime { get; set; }

        /// The device of its media the user or the system chose to work with
        public bool IsPreferred { get; set; }

        public override bool Equals(object obj)
        {
            GenericDeviceInfo other = obj as GenericDeviceInfo;
            return (null != other) && (Id == other.Id);
        }

        public override int GetHashCode()
        {
            return (null == Id) ? 0 : Id.GetHashCode();
        }
    }

    /// <summary>
    /// A LAN (wired, wireless or virtual) device with the system interface it is reached through.
    /// For a bridged device the interface is the bridge's virtual one.
    /// </summary>
    public class LANDeviceInfo : GenericDeviceInfo
    {
        private static readonly IAppLog _log = new AppLog("LANDevInfo: ", true);

        public NetworkInterface NetworkInterface { get; set; }

        public bool IsNetworkBridge { get; set; }

        /// <summary>
        /// The system reports an interface's state as of when it was listed, so the interface is
        /// fetched again to see its present state. It keeps the old one when it is no longer
        /// listed.
        /// </summary>
        public void ResetNetworkInterface(string caller)
        {
            string interfaceId = (null != NetworkInterface) ? NetworkInterface.Id : ((null != Id) ? Id.NativeId : null);
            if (string.IsNullOrEmpty(interfaceId))
            {
                return;
            }
            try
            {
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (string.Equals(ni.Id, interfaceId, StringComparison.OrdinalIgnoreCase))
                    {
                        NetworkInterface = ni;
                        return;
                    }
                }
                _log.Info("{0}: interface {1} of {2} is not listed", caller, interfaceId, Description);
            }
            catch (Exception ex)
            {
                _log.Error(ex, "{0}: failed to refresh interface {1}", caller, interfaceId);
            }
        }

        /// <summary>
        /// Writes the interface's DHCP and DNS settings to the log, tagged with the occasion.
        /// </summary>
        public void LogDhcpAndDNS(string context)
        {
            try
            {
                if (null == NetworkInterface)
                {
                    _log.Info("{0}: {1} has no interface", context, Description);
                    return;
                }
                IPInterfaceProperties props = NetworkInterface.GetIPProperties();
                bool dhcpEnabled = false;
                string dhcpServers = string.Empty;
                try
                {
                    dhcpEnabled = props.GetIPv4Properties().IsDhcpEnabled;
                    dhcpServers = string.Join(",", props.DhcpServerAddresses);
                }
                catch (Exception)
                {
                    // Not every platform reports the DHCP settings
                }
                _log.Info("{0}: {1} DHCP enabled={2} servers=[{3}] DNS=[{4}] suffix={5}", context, Description,
                    dhcpEnabled, dhcpServers, string.Join(",", props.DnsAddresses), props.DnsSuffix);
            }
            catch (Exception ex)
            {
                _log.Error(ex, "{0}: failed to read the settings of {1}", context, Description);
            }
        }
    }

    /// <summary>
    /// A RAS device (modem or PPPoE) as RAS enumerates it.
    /// </summary>
    public class RASDeviceInfo : GenericDeviceInfo
    {
        /// RAS device type, e.g. "modem" or "PPPoE"
        public string DeviceType { get; set; }

        public RasDevice RASDevice { get; set; }
    }

    /// <summary>
    /// One entry of the RAS device list (RASDEVINFO). Size must hold the marshalled size before the
    /// list is read.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class RasDevice
    {
        public int Size;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
        public string DeviceType;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
        public string DeviceName;
    }
}
