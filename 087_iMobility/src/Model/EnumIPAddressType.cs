using System.Linq;

namespace iMobility.Model
{
    /// <summary>
    /// Dynamic is 0, so a default EnumIPAddressType means DHCP.
    /// </summary>
    public enum EnumIPAddressType
    {
        /// <summary>
        /// This is a value indicating that the device gets the IP address (or network settings) from a DHCP server
        /// </summary>
        Dynamic = 0,

        /// <summary>
        /// This is a value indicating that the device gets the IP address (or network settings), which are static
        /// </summary>
        Static = 1
    }
}
