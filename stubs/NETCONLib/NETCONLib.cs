// Stand-in for the NETCONLib COM interop assembly (Windows network connections and Internet
// Connection Sharing, hnetcfg.dll), which no package registry serves. Only the members the code
// calls, declared as the type library declares them; without Windows (COM) creating the sharing
// manager throws.
using System.Collections;
using System.Runtime.InteropServices;

namespace NETCONLib
{
    public enum tagNETCON_STATUS
    {
        NCS_DISCONNECTED = 0,
        NCS_CONNECTING = 1,
        NCS_CONNECTED = 2
    }

    public enum tagSHARINGCONNECTIONTYPE
    {
        ICSSHARINGTYPE_PUBLIC = 0,
        ICSSHARINGTYPE_PRIVATE = 1
    }

    [ComImport, Guid("C08956A1-1CD3-11D1-B1C5-00805FC1270E"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface INetConnection
    {
    }

    [ComImport, Guid("F4277C95-CE5B-463D-8167-5662D9BCAA72"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetConnectionProps
    {
        string Guid { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string Name { [return: MarshalAs(UnmanagedType.BStr)] get; }
        string DeviceName { [return: MarshalAs(UnmanagedType.BStr)] get; }
        tagNETCON_STATUS Status { get; }
    }

    [ComImport, Guid("C08956B6-1CD3-11D1-B1C5-00805FC1270E"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetSharingConfiguration
    {
        bool SharingEnabled { get; }
        tagSHARINGCONNECTIONTYPE SharingConnectionType { get; }
        void DisableSharing();
        void EnableSharing(tagSHARINGCONNECTIONTYPE Type);
    }

    [ComImport, Guid("33C4643C-7811-46FA-A89A-768597BD7223"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetSharingEveryConnectionCollection : IEnumerable
    {
        [DispId(-4)]
        new IEnumerator GetEnumerator();
        int Count { get; }
    }

    [ComImport, Guid("C08956B7-1CD3-11D1-B1C5-00805FC1270E"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetSharingManager
    {
        bool SharingInstalled { get; }
        object EnumPublicConnections { [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        object EnumPrivateConnections { [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        INetSharingConfiguration get_INetSharingConfigurationForINetConnection(INetConnection pNetConnection);
        INetSharingEveryConnectionCollection EnumEveryConnection { get; }
        INetConnectionProps get_NetConnectionProps(INetConnection pNetConnection);
    }

    [ComImport, Guid("5C63C1AD-3956-4FF8-8486-40034758315B"), ClassInterface(ClassInterfaceType.None)]
    public class NetSharingManagerClass : INetSharingManager
    {
        public extern bool SharingInstalled { get; }
        public extern object EnumPublicConnections { [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        public extern object EnumPrivateConnections { [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        public extern INetSharingConfiguration get_INetSharingConfigurationForINetConnection(INetConnection pNetConnection);
        public extern INetSharingEveryConnectionCollection EnumEveryConnection { get; }
        public extern INetConnectionProps get_NetConnectionProps(INetConnection pNetConnection);
    }
}
