/*
 * Decides whether a network interface is usable by first checking that it is linked and then
 * testing it according to how its IP address was assigned. A manual address with a gateway must
 * get a successful ping to that gateway, a DHCP address must hold a lease, and an APIPA address
 * always fails.
 */
using System.Net.NetworkInformation;
using sydeTix.Logger;

namespace sydeTix.galroLor
{
    public class AmILinkedUp
    {
        private IAppLog log_ = null;

        public AmILinkedUp()
        {
            log_ = new AppLog("", true);
        }

        public AmILinkedUp(IAppLog log)
        {
            log_ = log;
        }

        // This functions check if the network interface is linked
        public bool AmILinked(NetworkInterface ni)
        {
            log_.TraceEnter();

            bool bRet = false;

            // If the wrapper does not implement the address-properties interface, the as cast
            // gives null and the method returns false.
            INETAdapterAddressProperties NIC = new NETAdapterAddressProperties(ni) as INETAdapterAddressProperties;

            if (NIC != null)
            {
                if (NIC.IsLinkedUp == true)
                {
                    switch (NIC.ENetIPAddressType)
                    {
                        case NETIPAddressType.Manual:
                            if (NIC.DefaultGatewayAddress.ToString() != "0.0.0.0")
                            {
                                // trying to pin the default gateway.
                                INetUtilities net = new NetUtilities();
                                NETUTIL_ERROR_CODES status = net.PingHost(NIC.DefaultGatewayAddress.ToString(), 1);
                                if (status == NETUTIL_ERROR_CODES.NETUTIL_ERROR_NONE)
                                {
                                    bRet = true;
                                }
                            }
                            else
                            {
                                bRet = true;
                            }
                            break;

                        case NETIPAddressType.DHCP:
                            bRet = NIC.HasDHCPLease;
                            break;

                        case NETIPAddressType.APIPA:
                            bRet = false;
                            break;

                        // Any other address type leaves the result false.
                        default:
                            break;
                    }
                }
            }

            log_.TraceExit("Return: {0}", bRet);

            return bRet;
        }
    }
}
