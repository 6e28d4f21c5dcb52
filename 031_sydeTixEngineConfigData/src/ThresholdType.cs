/*
 * Names how a usage threshold is measured; Unknown is the default value.
 */
namespace sydeTix.EngineConfigData
{
    public enum ThresholdType
    {
        Unknown,
        ByBytesUsed,
        ByTimeInterval
    };

}
