namespace sydeTix.Constants
{
	/// <summary>
	/// What the software manager makes of a software spec, returned as the result of its reload
	/// message. The software manager names each value by the spec it compared, the update agent by
	/// what the profile update does next; zero (no handler, no change) lets the profile update go on.
	/// </summary>
	public enum EnumSoftwareSpecMatchResult
	{
		/// <summary>The spec brings no change to the installed client.</summary>
		RedundantSpecFile = 0,
		Equal = RedundantSpecFile,
		/// <summary>The spec is new and was queued: the software update must finish first.</summary>
		Matched = 1,
		Failed = Matched,
		SoftwareUpdateDisabled = 2,
		SWSpecUpdateDisabled = SoftwareUpdateDisabled,
	}
}
