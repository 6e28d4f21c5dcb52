using sydeTix.EventDispatchAndSink;

namespace sydeTix.EngineDefinitions
{
    /// <summary>
    /// The event fired when user policy is updated
    /// </summary>
    public class UserPolicyUpdateEvent : AbstractMobilityEngineEvent
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public UserPolicyUpdateEvent()
            : base()
        {
        }
    }
}
