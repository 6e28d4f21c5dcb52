/*
 * Stores what a profile does when the device is already on the corporate network: two
 * permission/value flag pairs plus a warning message and its message type. All values sit in one
 * private struct, so CopyFrom copies them with one assignment and Equals compares them with one
 * call. Clone builds a new instance and fills it through CopyFrom.
 */
using System;
using sydeTix.Constants;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    internal class VPNConfigCorpNwOptions : BaseModel, IEquatable<VPNConfigCorpNwOptions>
    {
        /// <summary>
        /// One struct holds every setting, which lets CopyFrom and Equals cover any field added to
        /// it automatically.
        /// </summary>
        private SimpleFields _fields;

        public bool AllowVpnOnCorpNetwork
        {
            get { return _fields.AllowVpnOnCorpNetwork; }
            // Each flag is stored on its own; the Allow flags do not constrain their paired values
            // here.
            set { SetValue(ref _fields.AllowVpnOnCorpNetwork, value, PN.AllowVpnOnCorpNetwork); }
        }

        public bool VpnOnCorpNetwork
        {
            get { return _fields.VpnOnCorpNetwork; }
            set { SetValue(ref _fields.VpnOnCorpNetwork, value, PN.VpnOnCorpNetwork); }
        }

        public bool AllowVpnOnCorpNetworkWithMessage
        {
            get { return _fields.AllowVpnOnCorpNetworkWithMessage; }
            set { SetValue(ref _fields.AllowVpnOnCorpNetworkWithMessage, value, PN.AllowVpnOnCorpNetworkWithMessage); }
        }

        public bool VpnOnCorpNetworkWithMessage
        {
            get { return _fields.VpnOnCorpNetworkWithMessage; }
            set { SetValue(ref _fields.VpnOnCorpNetworkWithMessage, value, PN.VpnOnCorpNetworkWithMessage); }
        }

        /// <summary>
        /// WarningMessage may be null or empty; nothing in this class ties it to
        /// VpnOnCorpNetworkWithMessage being set.
        /// </summary>
        public string WarningMessage
        {
            get { return _fields.WarningMessage; }
            set { SetValue(ref _fields.WarningMessage, value, PN.WarningMessage); }
        }

        public EnumMessageType WarningMessageType
        {
            get { return _fields.WarningMessageType; }
            set { SetValue(ref _fields.WarningMessageType, value, PN.WarningMessageType); }
        }

        public void CopyFrom(VPNConfigCorpNwOptions other)
        {
            // The struct copy shares the WarningMessage string reference; a later setter call
            // replaces it on one object only.
            _fields = other._fields; 
            base.CopyFrom(other);
        }

        public override object Clone()
        {
            var clone = new VPNConfigCorpNwOptions();
            clone.CopyFrom(this);
            return clone;
        }

        private struct SimpleFields
        {
            public bool AllowVpnOnCorpNetwork;
            public bool VpnOnCorpNetwork;
            public bool AllowVpnOnCorpNetworkWithMessage;
            public bool VpnOnCorpNetworkWithMessage;
            public string WarningMessage;
            public EnumMessageType WarningMessageType;
        }
        
        #region Equals, GetHashCode
        public bool Equals(VPNConfigCorpNwOptions other)
        {
            // Compares all six struct fields, the message text by content; a null other gives
            // false.
            return other != null && _fields.Equals(other._fields);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as VPNConfigCorpNwOptions);
        }

        public override int GetHashCode()
        {
            // A constant hash stays valid for Equals as fields change, but all instances share one
            // bucket.
            return 1;
        }
        #endregion
    }
}
