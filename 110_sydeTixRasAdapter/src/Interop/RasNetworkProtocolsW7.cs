/*
 * Adds an IPv6 flag to the network protocol flags and lets a caller copy the four flags into a new
 * instance.
 */
using System;

namespace sydeTix.RasAdapter.Interop
{
    [Serializable]
    internal class RasNetworkProtocolsW7 : RasNetworkProtocols
    {
        public bool IPv6 { get; set; }

        public object Clone()
        {
            return new RasNetworkProtocolsW7()
            {
                NetBeui = this.NetBeui,
                Ipx = this.Ipx,
                IP = this.IP,
                IPv6 = this.IPv6
            };
        }
    }
}
