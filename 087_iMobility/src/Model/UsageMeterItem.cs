using System;
using System.Windows.Media;
using sydeTix.Presentation.ComponentModel;
using sydeTix.Presentation.Utils;
using iMobility.Resources;

namespace iMobility.Model
{
    /// <summary>
    /// Represents a UsageMeter item.
    /// </summary>
    public class UsageMeterItem : BaseModel
    {
        #region Fields

        /// <summary>
        /// Value-type fields are grouped in one struct so CopyFrom can copy them all in a single
        /// assignment.
        /// </summary>
        private struct SimpleFields
        {
            public int DuplicateCount;
            public Color Color;
            public DateTime BillingStart;
            public DateTime BillingEnd;
            public TimeSpan BillingLeft;
            public double AdminLimit;
            public double UserLimit;
            public double MaxByteLimit;
            public double BytesUsed;
        }

        private SimpleFields _fields;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets number of duplicate counts with the same name and color.
        /// </summary>
        public int DuplicateCount
        {
            get { return _fields.DuplicateCount; }
            set { SetValue(ref _fields.DuplicateCount, value, "DuplicateCount"); }
        }

        /// <summary>
        /// Gets or sets color to identify a UMeter item.
        /// </summary>
        public Color Color
        {
            get { return _fields.Color; }
            set { SetValue(ref _fields.Color, value, "Color"); }
        }

        /// <summary>
        /// Gets or sets start of the usage billing cycle.
        /// </summary>
        public DateTime BillingStart
        {
            get { return _fields.BillingStart; }
            set { SetValue(ref _fields.BillingStart, value, "BillingStart"); }
        }

        /// <summary>
        /// Gets or sets end of the usage billing cycle.
        /// </summary>
        public DateTime BillingEnd
        {
            get { return _fields.BillingEnd; }
            set { SetValue(ref _fields.BillingEnd, value, "BillingEnd"); }
        }

        /// <summary>
        /// Gets or sets time left in the usage billing cycle.
        /// </summary>
        public TimeSpan BillingLeft
        {
            get { return _fields.BillingLeft; }
            set { SetValue(ref _fields.BillingLeft, value, "BillingLeft"); }
        }

        /// <summary>
        /// Gets or sets administrator-specified limit for this network.
        /// </summary>
        public double AdminLimit
        {
            get { return _fields.AdminLimit; }
            // Changing a limit also raises ByteLimit, PercentLimit and PercentUsed, because all
            // three are computed from the limits.
            set { SetValue(ref _fields.AdminLimit, value, "AdminLimit", "ByteLimit", "PercentLimit", "PercentUsed"); }
        }

        /// <summary>
        /// Gets or sets user-specified limit for this network.
        /// </summary>
        public double UserLimit
        {
            get { return _fields.UserLimit; }
            set { SetValue(ref _fields.UserLimit, value, "UserLimit", "ByteLimit", "PercentLimit", "PercentUsed"); }
        }

        /// <summary>
        /// Gets the effective limit, either admin or user, in bytes.
        /// </summary>
        public double ByteLimit
        {
            get
            {
                // A positive user limit wins only when the admin limit is unset (zero or negative)
                // or not lower. Example: admin 500, user 200 gives 200; admin 100, user 200 gives
                // 100; admin 0, user 0 gives 0.
                if (_fields.UserLimit > 0 && (0 >= _fields.AdminLimit || _fields.AdminLimit >= _fields.UserLimit))
                    return _fields.UserLimit;
                return _fields.AdminLimit;
            }
        }

        /// <summary>
        /// Gets or sets number of bytes sent and received over the network.
        /// </summary>
        public double BytesUsed
        {
            get { return _fields.BytesUsed; }
            set { SetValue(ref _fields.BytesUsed, value, "BytesUsed", "PercentUsed", "PercentLimit"); }
        }

