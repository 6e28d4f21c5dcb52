namespace sydeTix.PolicyEnforcer
{
    /// <summary>
    /// What a check command returns to the bus; a known-app condition fails on any nonzero code.
    /// </summary>
    public enum CheckReturnCode
    {
        Compliant = 0,
        NonCompliant = 1
    }
}
