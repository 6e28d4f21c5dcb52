using System.Linq;
using sydeTix.Constants;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    /// <summary>
    /// Represents the criteria part of a network-profile rule.
    /// </summary>
    public class NtwkProfCriteria : BaseModel
    {
        #region Fields

        private struct SimpleFields
        {
            public string NetworkName;
            public EnumMediaType Media;
        }

        /// <summary>
        /// The network name is held in the struct, so Name and NetworkName share one value.
        /// </summary>
        private SimpleFields _fields = new SimpleFields();

        #endregion

        #region Constructor

        /// <summary />
        public NtwkProfCriteria()
        {
        }
        /// <summary />
        public NtwkProfCriteria(string network, EnumMediaType media)
        {
            NetworkName = network;
            Media = media;
        }

        #endregion

        /// <inheritdoc />
        public override string Name
        {
            // Name maps to NetworkName. Setting it skips SetValue, so no change notification is
            // raised.
            get { return _fields.NetworkName; }
            set { _fields.NetworkName = value; }
        }

        #region Properties

        /// <summary>
        /// Gets or sets the filter string for the network name.
        /// </summary>
        public string NetworkName
        {
            get { return _fields.NetworkName; }
            set { SetValue(ref _fields.NetworkName, value, "NetworkName"); }
        }

        /// <summary>
        /// Gets or sets the NetworkMedia type to filter.
        /// </summary>
        public EnumMediaType Media
        {
            get { return _fields.Media; }
            set { SetValue(ref _fields.Media, value, "Media"); }
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        public override object Clone()
        {
            var clone = new NtwkProfCriteria();
            clone.CopyFrom(this);
            return clone;
        }

        /// <summary>
        /// Sets values from another NtwkProfCriteria.
        /// </summary>
        /// <param name="other">Another NtwkProfCriteria to copy values from.</param>
        public void CopyFrom(NtwkProfCriteria other)
        {
            // A struct copy of a string and an enum, which fully copies this object's own fields.
            _fields = other._fields;
            base.CopyFrom(other);
        }

        #endregion
    }
}
