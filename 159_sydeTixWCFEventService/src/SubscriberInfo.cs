/*
 * Pairs a subscriber's callback channel with its subscription metadata.
 */
namespace sydeTix.WCFEventService {
  internal class SubscriberInfo<T, U>
    where T : class
    where U : class {
    public T Subscriber { get; set; }
    public U Metadata { get; set; }
  }
}
