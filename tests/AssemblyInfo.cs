// The parts keep process-wide state (the event dispatcher, the log, the registry's active profile),
// so the test classes run one after the other.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
