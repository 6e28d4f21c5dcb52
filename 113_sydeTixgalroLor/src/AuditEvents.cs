namespace sydeTix.galroLor
{
    public enum AuditStatusType
    {
        Success, Fail
    }

    public enum AuditGroupType
    {
        Configuration, Binary, Policy
    }

    public enum AuditDescriptionType
    {
        Validation, Missing, Execution
    }

    public enum ApplicationType
    {
        VPN, ROP
    }

    /// <summary>
    /// Session stage of an application record; stages can be chained.
    /// </summary>
    [System.Flags]
    public enum StageType
    {
        Trial = 1,
        Install = 2
    }

    /// <summary>
    /// What launched the application of an application record.
    /// </summary>
    public enum LaunchType
    {
        NA
    }

    /// <summary>
    /// App namespace connection status 
    /// </summary>
    public enum AppConnectionStatus
    {
        Unknown = 0,
        Success = 1,
        Fail = 2
    }

    /// <summary>
    /// App namespace connection status code
    /// </summary>
    public enum AppConnectionStatusCode
    {
        Unknown = 0,
        Success = 1,
        CancelledByUser = 2,
        DroppedByPolicy = 3,
        AuthenticationFailed = 4,
        InvalidConfiguration = 5,
        ConnectionTimeOut = 6,
        InternalVPNError = 7,
        VPNUnmonitored = 8
    }

    /// <summary>
    /// App namespace disconnect reason code
    /// </summary>
    public enum AppDisconnectReasonCode
    {
        Unknown = 0,
        DisconnectedByUser = 1,
        DisconnectedByPolicy = 2
    }
}
