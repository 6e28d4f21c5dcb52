namespace sydeTix.Constants
{
    /// <summary>
    /// Names of the engine's device-state update events.
    /// </summary>
    public enum EnumMobilityEngineEvent
    {
        UpdateSIMState,
        UpdateMBRadioState
    }
}
