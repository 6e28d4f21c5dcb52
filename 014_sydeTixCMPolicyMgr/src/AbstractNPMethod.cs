/*
 * Base for network-policy methods: subclasses implement two hooks that take the network parameters
 * by reference, one run when networks are scanned and one when a network is connected.
 */
using sydeTix.ConfigMgr;

namespace sydeTix.CMPolicyMgr
{
	internal abstract class AbstractNPMethod : AbstractMethod, IMethodNPPolicy
	{
		/*-----------------------------------------------------------------------------
			Constructor
		-----------------------------------------------------------------------------*/
		public AbstractNPMethod()
		{}

        /*-----------------------------------------------------------------------------
        Execute     execute the method on network scan
        -----------------------------------------------------------------------------*/
        public abstract bool ExecuteOnScan(ref CCParams networkParams);

        /*-----------------------------------------------------------------------------
        Execute     execute the method on network connect
        -----------------------------------------------------------------------------*/
		public abstract bool ExecuteOnConnect(ref CCParams networkParams);
	}
}
