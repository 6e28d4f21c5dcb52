/*
 * Event that pairs a list of MBNetwork values with an AdapterId, both set once at construction.
 */
using sydeTix.BasicStructs;
using sydeTix.EventDispatchAndSink;
using sydeTix.NetworkStructs;
using System.Collections.Generic;

namespace sydeTix.MB.Events
{
  public class MBNetworksAvailableEvent : AbstractMobilityEngineEvent
  {
    public readonly List<MBNetwork> MBNetworkList;
    public readonly AdapterId DeviceId;

    /// <summary>
    /// Keeps the caller's list reference without copying, so later changes to that list show
    /// through this event.
    /// </summary>
    public MBNetworksAvailableEvent(List<MBNetwork> networks, AdapterId device)
    {
      MBNetworkList = networks;
      DeviceId = device;
    }
  }
}
