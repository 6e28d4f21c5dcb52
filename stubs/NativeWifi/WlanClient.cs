// Stand-in for the NativeWifi managed wrapper (ManagedWifi, NativeWifi.dll) over the Windows
// Native Wi-Fi API (wlanapi.dll), which no package registry serves. Only the members the code
// calls; they call wlanapi.dll as the wrapper does and throw Win32Exception on a failed call.
// Where the service is missing (no WLAN service, or not Windows) IsSupported is false and
// Interfaces is null.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace NativeWifi
{
    /// What the code uses of one wireless interface
    public interface IWlanInterface
    {
        event WlanClient.WlanInterface.WlanNotificationEventHandler WlanNotification;
        event WlanClient.WlanInterface.WlanConnectionNotificationEventHandler WlanConnectionNotification;

        Guid InterfaceGuid { get; }
        string InterfaceDescription { get; }
        NetworkInterface NetworkInterface { get; }
        Wlan.WlanInterfaceState InterfaceState { get; }
        Wlan.WlanConnectionAttributes CurrentConnection { get; }
        Wlan.WlanPhyRadioState[] RadioState { get; }

        void SetClient(WlanClient client);
        void Scan();
        void Scan(string ssid);
        Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags flags);
        Wlan.WlanProfileInfo[] GetProfiles();
        string GetProfileXml(string profileName, out Wlan.WlanProfileFlags flags);
        Wlan.WlanReasonCode SetProfile(Wlan.WlanProfileFlags flags, string profileXml, bool overwrite);
        Wlan.WlanReasonCode SetProfileEapXmlUserData(Wlan.WlanProfileFlags flags, string profileName, string eapXmlUserData);
        void DeleteProfile(string profileName);
        void Connect(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile, Wlan.WlanConnectionFlags flags);
        void Disconnect();
        void SetRadioState(Wlan.Dot11RadioState state);
    }

    public class WlanClient
    {
        private readonly IntPtr _clientHandle;
        private readonly Dictionary<Guid, WlanInterface> _interfaces = new Dictionary<Guid, WlanInterface>();
        // Kept referenced: wlanapi.dll calls it for as long as the handle is open
        private readonly WlanNotificationCallback _notificationCallback;

        public WlanClient(bool vistaOrAbove)
        {
            try
            {
                uint negotiatedVersion;
                IsSupported = (0 == WlanOpenHandle(vistaOrAbove ? 2u : 1u, IntPtr.Zero, out negotiatedVersion, out _clientHandle));
                if (IsSupported)
                {
                    _notificationCallback = OnNotification;
                    Wlan.WlanNotificationSource previous;
                    WlanRegisterNotification(_clientHandle, Wlan.WlanNotificationSource.All, false, _notificationCallback, IntPtr.Zero, IntPtr.Zero, out previous);
                }
            }
            catch (DllNotFoundException)
            {
                IsSupported = false;
            }
        }

        ~WlanClient()
        {
            if (IsSupported)
            {
                WlanCloseHandle(_clientHandle, IntPtr.Zero);
            }
        }

        /// Whether the system offers the Native Wi-Fi service
        public bool IsSupported { get; private set; }

        /// The wireless interfaces of the system; the same object is returned for an interface
        /// each time, so that its event subscribers stay attached
        public WlanInterface[] Interfaces
        {
            get
            {
                if (!IsSupported)
                {
                    return null;
                }
                IntPtr list;
                Check(WlanEnumInterfaces(_clientHandle, IntPtr.Zero, out list));
                try
                {
                    // WLAN_INTERFACE_INFO_LIST: dwNumberOfItems, dwIndex, then the items
                    int count = Marshal.ReadInt32(list);
                    WlanInterface[] interfaces = new WlanInterface[count];
                    IntPtr item = IntPtr.Add(list, 8);
                    lock (_interfaces)
                    {
                        for (int i = 0; i < count; i++)
                        {
                            WLAN_INTERFACE_INFO info = (WLAN_INTERFACE_INFO)Marshal.PtrToStructure(item, typeof(WLAN_INTERFACE_INFO));
                            WlanInterface iface;
                            if (!_interfaces.TryGetValue(info.InterfaceGuid, out iface))
                            {
                                iface = new WlanInterface(this, info.InterfaceGuid, info.strInterfaceDescription);
                                _interfaces[info.InterfaceGuid] = iface;
                            }
                            interfaces[i] = iface;
                            item = IntPtr.Add(item, Marshal.SizeOf(typeof(WLAN_INTERFACE_INFO)));
                        }
                    }
                    return interfaces;
                }
                finally
                {
                    WlanFreeMemory(list);
                }
            }
        }

        private void OnNotification(ref Wlan.WlanNotificationData notifyData, IntPtr context)
        {
            WlanInterface iface;
            lock (_interfaces)
            {
                _interfaces.TryGetValue(notifyData.interfaceGuid, out iface);
            }
            if (iface != null)
            {
                iface.OnNotification(notifyData);
            }
        }

        private static void Check(int result)
        {
            if (0 != result)
            {
                throw new Win32Exception(result);
            }
        }

        public class WlanInterface : IWlanInterface
        {
            public delegate void WlanNotificationEventHandler(Wlan.WlanNotificationData notifyData);
            public delegate void WlanConnectionNotificationEventHandler(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData);

            public event WlanNotificationEventHandler WlanNotification;
            public event WlanConnectionNotificationEventHandler WlanConnectionNotification;

            private WlanClient _client;
            private Guid _interfaceGuid;

            internal WlanInterface(WlanClient client, Guid interfaceGuid, string interfaceDescription)
            {
                _client = client;
                _interfaceGuid = interfaceGuid;
                InterfaceDescription = interfaceDescription;
            }

            public Guid InterfaceGuid
            {
                get { return _interfaceGuid; }
            }

            public string InterfaceDescription { get; private set; }

            /// The operating system's view of this interface, or null
            public NetworkInterface NetworkInterface
            {
                get
                {
                    string id = _interfaceGuid.ToString("B");
                    foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                    {
                        if (string.Equals(ni.Id, id, StringComparison.OrdinalIgnoreCase))
                        {
                            return ni;
                        }
                    }
                    return null;
                }
            }

            public Wlan.WlanInterfaceState InterfaceState
            {
                get { return (Wlan.WlanInterfaceState)Query(Wlan.WlanIntfOpcode.InterfaceState, typeof(Wlan.WlanInterfaceState)); }
            }

            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get { return (Wlan.WlanConnectionAttributes)Query(Wlan.WlanIntfOpcode.CurrentConnection, typeof(Wlan.WlanConnectionAttributes)); }
            }

            /// The radio state of each PHY (WLAN_RADIO_STATE)
            public Wlan.WlanPhyRadioState[] RadioState
            {
                get
                {
                    int size;
                    IntPtr data;
                    int valueType;
                    Check(WlanQueryInterface(_client._clientHandle, ref _interfaceGuid, Wlan.WlanIntfOpcode.RadioState, IntPtr.Zero, out size, out data, out valueType));
                    try
                    {
                        int count = Marshal.ReadInt32(data);
                        var states = new Wlan.WlanPhyRadioState[count];
                        int itemSize = Marshal.SizeOf(typeof(Wlan.WlanPhyRadioState));
                        for (int i = 0; i < count; i++)
                        {
                            states[i] = (Wlan.WlanPhyRadioState)Marshal.PtrToStructure(IntPtr.Add(data, 4 + i * itemSize), typeof(Wlan.WlanPhyRadioState));
                        }
                        return states;
                    }
                    finally
                    {
                        WlanFreeMemory(data);
                    }
                }
            }

            /// Makes the calls of this interface go through another client's handle, such as one
            /// opened while impersonating the logged-on user
            public void SetClient(WlanClient client)
            {
                _client = client;
                lock (client._interfaces)
                {
                    client._interfaces[_interfaceGuid] = this;
                }
            }

            public void Scan()
            {
                Check(WlanScan(_client._clientHandle, ref _interfaceGuid, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero));
            }

            /// Scans for one network by name, which finds a network that does not broadcast it
            public void Scan(string ssid)
            {
                byte[] name = System.Text.Encoding.Default.GetBytes(ssid ?? string.Empty);
                var dot11Ssid = new Wlan.Dot11Ssid { SSIDLength = (uint)Math.Min(name.Length, 32), SSID = new byte[32] };
                Array.Copy(name, dot11Ssid.SSID, (int)dot11Ssid.SSIDLength);
                IntPtr ssidPtr = Marshal.AllocHGlobal(Marshal.SizeOf(dot11Ssid));
                try
                {
                    Marshal.StructureToPtr(dot11Ssid, ssidPtr, false);
                    Check(WlanScan(_client._clientHandle, ref _interfaceGuid, ssidPtr, IntPtr.Zero, IntPtr.Zero));
                }
                finally
                {
                    Marshal.FreeHGlobal(ssidPtr);
                }
            }

            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags flags)
            {
                IntPtr list;
                Check(WlanGetAvailableNetworkList(_client._clientHandle, ref _interfaceGuid, flags, IntPtr.Zero, out list));
                try
                {
                    return ReadList<Wlan.WlanAvailableNetwork>(list);
                }
                finally
                {
                    WlanFreeMemory(list);
                }
            }

            public Wlan.WlanProfileInfo[] GetProfiles()
            {
                IntPtr list;
                Check(WlanGetProfileList(_client._clientHandle, ref _interfaceGuid, IntPtr.Zero, out list));
                try
                {
                    return ReadList<Wlan.WlanProfileInfo>(list);
                }
                finally
                {
                    WlanFreeMemory(list);
                }
            }

            public string GetProfileXml(string profileName, out Wlan.WlanProfileFlags flags)
            {
                IntPtr xml;
                int access;
                flags = Wlan.WlanProfileFlags.AllUser;
                Check(WlanGetProfile(_client._clientHandle, ref _interfaceGuid, profileName, IntPtr.Zero, out xml, ref flags, out access));
                try
                {
                    return Marshal.PtrToStringUni(xml);
                }
                finally
                {
                    WlanFreeMemory(xml);
                }
            }

            public Wlan.WlanReasonCode SetProfile(Wlan.WlanProfileFlags flags, string profileXml, bool overwrite)
            {
                Wlan.WlanReasonCode reason;
                Check(WlanSetProfile(_client._clientHandle, ref _interfaceGuid, flags, profileXml, null, overwrite, IntPtr.Zero, out reason));
                return reason;
            }

            public Wlan.WlanReasonCode SetProfileEapXmlUserData(Wlan.WlanProfileFlags flags, string profileName, string eapXmlUserData)
            {
                return (Wlan.WlanReasonCode)WlanSetProfileEapXmlUserData(_client._clientHandle, ref _interfaceGuid, profileName, flags, eapXmlUserData, IntPtr.Zero);
            }

            public void DeleteProfile(string profileName)
            {
                Check(WlanDeleteProfile(_client._clientHandle, ref _interfaceGuid, profileName, IntPtr.Zero));
            }

            /// Connects by profile name, or with profile XML given in TemporaryProfile mode
            public void Connect(Wlan.WlanConnectionMode connectionMode, Wlan.Dot11BssType bssType, string profile, Wlan.WlanConnectionFlags flags)
            {
                var parameters = new WlanConnectionParameters
                {
                    wlanConnectionMode = connectionMode,
                    profile = profile,
                    dot11BssType = bssType,
                    flags = flags
                };
                Check(WlanConnect(_client._clientHandle, ref _interfaceGuid, ref parameters, IntPtr.Zero));
            }

            public void Disconnect()
            {
                Check(WlanDisconnect(_client._clientHandle, ref _interfaceGuid, IntPtr.Zero));
            }

            /// Sets the software radio state of every PHY
            public void SetRadioState(Wlan.Dot11RadioState state)
            {
                var phyState = new Wlan.WlanPhyRadioState { dwPhyIndex = 0, softwareRadioState = state, hardwareRadioState = state };
                IntPtr data = Marshal.AllocHGlobal(Marshal.SizeOf(phyState));
                try
                {
                    Marshal.StructureToPtr(phyState, data, false);
                    Check(WlanSetInterface(_client._clientHandle, ref _interfaceGuid, Wlan.WlanIntfOpcode.RadioState, Marshal.SizeOf(phyState), data, IntPtr.Zero));
                }
                finally
                {
                    Marshal.FreeHGlobal(data);
                }
            }

            internal void OnNotification(Wlan.WlanNotificationData notifyData)
            {
                WlanNotificationEventHandler notification = WlanNotification;
                if (notification != null)
                {
                    notification(notifyData);
                }

                // ACM connection codes and MSM codes carry connection data
                bool hasConnectionData = (notifyData.notificationSource == Wlan.WlanNotificationSource.MSM) ||
                    (notifyData.notificationSource == Wlan.WlanNotificationSource.ACM &&
                     ((Wlan.WlanNotificationCodeAcm)notifyData.notificationCode == Wlan.WlanNotificationCodeAcm.ConnectionStart ||
                      (Wlan.WlanNotificationCodeAcm)notifyData.notificationCode == Wlan.WlanNotificationCodeAcm.ConnectionComplete ||
                      (Wlan.WlanNotificationCodeAcm)notifyData.notificationCode == Wlan.WlanNotificationCodeAcm.ConnectionAttemptFail ||
                      (Wlan.WlanNotificationCodeAcm)notifyData.notificationCode == Wlan.WlanNotificationCodeAcm.Disconnecting ||
                      (Wlan.WlanNotificationCodeAcm)notifyData.notificationCode == Wlan.WlanNotificationCodeAcm.Disconnected));
                WlanConnectionNotificationEventHandler connectionNotification = WlanConnectionNotification;
                if (hasConnectionData && connectionNotification != null && notifyData.dataPtr != IntPtr.Zero &&
                    notifyData.dataSize >= Marshal.SizeOf(typeof(Wlan.WlanConnectionNotificationData)))
                {
                    var connNotifyData = (Wlan.WlanConnectionNotificationData)Marshal.PtrToStructure(notifyData.dataPtr, typeof(Wlan.WlanConnectionNotificationData));
                    connectionNotification(notifyData, connNotifyData);
                }
            }

            private object Query(Wlan.WlanIntfOpcode opcode, Type type)
            {
                int size;
                IntPtr data;
                int valueType;
                Check(WlanQueryInterface(_client._clientHandle, ref _interfaceGuid, opcode, IntPtr.Zero, out size, out data, out valueType));
                try
                {
                    return type.IsEnum ? Enum.ToObject(type, Marshal.ReadInt32(data)) : Marshal.PtrToStructure(data, type);
                }
                finally
                {
                    WlanFreeMemory(data);
                }
            }

            /// Reads a WLAN_*_LIST: dwNumberOfItems, dwIndex, then the items
            private static T[] ReadList<T>(IntPtr list)
            {
                int count = Marshal.ReadInt32(list);
                var items = new T[count];
                int itemSize = Marshal.SizeOf(typeof(T));
                for (int i = 0; i < count; i++)
                {
                    items[i] = (T)Marshal.PtrToStructure(IntPtr.Add(list, 8 + i * itemSize), typeof(T));
                }
                return items;
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WLAN_INTERFACE_INFO
        {
            public Guid InterfaceGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strInterfaceDescription;
            public int isState;
        }

        /// WLAN_CONNECTION_PARAMETERS
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WlanConnectionParameters
        {
            public Wlan.WlanConnectionMode wlanConnectionMode;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string profile;
            public IntPtr dot11SsidPtr;
            public IntPtr desiredBssidListPtr;
            public Wlan.Dot11BssType dot11BssType;
            public Wlan.WlanConnectionFlags flags;
        }

        private delegate void WlanNotificationCallback(ref Wlan.WlanNotificationData notificationData, IntPtr context);

        [DllImport("wlanapi.dll")]
        private static extern int WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, out IntPtr phClientHandle);

        [DllImport("wlanapi.dll")]
        private static extern int WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        private static extern int WlanEnumInterfaces(IntPtr hClientHandle, IntPtr pReserved, out IntPtr ppInterfaceList);

        [DllImport("wlanapi.dll")]
        private static extern void WlanFreeMemory(IntPtr pMemory);

        [DllImport("wlanapi.dll")]
        private static extern int WlanRegisterNotification(IntPtr hClientHandle, Wlan.WlanNotificationSource dwNotifSource, bool bIgnoreDuplicate,
            WlanNotificationCallback funcCallback, IntPtr pCallbackContext, IntPtr pReserved, out Wlan.WlanNotificationSource pdwPrevNotifSource);

        [DllImport("wlanapi.dll")]
        private static extern int WlanScan(IntPtr hClientHandle, ref Guid pInterfaceGuid, IntPtr pDot11Ssid, IntPtr pIeData, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        private static extern int WlanGetAvailableNetworkList(IntPtr hClientHandle, ref Guid pInterfaceGuid, Wlan.WlanGetAvailableNetworkFlags dwFlags, IntPtr pReserved, out IntPtr ppAvailableNetworkList);

        [DllImport("wlanapi.dll")]
        private static extern int WlanGetProfileList(IntPtr hClientHandle, ref Guid pInterfaceGuid, IntPtr pReserved, out IntPtr ppProfileList);

        [DllImport("wlanapi.dll", CharSet = CharSet.Unicode)]
        private static extern int WlanGetProfile(IntPtr hClientHandle, ref Guid pInterfaceGuid, string strProfileName, IntPtr pReserved,
            out IntPtr pstrProfileXml, ref Wlan.WlanProfileFlags pdwFlags, out int pdwGrantedAccess);

        [DllImport("wlanapi.dll", CharSet = CharSet.Unicode)]
        private static extern int WlanSetProfile(IntPtr hClientHandle, ref Guid pInterfaceGuid, Wlan.WlanProfileFlags dwFlags, string strProfileXml,
            string strAllUserProfileSecurity, bool bOverwrite, IntPtr pReserved, out Wlan.WlanReasonCode pdwReasonCode);

        [DllImport("wlanapi.dll", CharSet = CharSet.Unicode)]
        private static extern int WlanSetProfileEapXmlUserData(IntPtr hClientHandle, ref Guid pInterfaceGuid, string strProfileName,
            Wlan.WlanProfileFlags dwFlags, string strEapXmlUserData, IntPtr pReserved);

        [DllImport("wlanapi.dll", CharSet = CharSet.Unicode)]
        private static extern int WlanDeleteProfile(IntPtr hClientHandle, ref Guid pInterfaceGuid, string strProfileName, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        private static extern int WlanConnect(IntPtr hClientHandle, ref Guid pInterfaceGuid, ref WlanConnectionParameters pConnectionParameters, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        private static extern int WlanDisconnect(IntPtr hClientHandle, ref Guid pInterfaceGuid, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        private static extern int WlanQueryInterface(IntPtr hClientHandle, ref Guid pInterfaceGuid, Wlan.WlanIntfOpcode opCode, IntPtr pReserved,
            out int pdwDataSize, out IntPtr ppData, out int pWlanOpcodeValueType);

        [DllImport("wlanapi.dll")]
        private static extern int WlanSetInterface(IntPtr hClientHandle, ref Guid pInterfaceGuid, Wlan.WlanIntfOpcode opCode, int dwDataSize, IntPtr pData, IntPtr pReserved);
    }
}
