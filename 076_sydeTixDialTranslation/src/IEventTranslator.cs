/*
 * Declares the two engine-to-client event conversions as overloads picked by argument type;
 * EventTranslator implements them under ITranslator.
 */
using System;
using sydeTix.TranslationBase;

namespace sydeTix.DialTranslation
{
    public interface IEventTranslator : ITranslator
    {
        ClientDefinitions.CDialConnectionStatusEventArg Convert(EngineDefinitions.DialConnectionStatusEventArg src);

        ClientDefinitions.CDialSearchEventArg Convert(EngineDefinitions.DialSearchEventArg src);
    }
}
