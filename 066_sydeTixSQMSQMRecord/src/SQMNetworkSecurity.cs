namespace sydeTix.SQM.SQMRecord
{
    /// <summary>
    /// Utility class to get the media security mode
    /// Helper Function
    /// </summary>
    public static class SQMNetworkSecurity
    {
        /// <summary>
        /// Helper function that translates a security type to a readable string
        /// </summary>
        /// <param name="securityType">a long security mode as an integer</param>
        /// <returns></returns>
        public static string GetSecurityMode(long securityType)
        {
            // Returns the decimal digits of the number, for example 4 gives "4". No mapping to a
            // mode name is done.
            return securityType.ToString();
        }
    }
}
