namespace sydeTix.Bus
{
    /// <summary>
    /// Who may connect to a bus command pipe: everyone on this machine (system bus) or only the
    /// user that runs the bus (user bus).
    /// </summary>
    public enum CommandPipeAccessPrivillage
    {
        SameUser,
        Everyone,
    }
}