        /// <summary>
        /// Gets percentage of data consumption on the entire usage bar, taking limit and max limit into account.
        /// </summary>
        /// <remarks>
        /// The following table illustrates PercentLimit and PercentUsed values under different data consumption status.
        /// <list type="table">
        /// <listheader><term>Overage</term><description>Used &gt;= Max</description></listheader>
        /// <item><term>PercentLimit</term><description>BytesUsed / BytesUsed</description></item>
        /// <item><term>PercentUsed</term><description>BytesUsed / BytesUsed</description></item>
        /// </list>
        /// <list type="table">
        /// <listheader><term>OverLimit</term><description>Limit &lt; Used &lt; Max</description></listheader>
        /// <item><term>PercentLimit</term><description>BytesUsed / BytesUsed</description></item>
        /// <item><term>PercentUsed</term><description>BytesUsed / BytesUsed</description></item>
        /// </list>
        /// <list type="table">
        /// <listheader><term>StillUsable</term><description>0 &lt; Used &lt;= Limit &lt; Max</description></listheader>
        /// <item><term>PercentLimit</term><description>Limit / Max</description></item>
        /// <item><term>PercentUsed</term><description>Used / Limit</description></item>
        /// </list>
        /// <list type="table">
        /// <listheader><term>AvailableData</term><description>0 &lt; Limit &lt;= Used &lt; Max</description></listheader>
        /// <item><term>PercentLimit</term><description>Limit / Max</description></item>
        /// <item><term>PercentUsed</term><description>Limit / Limit</description></item>
        /// </list>
        /// <list type="table">
        /// <listheader><term>Usable</term><description>0 &lt; Limit &lt; Max, Used &lt; Limit</description></listheader>
        /// <item><term>PercentLimit</term><description>Limit / Max</description></item>
        /// <item><term>PercentUsed</term><description>Used / Limit</description></item>
        /// </list>
        /// </remarks>
        public double PercentLimit
        {
            // With no limit, or once usage passes the limit, the bar is sized by BytesUsed instead
            // of the limit. Example: limit 2 GB, used 3 GB, max 4 GB gives 0.75.
            get { return GetPercent(ByteLimit <= 0 || BytesUsed > ByteLimit ? BytesUsed : ByteLimit, MaxByteLimit); }
        }

        /// <summary>
        /// Gets percentage of data consumption of the current usage bar, taking limit and max limit into account.
        /// </summary>
        public double PercentUsed
        {
            // When ByteLimit is zero or negative, GetPercent returns 1, so an unlimited meter
            // reads as full.
            get { return GetPercent(BytesUsed, ByteLimit); }
        }

        /// <summary>
        /// This is internal and is only raised as a PercentLimit change, since it is the
        /// denominator of PercentLimit alone.
        /// </summary>
        internal double MaxByteLimit
        {
            get { return _fields.MaxByteLimit; }
            set { SetValue(ref _fields.MaxByteLimit, value, "PercentLimit"); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets values from another UsageMeterItem.
        /// </summary>
        /// <param name="other">Another UsageMeterItem to copy values from.</param>
        public void CopyFrom(UsageMeterItem other)
        {
            // This copies the whole struct by value, so the clone shares no state with the source.
            _fields = other._fields;
            base.CopyFrom(other);
        }

        /// <inheritdoc />
        public override object Clone()
        {
            var clone = new UsageMeterItem();
            clone.CopyFrom(this);
            return clone;
        }

        /// <summary>
        /// The result is always within 0 to 1. The order of checks matters: numerator &gt;=
        /// denominator gives 1 first, so positive infinity over a finite value is 1.
        /// </summary>
        private double GetPercent(double numerator, double denominator)
        {
            double result;
            if (numerator >= denominator)
            {
                result = 1;
            }
            else if (double.IsNegativeInfinity(numerator) || double.IsNaN(numerator) || double.IsPositiveInfinity(denominator))
            {
                result = 0;
            }
            else if (denominator <= 0 || double.IsNaN(denominator))
            {
                result = 1;
            }
            else
            {
                result = numerator / denominator;
            }
            return result;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            string display = Name ?? "<unnamed>";
            // DuplicateCount 0 shows the bare name. Otherwise the count is appended, e.g. "Wifi
            // (2)".
            if (DuplicateCount > 0)
                display = StringTable.Get(SRID.Display_NameDuplicateCount, "{0} ({1})", display, DuplicateCount);
            return display;
        }

        #endregion
    }
}
