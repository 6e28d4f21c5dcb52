/*
 * Declares three public enums that name outcomes of external and general authentication, with one
 * or two members each.
 */
namespace sydeTix.ConnectionsManager
{
    public enum ExternalAuthenticationCloseResult
    {
        LogoffNotNeeded,
    }

    public enum ExternalAuthenticationFailure
    {
        Timeout,
    }

    public enum GeneralAuthenticationFailure
    {
        WrongCredentials,
        Failure,
    }
}
