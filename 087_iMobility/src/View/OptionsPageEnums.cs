using System.Linq;

namespace iMobility.View
{
    /// <summary>
    /// This enum specifies the options pages that are hosted in the
    /// Nav Choices widget.  Default shows the Preference page - Display tab
    /// </summary>
    public enum EnumOptionsPage : int
    {
        /// <summary>
        /// Values count up from Blank = 0 in listed order, so inserting a page renumbers every page
        /// after it, for example DSL_Settings is 22.
        /// </summary>
        Blank = 0,
        Preferences_Display,
        Preferences_AutoConnect,
        Preferences_Token,
        Preferences_VPN,
        Preferences_QuickLaunch,
        Preferences_NetworkProfiles,
        Accounts_Account,
        Usage_Stats,
        Usage_ConnectionHistory,
        Usage_Limits,
        Usage_Meter,
        MB_Devices,
        MB_SIM,
        MB_Networks,
        Wifi_Devices,                   // Renamed from Wifi_Networks
        Wifi_PersonalNetworks,
        Wifi_CampusNetworks,
        Ethernet_Devices,
        Dial_Devices,
        Dial_Settings,
        DSL_Devices,
        DSL_Settings                    // New to support DSL Stacker
    }

    /// <summary>
    /// This enum specifies which Expander should be selected when
    /// the Options window is displayed
    /// </summary>
    public enum EnumOptionsExpander : int
    {
        /// <summary>
        /// Default is zero; the other expanders follow in listed order, so DSL is 8.
        /// </summary>
        Default = 0,
        Preferences,
        Accounts,
        Usage,
        MB,
        Wifi,
        Ethernet,
        Dial,
        DSL // New to support DSL Stacker
    }
}
