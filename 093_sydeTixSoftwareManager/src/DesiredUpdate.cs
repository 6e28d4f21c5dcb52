namespace sydeTix.SoftwareManager
{
    /// <summary>
    /// Desired update description, src and dst profile directory
    /// </summary>
    public class DesiredUpdate
    {
        /// <summary>
        /// Source profile directory
        /// </summary>
        public string SrcProfileDirectory;

        /// <summary>
        /// Destination profile directory
        /// </summary>
        public string DstProfileDirectory;
    }
}
