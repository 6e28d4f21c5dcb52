/*
 * Animates FontWeight values by driving an inner Int32Animation on OpenType weight numbers and
 * converting each frame back. From and To are converted into the inner animation's From and To.
 * By, IsAdditive and IsCumulative share the inner animation's property identities and are copied
 * onto it unchanged. Freezing this timeline also freezes the inner animation.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace iMobility.WPFExtensions
{
    // Animates the FontWeight property of a TextBox (and any other control that has a FontWeight property)
    // For some reason WPF does not provide a FontWeightAnimation class, so we create it ourselves, by using an
    // Int32Animation (FontWeight.ToOpenTypeWeight() returns an Int32 that we animate)
    public class FontWeightAnimation : AnimationTimeline
    {
        static FontWeightAnimation()
        {
            // IsAdditive and IsCumulative are inherited properties; the new metadata adds a
            // callback so their changes reach the inner animation.
            IsAdditiveProperty.OverrideMetadata(typeof(FontWeightAnimation), new PropertyMetadata(OnInnerPropertyChanged));
            IsCumulativeProperty.OverrideMetadata(typeof(FontWeightAnimation), new PropertyMetadata(OnInnerPropertyChanged));
        }

        /// <summary>
        /// The field initializer has already created _intAnimation here. Properties holding a
        /// local value at this point are bound through to it; By, IsAdditive and IsCumulative set
        /// later reach it through OnInnerPropertyChanged.
        /// </summary>
        public FontWeightAnimation()
        {
            LocalValueEnumerator enumerator = GetLocalValueEnumerator();
            while (enumerator.MoveNext())
            {
                DependencyProperty property = enumerator.Current.Property;
                // Read-only properties are skipped, since SetBinding cannot target them.
                if (property.ReadOnly)
                {
                    continue;
                }

                if ((typeof(AnimationTimeline).IsAssignableFrom(property.OwnerType)) || (property == ByProperty))
                {
                    BindingOperations.SetBinding(_intAnimation, property, new Binding(property.Name) { Source = this });
                }
            }
        }

        #region From

        /// <summary>
        /// From and To both default to Normal, but WPF calls no change callback for a default
        /// value. The inner From and To therefore stay null until set, and the inner animation then
        /// uses the origin and destination values it is given.
        /// </summary>
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(FontWeight), typeof(FontWeightAnimation),
            new UIPropertyMetadata(FontWeights.Normal, OnFromChanged));

        public FontWeight From
        {
            get { return (FontWeight)GetValue(FromProperty); }
            set    { SetValue(FromProperty, value); }
        }

        /// <summary>
        /// Converts to the OpenType number, for example Normal to 400 and Bold to 700, which the
        /// inner Int32Animation interpolates.
        /// </summary>
        private static void OnFromChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FontWeightAnimation)d)._intAnimation.From = e.NewValue != null ? ((FontWeight)e.NewValue).ToOpenTypeWeight() : (int?)null;
        }

        #endregion From

        #region To

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(FontWeight), typeof(FontWeightAnimation),
            new UIPropertyMetadata(FontWeights.Normal, OnToChanged));

        public FontWeight To
        {
            get { return (FontWeight)GetValue(ToProperty); }
            set    { SetValue(ToProperty, value); }
        }

        private static void OnToChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FontWeightAnimation)d)._intAnimation.To = e.NewValue != null ? ((FontWeight)e.NewValue).ToOpenTypeWeight() : (int?)null;
        }
        #endregion To

        #region By

        /// <summary>
        /// AddOwner reuses Int32Animation.ByProperty itself, so e.Property in
        /// OnInnerPropertyChanged is a property the inner animation already defines.
        /// </summary>
        public static readonly DependencyProperty ByProperty = Int32Animation.ByProperty.AddOwner(typeof(FontWeightAnimation), new UIPropertyMetadata(OnInnerPropertyChanged));

        /// <summary>
        /// Copies the new value onto the inner animation under the same property object, which By,
        /// IsAdditive and IsCumulative all rely on.
        /// </summary>
        private static void OnInnerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((FontWeightAnimation)d)._intAnimation.SetValue(e.Property, e.NewValue);
        }

        public int? By {
            get { return (int?)GetValue(ByProperty); }
            set    { SetValue(ByProperty, value); }
        }

        #endregion By

        #region AnimationTimeline Overrides

        /// <summary>
        /// Tells the animation system that this timeline produces FontWeight values.
        /// </summary>
        public override Type TargetPropertyType
        {
            get { return typeof(FontWeight); }
        }

        protected override bool FreezeCore(bool isChecking)
        {
            // When isChecking is true the call only asks whether freezing is possible, so the
            // inner animation is frozen only when freezing is actually done.
            if (!isChecking)
            {
                _intAnimation.Freeze();
            }

            return base.FreezeCore(isChecking);
        }

        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            // Unboxes both defaults as FontWeight; any other type throws on the cast.
            return GetCurrentValue((FontWeight)defaultOriginValue, (FontWeight)defaultDestinationValue, animationClock);
        }

        #endregion AnimationTimeline Overrides

        #region Freezable
        protected override Freezable CreateInstanceCore()
        {
            // Freezable copies start from this constructor, and the field initializer gives each
            // copy its own inner Int32Animation.
            return new FontWeightAnimation();
        }
        #endregion Freezable

        #region Private Methods

        public FontWeight GetCurrentValue(FontWeight defaultOriginValue, FontWeight defaultDestinationValue, AnimationClock animationClock)
        {
            // Going from 400 to 700, at half progress the inner animation gives 550, which
            // FromOpenTypeWeight turns back into a weight.
            int value = _intAnimation.GetCurrentValue(defaultOriginValue.ToOpenTypeWeight(), defaultDestinationValue.ToOpenTypeWeight(), animationClock);
            return FontWeight.FromOpenTypeWeight(value);
        }

        #endregion Private Methods

        #region Class Members

        // The underlying int animation
        private readonly Int32Animation _intAnimation = new Int32Animation();
        #endregion Class Members
    }
}
