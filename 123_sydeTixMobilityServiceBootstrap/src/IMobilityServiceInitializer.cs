/*
 * Lifecycle hooks a subsystem initializer implements: start, stop, resume and startup-complete.
 */
namespace sydeTix.MobilityServiceBootstrap
{
    public interface IMobilityServiceInitializer
    {
        void DoInitialise();
        void DoUnInitialise(bool isStoppingService);
        void DoReinitializeOnResume();

        void SystemInitializationComplete();
    }
}
