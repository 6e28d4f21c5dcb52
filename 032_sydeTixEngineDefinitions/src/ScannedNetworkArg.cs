/*
 * An event carrying a scan result: a list of OpenMobileNetwork entries and a count of new
 * networks, with Name giving the runtime type name. The list starts empty, and the setter takes
 * the caller's list by reference. NewNetworkCount is stored as set, not counted from the list.
 */
using System.Collections.Generic;
using sydeTix.EventDispatchAndSink;
namespace sydeTix.EngineDefinitions
{
    public class ScannedNetworkArg : AbstractTransactionEvent, IBaseEventArg
    {
        private List<OpenMobileNetwork> networkList = new List<OpenMobileNetwork>();

        public List<OpenMobileNetwork> AvailableNetwork
        {
            get
            {
                return this.networkList;
            }
            set
            {
                this.networkList = value;
            }
        }

        public override string Name
        {
            get
            {
                return this.GetType().Name;
            }
        }

        private int newNetworkCount;

        public int NewNetworkCount
        {
            get
            {
                return this.newNetworkCount;
            }
            set
            {
                this.newNetworkCount = value;
            }
        }
    }
}
