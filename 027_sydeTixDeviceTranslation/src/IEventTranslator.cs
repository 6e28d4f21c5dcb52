/*
 * Declares the engine-to-client event conversions as overloads of one Convert name, so the
 * argument's static type selects the mapping. EventTranslator implements them.
 */
using System;
using sydeTix.TranslationBase;
using sydeTix.EngineDefinitions;
using sydeTix.ClientDefinitions;

namespace sydeTix.DeviceTranslation
{
    public interface IEventTranslator : ITranslator
    {
        CDeviceEventArg Convert(DeviceEventsArg eArgs);
        CNetworkStatisticsEventArg Convert(NetworkStatisticsArg eArgs);
        CSIMEventArg Convert(EngineSIMEventArg eArgs);
        CSMSEventArg Convert(SMSEventArg eArgs);
        CMBRadioEventArg Convert(EngineMBRadioEventArg eArgs);
    }
}
