/*
 * Key names for the INI file. RetrieveParameters matches keys that contain these names, so a
 * suffixed key still maps to its tag.
 */
namespace sydeTix.WebAuthConfigDefs
{
    public abstract class IniTags
    {
        public const string WebVPNUrl = "WebVPNUrl";
        public const string WebPageLoginControl = "WebPageLoginControl";
        public const string WebPageLogoutControl = "WebPageLogoutControl";
        public const string WebPageErrorControl = "WebPageErrorControl";
        public const string SSLVPNDeviceName = "SSLVPNDeviceName";
    }
}
