/*
 * Declares a translator contract with three Convert overloads. Two turn engine event arguments
 * into client event arguments, and one turns a client usage-meter registration argument into its
 * engine form.
 */
using System;
using EngineDefs = sydeTix.EngineDefinitions;
using ClientDefinitions = sydeTix.ClientDefinitions;
using Constants = sydeTix.Constants;

namespace sydeTix.NetworkTranslation
{
    public interface IEventTranslator : TranslationBase.ITranslator
    {
        ClientDefinitions.CScannedNetworkArg Convert(EngineDefs.ScannedNetworkArg eArgs);

        ClientDefinitions.CUsageMeterEventArg Convert(EngineDefs.UsageMeterEventArg args);

        EngineDefs.UsageMeterRegEventArg Convert(ClientDefinitions.CUsageMeterRegEventArg cArgs);
    }
}
