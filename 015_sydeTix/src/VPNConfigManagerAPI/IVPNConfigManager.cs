using System.Collections.Generic;
using sydeTix.Constants;
using sydeTix.EngineDefinitions;

namespace sydeTix.VPNConfigManagerAPI
{
    /// <summary>
    /// The user's VPN configuration (VPNConnectionConfigEx.XML and AccountsEx.XML): the VPN
    /// clients offered, the one configured, and reading and saving it.
    /// </summary>
    public interface IVPNConfigManager
    {
        Dictionary<EnumVPNType, string> SupportedVPNs { get; }

        EnumVPNType ConfiguredType { get; }

        IVPNConfig GetConfigured();

        IVPNConfig GetConfiguration(EnumVPNType vpnType);

        bool SaveConfiguration(IVPNConfig vpnConfig);
    }
}
