using sydeTix.Logger;
using System.Windows.Forms;
namespace iMobility
{
    /// <summary>
    /// This enum is used for the various system tray icons. This is used in the main code, and in the options
    /// to control when the status messages should reflect a change.
    /// </summary>
    public enum EnumSysTrayIcon
    {
        /// <summary>
        /// No status icon has been selected.
        /// </summary>
        None            = 0x00,

        /// <summary>
        /// No networks of any kind are detected.
        /// </summary>
        NoNetworks      = 0x01,

        /// <summary>
        /// The client is in a disconnected state.
        /// </summary>
        Disconnected    = 0x02,

        /// <summary>
        /// The client is in a connected state(either privately or hotspot).
        /// </summary>
        Connected       = 0x03,

        /// <summary>
        /// There is an error that happened while trying to connect.
        /// </summary>
        Error           = 0x04,

        /// <summary>
        /// The client is in a connecting state.
        /// </summary>
        Connecting      = 0x05

    }
}
