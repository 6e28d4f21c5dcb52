using sydeTix.Constants;
using sydeTix.Presentation.ComponentModel;

namespace iMobility.Model
{
    /// <summary>
    /// Represents a network-profile rule.
    /// </summary>
    public class NtwkProfRule : BaseModel
    {
        #region Fields

        private NtwkProfCriteria _criteria;

        private string _profileName;

        #endregion

        #region Constructor

        /// <summary />
        public NtwkProfRule()
        {
            // Criteria always starts non-null, which CopyFrom relies on when it clones
            // other._criteria.
            Criteria = new NtwkProfCriteria();
        }

        /// <summary />
        public NtwkProfRule(string networkName, EnumMediaType media, string profileName)
        {
            Criteria = new NtwkProfCriteria(networkName, media);
            ProfileName = profileName;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the criteria of this rule.
        /// </summary>
        public NtwkProfCriteria Criteria
        {
            get { return _criteria; }
            set { SetValue(ref _criteria, value, "Criteria"); }
        }

        /// <summary>
        /// Gets or sets the name of the profile to activate if the criteria keys in the same turn.
        /// </summary>
        public string ProfileName
        {
            get { return _profileName; }
            set { SetValue(ref _profileName, value, "ProfileName"); }
        }

        #endregion

        #region Method

        /// <inheritdoc />
        public override object Clone()
        {
            var clone = new NtwkProfRule();
            clone.CopyFrom(this);
            return clone;
        }

        /// <summary>
        /// Sets values from another NtwkProfRule.
        /// </summary>
        /// <param name="other">Another NtwkProfRule to copy values from.</param>
        public void CopyFrom(NtwkProfRule other)
        {
            _profileName = other._profileName;
            // Criteria is deep-cloned, so editing the copy's criteria does not change the source.
            // The fields are written directly, so no change notifications are raised.
            _criteria = (NtwkProfCriteria) other._criteria.Clone();
            base.CopyFrom(other);
        }

        #endregion
    }
}
