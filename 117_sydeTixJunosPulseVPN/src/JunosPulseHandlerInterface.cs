using System.Collections.Generic;
using System.Linq;

namespace sydeTix.JunosPulseVPN
{
    /// <summary>
    /// Interface consists of VPN Handlers which will have the functionality of
    /// connecting the VPN and Disconnecting the VPN. Two separate handlers - one for CLI and one for UI
    /// </summary>
    public interface JunosPulseHandlerInterface
    {
        /// <summary>
        /// Implementation of this function in the handler will have the functionality to connect the VPN.
        /// </summary>
        /// <returns></returns>
        int Connect();

        /// <summary>
        /// Implementation of this function in the handler will have the functionality to disconnect the VPN.
        /// </summary>
        /// <returns></returns>
        int Disconnect();

        /// <summary>
        /// Write only property to set the connection parameters that will come from the VPN Wrapper.
        /// </summary>
        Dictionary<string, string> ConnectionParams
        {
            set;
        }

        /// <summary>
        /// The folder used for the interactive Pulse executable; it must be set before Connect is
        /// called.
        /// </summary>
        string JuniperCommonFolder
        {
            set;
        }
        /// <summary>
        /// The folder that holds the command-line launcher; Connect and Disconnect both build their
        /// paths from it.
        /// </summary>
        string JuniperIntegrationFolder
        {
            set;
        }
    }
}
