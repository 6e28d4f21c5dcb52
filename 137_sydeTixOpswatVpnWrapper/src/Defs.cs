/*
 * Shared constants: the XML config file name, the plug-in folder used as a fallback path, and the
 * two tunnel-monitoring method values.
 */
namespace sydeTix.OpswatVpnWrapper
{
    public abstract class Defs
    {
        public const string CONFIG_FILENAME = "OpswatShimConfig.xml";
        public const string PLUGIN_FOLDER = @"\Plug-ins\sydeTix.VPNAssistantPlugin\";

        public const string OPSWAT_MONITORING = "opswat";
        public const string CND_MONITORING = "custom";
    }
}
