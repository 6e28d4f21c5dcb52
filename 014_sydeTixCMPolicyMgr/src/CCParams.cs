#region Using Directives

using System.Collections.Generic;
using sydeTix.EngineDefinitions;
using sydeTix.ConfigMgr;
using sydeTix.AdapterCommon;

#endregion

namespace sydeTix.CMPolicyMgr
{
    /// <summary>
    /// This parameters object which is passed to each method 
    /// which implement the interfaces or inherited from the BasicImplementation Class.
    /// 
    /// This structure should contain all the basic Informations which required for each of the network
    /// While execution of that particular method.
    /// </summary>
    public class CCParams
    {

        /// <summary>
        /// Property to set and get CurrentEvent.
        /// </summary>
        public EventType CurrentEvent
        {
            get;
            set;

        }
        /// <summary>
        ///To hold the current open network
        /// </summary>
        public OpenMobileNetwork CurrentNetwork
        {
            // Many helpers in CCUtils dereference this without a null check, so it must be set
            // before they are called.
            get;
            set;
        }
        /// <summary>
        /// To hold the current adapter
        /// </summary>
        public GenericAdapter CurrentAdapter
        {
            // Optional for roaming detection and message replacement, but GetAdapterId asserts
            // when it or its Id is missing.
            get;
            set;
        }
        /// <summary>
        /// To hold the network list
        /// </summary>
        public List<OpenMobileNetwork> NetworkList
        {
            // Not read by CCUtils; it is carried for the policy methods that use it.
            get;
            set;
        }
    }
}
