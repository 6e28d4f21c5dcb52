/*
 * An empty event subclass that carries no data, so only its type marks the policy update.
 */
using sydeTix.EventDispatchAndSink;

namespace sydeTix.EngineDefinitions
{
    public class UserNPPolicyUpdateEvent : AbstractMobilityEngineEvent
    {

    }
}
