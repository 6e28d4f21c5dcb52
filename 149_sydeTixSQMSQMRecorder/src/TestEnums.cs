namespace sydeTix.SQM.SQMRecorder
{
    /// <summary>
    /// Result of a test
    /// </summary>
    public enum TestResult : int
    {
        /// <summary>
        /// The numeric values are fixed explicitly, so reordering the members does not change them.
        /// </summary>
        Success = 0,
        Failed = 1,
        Cancelled = 2,
    }

    /// <summary>
    /// How a test was started
    /// </summary>
    public enum TestType : int
    {
        /// <summary>
        /// The numeric values are fixed explicitly.
        /// </summary>
        Manual = 0,
        Auto = 1,
    }
}
