/*
 * Default hosting context; starting with an empty, non-null list lets the commands add hosts to it
 * and walk it without hitting their null exit.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace sydeTix.qualeRex
{
    public class WCFHostingContext : IWCFHostingContext
    {
        public WCFHostingContext()
        {
            HostedServiceList = new List<ServiceHost>();
        }

        public List<ServiceHost> HostedServiceList { get; set; }
    }
}
