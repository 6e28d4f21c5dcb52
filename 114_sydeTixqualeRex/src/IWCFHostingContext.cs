/*
 * Declares the shared holder through which commands reach the list of service hosts.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace sydeTix.qualeRex
{
    public interface IWCFHostingContext
    {
        List<ServiceHost> HostedServiceList { get; set; }
    }
}
