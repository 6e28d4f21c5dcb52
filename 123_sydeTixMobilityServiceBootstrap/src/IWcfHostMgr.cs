namespace sydeTix.MobilityServiceBootstrap
{
    /// <summary>
    /// Owns the lifetime of the WCF host. Start is called before Close.
    /// </summary>
    public interface IWcfHostMgr
    {
        // Obtain Service Host and open WCF service
        void Start();
        // Close base Service and Host
        void Close();
    }
}
