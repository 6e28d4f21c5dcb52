using System;
using System.Runtime.InteropServices;

namespace sydeTix.galroLor
{
    internal partial class NetCfgUtil
    {
        /// Network configuration (INetCfg) definitions
        internal static class NetCfg
        {
            /// Characteristics an adapter component reports (NCF_*)
            [Flags]
            internal enum EnmAdapterCharacteristics : uint
            {
                NCF_VIRTUAL = 0x1
            }
        }
    }

    internal class NetCfgGuid
    {
        /// Static fields because CoCreateInstance and QueryNetCfgClass take the GUIDs by ref.
        public static Guid CLSID_CNetCfg = new Guid("5B035261-40F9-11D1-AAEC-00805FC1270E");
        public static Guid IID_INetCfg = new Guid("C0E8AE93-306E-11D1-AACF-00805FC1270E");
        public static Guid IID_INetCfgClass = new Guid("C0E8AE97-306E-11D1-AACF-00805FC1270E");
        public static Guid GUID_DEVCLASS_NET = new Guid("4D36E972-E325-11CE-BFC1-08002BE10318");
    }

    // The COM interfaces are declared in their vtable order up to the last method used.

    [ComImport, Guid("C0E8AE93-306E-11D1-AACF-00805FC1270E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface INetCfg
    {
        [PreserveSig] int Initialize(IntPtr pvReserved);
        [PreserveSig] int Uninitialize();
        [PreserveSig] int Apply();
        [PreserveSig] int Cancel();
        [PreserveSig] int EnumComponents(ref Guid pguidClass, [MarshalAs(UnmanagedType.IUnknown)] out object ppenumComponent);
        [PreserveSig] int FindComponent([MarshalAs(UnmanagedType.LPWStr)] string pszwInfId, [MarshalAs(UnmanagedType.IUnknown)] out object pComponent);
        [PreserveSig] int QueryNetCfgClass(ref Guid pguidClass, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppvObject);
    }

    [ComImport, Guid("C0E8AE97-306E-11D1-AACF-00805FC1270E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface INetCfgClass
    {
        [PreserveSig] int FindComponent([MarshalAs(UnmanagedType.LPWStr)] string pszwInfId, [MarshalAs(UnmanagedType.IUnknown)] out object ppnccItem);
        [PreserveSig] int EnumComponents([MarshalAs(UnmanagedType.IUnknown)] out object ppenumComponent);
    }

    [ComImport, Guid("C0E8AE92-306E-11D1-AACF-00805FC1270E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IEnumNetCfgComponent
    {
        [PreserveSig] int Next(uint celt, [MarshalAs(UnmanagedType.IUnknown)] out object rgelt, out int pceltFetched);
        [PreserveSig] int Skip(uint celt);
        [PreserveSig] int Reset();
    }

    [ComImport, Guid("C0E8AE99-306E-11D1-AACF-00805FC1270E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface INetCfgComponent
    {
        [PreserveSig] int GetDisplayName([MarshalAs(UnmanagedType.LPWStr)] out string ppszwDisplayName);
        [PreserveSig] int SetDisplayName([MarshalAs(UnmanagedType.LPWStr)] string pszwDisplayName);
        [PreserveSig] int GetHelpText([MarshalAs(UnmanagedType.LPWStr)] out string pszwHelpText);
        [PreserveSig] int GetId([MarshalAs(UnmanagedType.LPWStr)] out string ppszwId);
        [PreserveSig] int GetCharacteristics(ref int pdwCharacteristics);
        [PreserveSig] int GetInstanceGuid(out Guid pGuid);
        [PreserveSig] int GetPnpDevNodeId([MarshalAs(UnmanagedType.LPWStr)] out string ppszwDevNodeId);
        [PreserveSig] int GetClassGuid(out Guid pGuid);
        [PreserveSig] int GetBindName([MarshalAs(UnmanagedType.LPWStr)] out string ppszwBindName);
    }

    #region Network connections (netshell)

    internal enum NETCONMGR_ENUM_FLAGS
    {
        NCME_DEFAULT = 0
    }

    internal enum NETCON_MEDIATYPE
    {
        NCM_NONE = 0,
        NCM_DIRECT,
        NCM_ISDN,
        NCM_LAN,
        NCM_PHONE,
        NCM_TUNNEL,
        NCM_PPPOE,
        NCM_BRIDGE,
        NCM_SHAREDACCESSHOST_LAN,
        NCM_SHAREDACCESSHOST_RAS
    }

    [Flags]
    internal enum NETCON_CHARACTERISTIC_TYPE : uint
    {
        /// NCCF_BRIDGED: the connection is a member of a network bridge
        NCCF_BRIDGED_MEDIA = 0x200
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct NETCON_PROPERTIES
    {
        public Guid guidId;
        public IntPtr pszwName;
        public IntPtr pszwDeviceName;
        public int Status;
        public NETCON_MEDIATYPE MediaType;
        public uint dwCharacter;
        public Guid clsidThisObject;
        public Guid clsidUiObject;
    }

    [ComImport, Guid("C08956A2-1CD3-11D1-B1C5-00805FC1270E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface INetConnectionManager
    {
        [PreserveSig] int EnumConnections(NETCONMGR_ENUM_FLAGS Flags, out IEnumNetConnection ppEnum);
    }

    [ComImport, Guid("C08956A0-1CD3-11D1-B1C5-00805FC1270E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IEnumNetConnection
    {
        [PreserveSig] uint Next(uint celt, [MarshalAs(UnmanagedType.IUnknown)] out object rgelt, out int pceltFetched);
        [PreserveSig] uint Skip(uint celt);
        [PreserveSig] uint Reset();
    }

    [ComImport, Guid("C08956A1-1CD3-11D1-B1C5-00805FC1270E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface INetConnection
    {
        [PreserveSig] uint Connect();
        [PreserveSig] uint Disconnect();
        [PreserveSig] uint Delete();
        [PreserveSig] uint Duplicate([MarshalAs(UnmanagedType.LPWStr)] string pszwDuplicateName, out INetConnection ppCon);
        [PreserveSig] uint GetProperties(out IntPtr ppProps);
    }

    #endregion

    /// RAS device enumeration (rasapi32)
    internal static class RasInterop
    {
        [DllImport("rasapi32.dll", CharSet = CharSet.Unicode)]
        public static extern int RasEnumDevices(IntPtr lpRasDevInfo, ref int lpcb, ref int lpcDevices);
    }
}
