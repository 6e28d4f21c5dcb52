namespace sydeTix.LogonPolicy
{
    /// <summary>
    /// CommandParams
    /// </summary>
    class CommandParams
    {
    }
}
