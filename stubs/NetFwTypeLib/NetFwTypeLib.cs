// Stand-in for the NetFwTypeLib COM interop assembly (the Windows Firewall type library,
// hnetcfg.dll), which no package registry serves. Only the members the code calls; the objects
// come from Windows by ProgID ("HNetCfg.FWPolicy2", "HNetCfg.FwMgr"), which does not exist here.
namespace NetFwTypeLib
{
    public enum NET_FW_PROFILE_TYPE2_
    {
        NET_FW_PROFILE2_DOMAIN = 1,
        NET_FW_PROFILE2_PRIVATE = 2,
        NET_FW_PROFILE2_PUBLIC = 4
    }

    public interface INetFwPolicy2
    {
        int CurrentProfileTypes { get; }
        bool get_FirewallEnabled(NET_FW_PROFILE_TYPE2_ profileType);
    }

    public interface INetFwMgr
    {
        INetFwPolicy LocalPolicy { get; }
    }

    public interface INetFwPolicy
    {
        INetFwProfile CurrentProfile { get; }
    }

    public interface INetFwProfile
    {
        bool FirewallEnabled { get; }
    }
}
