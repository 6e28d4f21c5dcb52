/*
 * Carries the service name, connection string and credentials for a RAS dial; Clone makes a
 * shallow memberwise copy that shares the same string references.
 */
using System;
using sydeTix.EngineDefinitions;

namespace sydeTix.RasAdapter
{
    /// <summary>
    /// class RasConnectParam
    /// </summary>
    public class RasConnectParam : IRasConnectParam, ICloneable
    {
        public string ServiceName { get; set; }
        public string ConnectionString {get; set;}
        public string UserId {get; set;}
        public string Password { get; set; }
        public string Domain { get; set; }

        #region ICloneable Members

        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }
}
