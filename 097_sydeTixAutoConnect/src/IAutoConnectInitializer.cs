/*
 * Declares a three-method contract: Start, Stop with a Boolean flag, and
 * SystemInitializationComplete.
 */
using System;

namespace sydeTix.AutoConnect
{
    public interface IAutoConnectInitializer
    {
        void Start();
        void Stop(Boolean isStoppingService);

        void SystemInitializationComplete();
    }
}
