/*
 * Keeps one byte count, ByteValue, in step with a slider number shown in megabytes or gigabytes,
 * capped by the admin and user limits. A change to ByteValue is divided down into MBValue or
 * GBValue for the active UnitMode, and an edit to the active unit's value is multiplied back into
 * ByteValue. The cap flows from AdminLimit and UserLimit into MaxByteValue, and from there into
 * the per-unit slider maxima, the offered unit list and a clamp on ByteValue. While UnitMode is
 * Undefined, a short dispatcher timer picks MB or GB later; leaving Undefined recomputes the unit
 * value. DisplayValue is re-coerced after these changes to show the rounded amount or an off
 * label.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Threading;
using iMobility.Resources;
using sydeTix.Logger;
using sydeTix.Presentation.Utils;

namespace iMobility.Model
{
    /// <summary>
    /// Represents a MaxUsage-style UI element, with 1024 units mode combo box and MB/GB slider value.
    /// </summary>
    internal class UsageSliderElement : FrameworkContentElement
    {
        #region Fields

        /// <summary>
        /// Ceiling of 2^40 bytes (1,099,511,627,776), used in place of any limit that is not
        /// positive, so with no limits set the cap is 1024 GB.
        /// </summary>
        private const double MaxLimit = 1L << 40;
        private const double MaxSliderValue = 1024;  //MaxSliderValue = 1024 MB or GB
        /// <summary>
        /// Shared arrays handed out as UnitModes; MBOnly is used when the cap is at most 1 GiB,
        /// since a GB slider would then have a maximum of at most 1.
        /// </summary>
        private static readonly EnumUnitMode[] MBOnly = new[] { EnumUnitMode.MB };
        private static readonly EnumUnitMode[] MBOrGB = new[] { EnumUnitMode.MB, EnumUnitMode.GB };

        /// <summary>
        /// Created on first use by DelayInitUnitMode and reused afterwards; it acts as a one-shot
        /// because the tick handler stops it.
        /// </summary>
        private DispatcherTimer _initUnitModeTimer;

        #endregion

        #region Constructor
        /// <summary /> Inits a new UsageSliderElement.
        public UsageSliderElement()
        {
            // A new data context means the unit must be chosen again, so the mode goes back to
            // Undefined; the next ByteValue change then schedules the delayed choice.
            DataContextChanged += (sender, e) => { UnitMode = EnumUnitMode.Undefined; };
        }

        #endregion

        #region Public properties

        /// <summary />
        public string Header
        {
            get { return (string)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        /// <summary />
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(string), typeof(UsageSliderElement), new UIPropertyMetadata(null, OnHeaderChanged));
        static void OnHeaderChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var owner = (UsageSliderElement) sender;
            // An empty or null header leaves Name as it was.
            if (!string.IsNullOrEmpty(owner.Header))
                owner.Name = FormatHelper.ConvertToName(owner.Header);
        }

        /// <summary />
        public string HelpText
        {
            get { return (string)GetValue(HelpTextProperty); }
            set { SetValue(HelpTextProperty, value); }
        }
        /// <summary />
        public static readonly DependencyProperty HelpTextProperty =
            DependencyProperty.Register("HelpText", typeof(string), typeof(UsageSliderElement), new UIPropertyMetadata(null));

        /// <summary />
        public EnumUnitMode UnitMode
        {
            get { return (EnumUnitMode)GetValue(UnitModeProperty); }
            set { SetValue(UnitModeProperty, value); }
        }
        /// <summary />
        public static readonly DependencyProperty UnitModeProperty =
            DependencyProperty.Register("UnitMode", typeof(EnumUnitMode), typeof(UsageSliderElement),
            new UIPropertyMetadata(EnumUnitMode.Undefined, OnUnitModeChanged));
        static void OnUnitModeChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var owner = (UsageSliderElement) sender;
            // Leaving Undefined means MBValue and GBValue may be stale, so they are rebuilt from
            // ByteValue as if it had just changed; the event args are not read there.
            if ((EnumUnitMode) e.OldValue == EnumUnitMode.Undefined)
            {
                OnByteValueChanged(sender, e);
            }
            else if (!owner.ByteValue.IsZero())
            {
                switch (owner.UnitMode)
                {
                    case EnumUnitMode.Undefined:
                        break;
                    case EnumUnitMode.MB:
                        owner.MBValue = owner.GBValue;
                        break;
                    case EnumUnitMode.GB:
                        owner.GBValue = owner.MBValue;
                        break;
                    default:
                        Logic.Fail("Unhandled EnumUnitMode: {0}", owner.UnitMode);
                        break;
                }
            }
            // Refreshes the text, because DisplayValue depends on UnitMode and is only recomputed
            // when coerced.
            owner.CoerceValue(DisplayValueProperty);
        }

        /// <summary />
        public IList<EnumUnitMode> UnitModes
        {
            get { return (IList<EnumUnitMode>)GetValue(UnitModesProperty); }
            private set { SetValue(UnitModesPropertyKey, value); }
        }
        static readonly DependencyPropertyKey UnitModesPropertyKey =
            DependencyProperty.RegisterReadOnly("UnitModes", typeof(IList<EnumUnitMode>), typeof(UsageSliderElement),
            new UIPropertyMetadata(MBOrGB));
        /// <summary />
        public static readonly DependencyProperty UnitModesProperty = UnitModesPropertyKey.DependencyProperty;

        /// <summary />
        public double ByteValue
        {
            get { return (double)GetValue(ByteValueProperty); }
            set { SetValue(ByteValueProperty, value); }
        }
        /// <summary />
        public static readonly DependencyProperty ByteValueProperty =
            DependencyProperty.Register("ByteValue", typeof(double), typeof(UsageSliderElement),
            new FrameworkPropertyMetadata(-1d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnByteValueChanged));
        static void OnByteValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var owner = (UsageSliderElement) sender;
            double value = owner.ByteValue;
            switch (owner.UnitMode)
            {
                // No unit chosen yet, so nothing is converted; the timer picks a unit, and leaving
                // Undefined reruns this conversion.
                case EnumUnitMode.Undefined:
                    owner.DelayInitUnitMode();
                    break;
                case EnumUnitMode.MB:
                    // Example: 524,288,000 bytes / 2^20 gives MBValue 500; CoerceMBValue then caps
                    // it at MaxMBValue.
                    owner.MBValue = value / (1<<20);
                    break;
                case EnumUnitMode.GB:
                    owner.GBValue = value / (1<<30);
                    break;
                default:
                    Logic.Fail("Unhandled EnumUnitMode: {0}", owner.UnitMode);
                    break;
            }
            // Runs after the unit value is updated so the text uses the new number.
            owner.CoerceValue(DisplayValueProperty);
        }

        /// <summary />
        public string DisplayValue
        {
            get { return (string)GetValue(DisplayValueProperty); }
            private set { SetValue(DisplayValuePropertyKey, value); }
        }
        static readonly DependencyPropertyKey DisplayValuePropertyKey =
            DependencyProperty.RegisterReadOnly("DisplayValue", typeof(string), typeof(UsageSliderElement),
            new UIPropertyMetadata(string.Empty, null, CoerceDisplayValue));
        /// <summary />
        public static readonly DependencyProperty DisplayValueProperty = DisplayValuePropertyKey.DependencyProperty;
        static object CoerceDisplayValue(DependencyObject sender, object baseValue)
        {
            var owner = (UsageSliderElement) sender;
            // The off label is the result for a ByteValue of zero or below, including the default
            // -1, and also when the mode is still Undefined.
            string result = StringTable.Get(SRID.String_OffLabel, "Off");
            if (owner.ByteValue > 0)
            {
                switch (owner.UnitMode)
                {
                    case EnumUnitMode.Undefined:
                        break;
                    case EnumUnitMode.MB:
                        // F0 rounds to a whole number, so 1.6 GB shows as "2 GB".
                        result = string.Format("{0:F0} MB", owner.MBValue);
                        break;
                    case EnumUnitMode.GB:
                        result = string.Format("{0:F0} GB", owner.GBValue);
                        break;
                    default:
                        Logic.Fail("Unhandled EnumUnitMode: {0}", owner.UnitMode);
                        break;
                }
            }
            return result;
        }

        /// <summary />
        public double MBValue
        {
            get { return (double)GetValue(MBValueProperty); }
            set { SetValue(MBValueProperty, value); }
        }
        /// <summary />
        public static readonly DependencyProperty MBValueProperty =
            DependencyProperty.Register("MBValue", typeof(double), typeof(UsageSliderElement),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMBValueChanged, CoerceMBValue));
        static void OnMBValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var owner = (UsageSliderElement) sender;
            // Only the active unit's value writes back; the other one can be set by the
            // unit-switch code without touching ByteValue. The write-back reruns
            // OnByteValueChanged, and dividing by the same power of two returns the same MBValue,
            // so the round trip stops there.
            if (owner.UnitMode == EnumUnitMode.MB)
            {
                owner.ByteValue = owner.MBValue * (1 << 20);
            }
        }
        static object CoerceMBValue(DependencyObject sender, object baseValue)
        {
            var owner = (UsageSliderElement) sender;
            // Caps at MaxMBValue only; no lower bound is applied here.
            return System.Math.Min((double) baseValue, owner.MaxMBValue);
        }

        /// <summary />
        public double GBValue
        {
            get { return (double)GetValue(GBValueProperty); }
            set { SetValue(GBValueProperty, value); }
        }
        /// <summary />
        public static readonly DependencyProperty GBValueProperty =
            DependencyProperty.Register("GBValue", typeof(double), typeof(UsageSliderElement),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnGBValueChanged, CoerceGBValue));
        static void OnGBValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var owner = (UsageSliderElement) sender;
            // Same write-back rule as MBValue, scaled by 2^30.
            if (owner.UnitMode == EnumUnitMode.GB)
            {
                owner.ByteValue = owner.GBValue * (1 << 30);
            }
        }
        static object CoerceGBValue(DependencyObject sender, object baseValue)
        {
            var owner = (UsageSliderElement) sender;
            return System.Math.Min((double)baseValue, owner.MaxGBValue);
        }

        /// <summary />
        public double AdminLimit
        {
            get { return (double)GetValue(AdminLimitProperty); }
            set { SetValue(AdminLimitProperty, value); }
        }
        /// <summary />
        public static readonly DependencyProperty AdminLimitProperty =
            DependencyProperty.Register("AdminLimit", typeof(double), typeof(UsageSliderElement), new UIPropertyMetadata(-1d, OnLimitChanged));

        /// <summary />
        public double UserLimit
        {
            get { return (double)GetValue(UserLimitProperty); }
            set { SetValue(UserLimitProperty, value); }
        }
        /// <summary />
        public static readonly DependencyProperty UserLimitProperty =
            DependencyProperty.Register("UserLimit", typeof(double), typeof(UsageSliderElement), new UIPropertyMetadata(-1d, OnLimitChanged));

        static void OnLimitChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var owner = (UsageSliderElement) sender;
            // A limit of zero or below counts as no limit and becomes MaxLimit, so the cap is the
            // smaller positive limit. Example: admin -1 and user 5 GiB give a cap of 5 GiB.
            double admin = 0 < owner.AdminLimit ? owner.AdminLimit : MaxLimit;
            double user = 0 < owner.UserLimit ? owner.UserLimit : MaxLimit;
            owner.MaxByteValue = System.Math.Min(admin, user);
        }

        /// <summary />
        public double MaxByteValue
        {
            get { return (double)GetValue(MaxByteValueProperty); }
            private set { SetValue(MaxByteValuePropertyKey, value); }
        }
        static readonly DependencyPropertyKey MaxByteValuePropertyKey =
            DependencyProperty.RegisterReadOnly("MaxByteValue", typeof(double), typeof(UsageSliderElement),
            new UIPropertyMetadata(MaxLimit, OnMaxByteValueChanged));

        /// <summary />
        public static readonly DependencyProperty MaxByteValueProperty = MaxByteValuePropertyKey.DependencyProperty;
        static void OnMaxByteValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var owner = (UsageSliderElement) sender;
            // Truncated to long, so the divisions below are whole-number divisions. Example: 1.5
            // GiB (1,610,612,736) gives MaxMBValue min(1536, 1024) = 1024 and MaxGBValue 1.
            var maxByte = (long) owner.MaxByteValue;
            owner.MaxMBValue = System.Math.Min(maxByte/(1 << 20), MaxSliderValue);
            owner.MaxGBValue = System.Math.Min(maxByte/(1 << 30), MaxSliderValue);
            // At or below 1 GiB the GB slider would top out at 1 or 0, so only MB is offered.
            owner.UnitModes = maxByte <= 1<<30 ? MBOnly : MBOrGB;
            if (owner.UnitMode == EnumUnitMode.Undefined)
            {
                owner.DelayInitUnitMode();
            }
            else if (maxByte <= 1 << 30)
            {
                owner.UnitMode = EnumUnitMode.MB;
            }
            // Pulls the current value down under the new cap, which flows on into MBValue or
            // GBValue.
            if (maxByte < owner.ByteValue) owner.ByteValue = maxByte;
        }

        /// <summary />
        public double MaxMBValue
        {
            get { return (double)GetValue(MaxMBValueProperty); }
            private set { SetValue(MaxMBValuePropertyKey, value); }
        }
        static readonly DependencyPropertyKey MaxMBValuePropertyKey =
            DependencyProperty.RegisterReadOnly("MaxMBValue", typeof(double), typeof(UsageSliderElement),
            new UIPropertyMetadata(MaxSliderValue));
        /// <summary />
        public static readonly DependencyProperty MaxMBValueProperty = MaxMBValuePropertyKey.DependencyProperty;

        /// <summary />
        public double MaxGBValue
        {
            get { return (double)GetValue(MaxGBValueProperty); }
            private set { SetValue(MaxGBValuePropertyKey, value); }
        }
        static readonly DependencyPropertyKey MaxGBValuePropertyKey =
            DependencyProperty.RegisterReadOnly("MaxGBValue", typeof(double), typeof(UsageSliderElement),
            new UIPropertyMetadata(MaxSliderValue));
        /// <summary />
        public static readonly DependencyProperty MaxGBValueProperty = MaxGBValuePropertyKey.DependencyProperty;

        private static object CoerceMaxValue(DependencyObject sender, object baseValue)
        {
            return System.Math.Max(1, System.Math.Min((double)baseValue, MaxSliderValue));
        }
        #endregion

        /// <summary />
        public override string ToString()
        {
            return Header;
        }

        void DelayInitUnitMode()
        {
            // Calls that arrive while the timer is already running are merged into the single
            // pending tick.
            if (_initUnitModeTimer == null)
            {
                // Tied to the calling thread's dispatcher at Render priority; the 0.1 second delay
                // lets a burst of ByteValue and limit changes settle before the unit is chosen.
                _initUnitModeTimer = new DispatcherTimer(DispatcherPriority.Render, Dispatcher.CurrentDispatcher);
                _initUnitModeTimer.Interval = System.TimeSpan.FromSeconds(0.1);
                _initUnitModeTimer.Tick += OnDelayInitUnitMode_Tick;
            }
            if (!_initUnitModeTimer.IsEnabled)
            {
                _initUnitModeTimer.Start();
            }
        }

        void OnDelayInitUnitMode_Tick(object sender, System.EventArgs e)
        {
            _initUnitModeTimer.Stop();
            double maxByteValue = MaxByteValue;
            double value = ByteValue;
            // && binds tighter than ||, so the choice is MB if the cap is at most 1 GiB, or if 0 <
            // value < 1 GiB; otherwise GB. Example: value 512 MiB under a cap of 2^40 gives MB;
            // the default -1 gives GB. Leaving Undefined then fills in the unit value.
            UnitMode = maxByteValue <= (1<<30)
                || value < 1<<30 && value > 0
                    ? EnumUnitMode.MB : EnumUnitMode.GB;
        }
    }
}
