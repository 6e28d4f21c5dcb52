/*
 * Extends the RAS connection status with a local and a remote IP address and a sub-state. Each is
 * a plain field behind a property that outside code can read but only code in this assembly can
 * set.
 */
using System;
using System.Net;
using sydeTix.RasAdapter.RasDef;
using sydeTix.Constants;


namespace sydeTix.RasAdapter.Interop
{
    [Serializable]
    [System.Diagnostics.DebuggerDisplay("PhoneNumber = {PhoneNumber}, ConnectionState = {ConnectionState}")]
    internal class RasConnectionStatusW7 : RasConnectionStatus
    {
        private IPAddress _localEndPoint;
        public IPAddress LocalEndPoint
        {
            get
            {
                return _localEndPoint;
            }
            internal set
            {
                _localEndPoint = value;
            }
        }

        private IPAddress _remoteEndPoint;
        public IPAddress RemoteEndPoint
        {
            get
            {
                return _remoteEndPoint;
            }
            internal set
            {
                _remoteEndPoint = value;
            }
        }
        /// <summary>
        /// Sub-state kept apart from the base ConnectionState that the debugger display shows.
        /// </summary>
        private RasConnectionSubState _connectionSubState;
        public RasConnectionSubState ConnectionSubState
        {
            get
            {
                return _connectionSubState;
            }
            internal set
            {
                _connectionSubState = value;
            }
        }
    }
}
