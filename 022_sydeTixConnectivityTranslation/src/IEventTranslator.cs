namespace sydeTix.ConnectivityTranslation
{
    using sydeTix.ClientDefinitions;
    using sydeTix.EngineDefinitions;
    using sydeTix.TranslationBase;
    using System;

    /// <summary>
    /// This Event Translator supports translating the event between events in Engine Layer and events in Client App layer
    /// </summary>
    public interface IEventTranslator : ITranslator
    {
        /// <summary>
        /// Convert system event into a structure that App (clients) can understand
        /// </summary>
        /// <param name="args">Engine event</param>
        /// <returns>Intermediate event on CApp level</returns>
        CConnectivityEventArg Convert(ConnectivityEventArg args);

        /// <summary>
        /// Convert Connection Quality Event into what App (clients) can understand
        /// </summary>
        /// <param name="args">Engine Event</param>
        /// <returns>Intermediate event on CApp level</returns>
        CConnectionQualityEventArg Convert(ConnectionQualityEventArg args);
    }
}
