using sydeTix.EngineDefinitions;

namespace sydeTix.ConfigMgr
{
    /// <summary>
    /// Progress and notifications of a client (configuration) update.
    /// </summary>
    public delegate void ClientUpdateCallback(ClientUpdateEventArg updateEventArg);

    /// <summary>
    /// The configuration files an update replaced.
    /// </summary>
    public delegate void ConfigFileUpdatedEventCallback(ConfigFileUpdatedEvent updateEventArg);

    /// <summary>
    /// Web wizard activation data was loaded.
    /// </summary>
    public delegate void WebWizardActivationDataLoadedCallback();
}
