/*
 * Lists the outcomes that closing or logging off can report.
 */
namespace sydeTix.GISTasks
{
    public enum GisCloseResult
    {
        InternalError,
        LogoffNotNeeded,
        LogoffSuccess,
        LogoffFailure,
        LogoffHttpError,
        UnexpectedLogoffEvent
    }
}
