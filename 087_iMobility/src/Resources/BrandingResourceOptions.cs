namespace iMobility.Resources
{
    /// <summary>
    /// None is 0, the value of an unset option.
    /// </summary>
    public enum BrandingResourceOptions
    {
        /// <summary>
        /// No branding
        /// </summary>
        None = 0x00000000,

        /// <summary>
        /// Default, classic style branding
        /// </summary>
        Classic = 0x00000001,

        /// <summary>
        /// Only the title bar
        /// </summary>
        TitleBarOnly = 0x00000002
    }
}
