// Stand-in for the NativeWifi managed wrapper (ManagedWifi, NativeWifi.dll) over the Windows
// Native Wi-Fi API (wlanapi.dll), which no package registry serves. Only the members the code
// calls; they call wlanapi.dll as the wrapper does. Where the service is missing (no WLAN
// service, or not Windows) IsSupported is false and Interfaces is null.
using System;
using System.Runtime.InteropServices;

namespace NativeWifi
{
    public class WlanClient
    {
        private readonly IntPtr _clientHandle;

        public WlanClient(bool vistaOrAbove)
        {
            try
            {
                uint negotiatedVersion;
                IsSupported = (0 == WlanOpenHandle(vistaOrAbove ? 2u : 1u, IntPtr.Zero, out negotiatedVersion, out _clientHandle));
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

        /// The wireless interfaces of the system
        public WlanInterface[] Interfaces
        {
            get
            {
                if (!IsSupported)
                {
                    return null;
                }
                IntPtr list;
                int result = WlanEnumInterfaces(_clientHandle, IntPtr.Zero, out list);
                if (0 != result)
                {
                    throw new System.ComponentModel.Win32Exception(result);
                }
                try
                {
                    // WLAN_INTERFACE_INFO_LIST: dwNumberOfItems, dwIndex, then the items
                    int count = Marshal.ReadInt32(list);
                    WlanInterface[] interfaces = new WlanInterface[count];
                    IntPtr item = IntPtr.Add(list, 8);
                    for (int i = 0; i < count; i++)
                    {
                        WLAN_INTERFACE_INFO info = (WLAN_INTERFACE_INFO)Marshal.PtrToStructure(item, typeof(WLAN_INTERFACE_INFO));
                        interfaces[i] = new WlanInterface(info.InterfaceGuid, info.strInterfaceDescription);
                        item = IntPtr.Add(item, Marshal.SizeOf(typeof(WLAN_INTERFACE_INFO)));
                    }
                    return interfaces;
                }
                finally
                {
                    WlanFreeMemory(list);
                }
            }
        }

        public class WlanInterface
        {
            internal WlanInterface(Guid interfaceGuid, string interfaceDescription)
            {
                InterfaceGuid = interfaceGuid;
                InterfaceDescription = interfaceDescription;
            }

            public Guid InterfaceGuid { get; private set; }

            public string InterfaceDescription { get; private set; }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WLAN_INTERFACE_INFO
        {
            public Guid InterfaceGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string strInterfaceDescription;
            public int isState;
        }

        [DllImport("wlanapi.dll")]
        private static extern int WlanOpenHandle(uint dwClientVersion, IntPtr pReserved, out uint pdwNegotiatedVersion, out IntPtr phClientHandle);

        [DllImport("wlanapi.dll")]
        private static extern int WlanCloseHandle(IntPtr hClientHandle, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        private static extern int WlanEnumInterfaces(IntPtr hClientHandle, IntPtr pReserved, out IntPtr ppInterfaceList);

        [DllImport("wlanapi.dll")]
        private static extern void WlanFreeMemory(IntPtr pMemory);
    }
}
