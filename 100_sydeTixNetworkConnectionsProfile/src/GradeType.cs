/*
 * Three grade levels, with High as the lowest underlying value.
 */
namespace sydeTix.NetworkConnectionsProfiler
{
	public enum GradeType {
		High,
		Average,
		Low
	}
}
