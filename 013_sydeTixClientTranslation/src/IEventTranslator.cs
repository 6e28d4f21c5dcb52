/*
 * Declares how engine event arguments become client event arguments, with one Convert overload per
 * event type, on top of the base ITranslator contract.
 */
using sydeTix.ClientDefinitions;
using sydeTix.EngineDefinitions;
using sydeTix.TranslationBase;

namespace sydeTix.ClientTranslation
{
    public interface IEventTranslator : ITranslator
    {
        CClientUpdateEventArg Convert(ClientUpdateEventArg src);
        CConfigFileUpdatedEvent Convert(ConfigFileUpdatedEvent src);
        CPluginPipeArg Convert(PluginPipeArg src);
        CAcaProgressEventArg Convert(AcaProgressEventArg src);
        CProvisionProgressEventArg Convert(ProvisionProgressEventArg src);
    }
}
