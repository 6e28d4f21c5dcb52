using System.Collections.Generic;
using sydeTix.PolicyEnforcer.Config;

namespace sydeTix.PolicyEnforcer
{
    /// <summary>
    /// Supported security products of one security interface, keyed by vendor name.
    /// </summary>
    public class ProductSection : Dictionary<string, SecurityProduct[]>
    {
        /// <summary>
        /// Empty; exists to give the dictionary type a name.
        /// </summary>
        public ProductSection()
        {
        }
    }
}
