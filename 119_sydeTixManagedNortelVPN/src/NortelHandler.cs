using System;
using System.Collections.Generic;


namespace sydeTix.ManagedNortelVPN
{
    /// <summary>
    /// Use Abstract class, instead of Interface, because 
    /// Interface cannot contain member fields.
    /// </summary>
    public abstract class NortelHandler
    {
        /// <summary>
        /// Thie dictionary MUST contain the following keys:
        /// SelectedDestination -
        /// InitialUserName -
        /// DefaultDestination -
        /// InitialUserPassword -
        /// GroupId - 
        /// GroupPassword - 
        /// AuthenticationType - 
        /// UserProfile - ipsec-oldver-over-ssl, ipsec-new-over-ssl, ipsec-win8, ssl, connprofile-newver
        /// </summary>
        protected Dictionary<String, String> connectionParams;
        /// <summary>
        /// Write-only. Both handlers read connectionParams inside Connect(), so the dictionary must
        /// be assigned before Connect() is called; a null value makes Connect() fail.
        /// </summary>
        public Dictionary<String, String> ConnectionParams { set { connectionParams = value; } }
    }
}
