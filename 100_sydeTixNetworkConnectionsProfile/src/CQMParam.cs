

/*
 * Bundles a thread name with adapter properties, monitor overrides, quality settings and
 * speed-test settings in one mutable parameter object.
 */
namespace sydeTix.NetworkConnectionsProfiler
{
    class CQMParam
    {
        public string ThreadName { get; set; }
        public ConnectedAdapterProperties CAP { get; set; }
        public Overrides MonitorOverrides { get; set; }
        public Quality QualityConfig { get; set; }
        public SpeedTestConfig SpeedTestParams { get; set; }
    }
}
