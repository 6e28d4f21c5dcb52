/*
 * Stores a profile's connection behaviour: a wait timeout, reconnect attempts, teardown, tunnel
 * monitoring with a poll interval, disconnecting when the network switches, and running hidden.
 * Most settings come as a pair of a permission flag and a value, such as AllowAutoReconnect and
 * AutoReconnect. All values share one private struct, so CopyFrom copies them with one assignment
 * and Equals compares them with one call. Clone builds a new instance and fills it through
 * CopyFrom.
 */
using System;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    internal class VPNConfigConnectivityOptions : BaseModel, IEquatable<VPNConfigConnectivityOptions>
    {
        /// <summary>
        /// Only bool and int fields live here, so copying the struct copies every setting fully,
        /// with no shared references.
        /// </summary>
        private SimpleFields _fields;

        /// <summary>
        /// The permission flag and its paired value are stored independently; nothing here stops
        /// AutoReconnect from being true while AllowAutoReconnect is false.
        /// </summary>
        public bool AllowWaitConnectionTimeout
        {
            get { return _fields.AllowWaitConnectionTimeout; }
            set { SetValue(ref _fields.AllowWaitConnectionTimeout, value, PN.AllowWaitConnectionTimeout); }
        }
        
        /// <summary>
        /// No range check is made, so zero or negative timeouts are stored as given; their units
        /// are not defined in this class.
        /// </summary>
        public int WaitConnectionTimeout
        {
            get { return _fields.WaitConnectionTimeout; }
            set { SetValue(ref _fields.WaitConnectionTimeout, value, PN.WaitConnectionTimeout); }
        }

        public bool AllowAutoReconnect
        {
            get { return _fields.AllowAutoReconnect; }
            set { SetValue(ref _fields.AllowAutoReconnect, value, PN.AllowAutoReconnect); }
        }

        public bool AutoReconnect
        {
            get { return _fields.AutoReconnect; }
            set { SetValue(ref _fields.AutoReconnect, value, PN.AutoReconnect); }
        }
        
        /// <summary>
        /// NumberOfAttempts is kept whatever AutoReconnect holds; turning reconnect off leaves the
        /// old count in place.
        /// </summary>
        public int NumberOfAttempts
        {
            get { return _fields.NumberOfAttempts; }
            set { SetValue(ref _fields.NumberOfAttempts, value, PN.NumberOfAttempts); }
        }

        public bool AllowAutoTeardown
        {
            get { return _fields.AllowAutoTeardown; }
            set { SetValue(ref _fields.AllowAutoTeardown, value, PN.AllowAutoTeardown); }
        }

        public bool AutoTeardown
        {
            get { return _fields.AutoTeardown; }
            set { SetValue(ref _fields.AutoTeardown, value, PN.AutoTeardown); }
        }

        public bool AllowTunnelMonitoring
        {
            get { return _fields.AllowTunnelMonitoring; }
            set { SetValue(ref _fields.AllowTunnelMonitoring, value, PN.AllowTunnelMonitoring); }
        }

        public bool TunnelMonitoring
        {
            get { return _fields.TunnelMonitoring; }
            set { SetValue(ref _fields.TunnelMonitoring, value, PN.TunnelMonitoring); }
        }

        /// <summary>
        /// Stored independently of TunnelMonitoring, with no bounds applied.
        /// </summary>
        public int MonitoringPollInterval
        {
            get { return _fields.MonitoringPollInterval; }
            set { SetValue(ref _fields.MonitoringPollInterval, value, PN.MonitoringPollInterval); }
        }
        
        public bool AllowDisconnectOnNetworkSwitch
        {
            get { return _fields.AllowDisconnectOnNetworkSwitch; }
            set { SetValue(ref _fields.AllowDisconnectOnNetworkSwitch, value, PN.AllowDisconnectOnNetworkSwitch); }
        }

        public bool DisconnectOnNetworkSwitch
        {
            get { return _fields.DisconnectOnNetworkSwitch; }
            set { SetValue(ref _fields.DisconnectOnNetworkSwitch, value, PN.DisconnectOnNetworkSwitch); }
        }

        public bool AllowRunHidden
        {
            get { return _fields.AllowRunHidden; }
            set { SetValue(ref _fields.AllowRunHidden, value, PN.AllowRunHidden); }
        }

        public bool RunHidden
        {
            get { return _fields.RunHidden; }
            set { SetValue(ref _fields.RunHidden, value, PN.RunHidden); }
        }

        public void CopyFrom(VPNConfigConnectivityOptions other)
        {
            // A null other throws here, before BaseModel state is touched.
            _fields = other._fields; 
            // BaseModel state is copied after the settings struct.
            base.CopyFrom(other);
        }

        public override object Clone()
        {
            // CopyFrom alone decides what a clone holds, so a new field needs only a struct member
            // to be cloned.
            var clone = new VPNConfigConnectivityOptions();
            clone.CopyFrom(this);
            return clone;
        }

        private struct SimpleFields
        {
            public bool AllowWaitConnectionTimeout;
            public int WaitConnectionTimeout;
            public bool AllowAutoReconnect;
            public bool AutoReconnect;
            public int NumberOfAttempts;
            public bool AllowAutoTeardown;
            public bool AutoTeardown;
            public bool AllowTunnelMonitoring;
            public bool TunnelMonitoring;
            public int MonitoringPollInterval;
            public bool AllowDisconnectOnNetworkSwitch;
            public bool DisconnectOnNetworkSwitch;
            public bool AllowRunHidden;
            public bool RunHidden;
        }
        
        // Need to overide the following methods becasue of this implementation using struct which is value type.
        #region Equals, GetHashCode
        public bool Equals(VPNConfigConnectivityOptions other)
        {
            // Two instances are equal when every struct field matches; for example,
            // MonitoringPollInterval of 30 against 60 makes them unequal, and BaseModel state is
            // not compared.
            return other != null && _fields.Equals(other._fields);
        }

        public override bool Equals(object obj)
        {
            // A non-matching type becomes null through the cast and yields false.
            return Equals(obj as VPNConfigConnectivityOptions);
        }

        public override int GetHashCode()
        {
            // The constant keeps hashing consistent with the changeable field-based Equals, though
            // all instances then share one hash bucket.
            return 1;
        }
        #endregion
    }
}
