/*
 * Marker event types with no data. The state machine picks transitions by event type through
 * AddTransition<T>. The five power events share PowerModesEvent, while the four profile-reload
 * events derive directly from AbstractMobilityEngineEvent.
 */
using sydeTix.EventDispatchAndSink;

namespace sydeTix.MobilityServiceBootstrap
{
    internal class PowerModesEvent : AbstractMobilityEngineEvent
    {
    }

    internal class SuspendEvent : PowerModesEvent
    {
    }

    internal class ShutdownEvent : PowerModesEvent
    {
    }

    internal class LogoffEvent : PowerModesEvent
    {
    }

    internal class WakeUpEvent : PowerModesEvent
    {
    }

    internal class StopEvent : PowerModesEvent
    {
    }

    /// <summary>
    /// Posted to start a reload, and its "ProfileReloaded" counterpart is posted when the reload
    /// state is entered to finish it.
    /// </summary>
    internal class DeactivationReloadProfileEvent : AbstractMobilityEngineEvent
    {
    }

    internal class DeactivationProfileReloadedEvent : AbstractMobilityEngineEvent
    {
    }

    internal class ActivationReloadProfileEvent : AbstractMobilityEngineEvent
    {
    }

    internal class ActivationProfileReloadedEvent : AbstractMobilityEngineEvent
    {
    }
}
