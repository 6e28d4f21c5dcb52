/*
 * Declares a start/stop contract; Stop says whether the whole service is stopping.
 */
namespace sydeTix.ConnPolicy
{
    public interface IConnectionPolicyInitializer
    {
        void Start();
        void Stop(bool isStoppingService);
    }
}
