// Stand-in for the NetFwTypeLib COM interop assembly (the Windows Firewall type library,
// hnetcfg.dll), which no package registry serves. Only the members the code calls; the objects
// come from Windows by ProgID ("HNetCfg.FWPolicy2", "HNetCfg.FwMgr"), which does not exist here.
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    public enum NET_FW_PROFILE_TYPE2_
    {
        NET_FW_PROFILE2_DOMAIN = 1,
        NET_FW_PROFILE2_PRIVATE = 2,
        NET_FW_PROFILE2_PUBLIC = 4
    }

    [ComImport, Guid("98325047-C671-4174-8D81-DEFCD3F03186"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwPolicy2
    {
        int CurrentProfileTypes { get; }
        bool get_FirewallEnabled(NET_FW_PROFILE_TYPE2_ profileType);
    }

    [ComImport, Guid("F7898AF5-CAC4-4632-A2EC-DA06E5111AF2"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    [ComImport, Guid("D46D2478-9AC9-4008-9DC7-5563CE5536CC"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    [ComImport, Guid("174A0DDA-E9F9-449D-993B-21AB667CA456"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INetFwProfile
    {
        bool FirewallEnabled { get; }
    }
}
