using sydeTix.ConfigMgr;
using sydeTix.Constants;
using System;

namespace sydeTix.CMPolicyMgr
{
    /// <summary>
    /// Lifecycle shared by every policy: Initialize with its Policy, Stop per media type with a
    /// reason, then Uninitialize.
    /// </summary>
    public interface ICMPolicyImpl
    {
        /// <summary>
        /// Initializes a policy
        /// </summary>
        /// <returns>true if no errors occured while initializing, false otherwise</returns>
        /// <exception cref="Exception">Any exceptions that derived class wants to report</exception>
        bool Initialize(Policy p);

        /// <summary>
        /// Uninitializes a policy
        /// </summary>
        /// <returns>true if no errors occured while uninitializing, false otherwise</returns>
        /// <exception cref="Exception">Any exceptions that derived class wants to report</exception>
        bool Uninitialize();

        /// <summary>
        /// Stops a policy
        /// </summary>
        /// <returns>true if no errors occured while stopping, false otherwise</returns>
        bool Stop(EnumMediaType mediaType, EnumPolicyStopReason reason);

    }
}
