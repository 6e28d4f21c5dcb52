using System;
using System.Windows;
using iMobility.Util;

namespace iMobility.WPFExtensions
{
    /// <summary>
    /// Animating window that can blur what lies behind it. The effect is set up on Loaded and
    /// released on Closed through Dispose.
    /// </summary>
    public class AnimatingGlassWindow : AnimatingWindow, IDisposable
    {
        #region ShowBlurBehind Dependency Property

        /// <summary>Specifies whether the window will show blur behind.</summary>
        public static readonly DependencyProperty ShowBlurBehindProperty =
            GlassWindow.ShowBlurBehindProperty.AddOwner(typeof (AnimatingGlassWindow));

        /// <summary>
        /// Gets/sets whether the window will show blur behind
        /// </summary>
        public bool ShowBlurBehind
        {
            get { return (bool) GetValue(ShowBlurBehindProperty); }
            set { SetValue(ShowBlurBehindProperty, value); }
        }

        #endregion

        public AnimatingGlassWindow()
        {
            Loaded += Window_Loaded;
            // Dispose runs on Closed so the static glass event no longer holds this window.
            Closed += delegate { Dispose(); };
        }

        private GlassHelper _blurBehind;

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (ShowBlurBehind)
            {
                _blurBehind = GlassHelper.EnableBlurBehindWindow(this);
                // A null result means blur could not be enabled, so there is nothing to subscribe
                // or dispose.
                if (_blurBehind != null)
                {
                    // This is a static event, so it keeps the window alive until Dispose removes
                    // the handler.
                    GlassHelper.IsAeroGlassEnabledChanged += OnIsAeroGlassEnableChanged;
                }
            }
        }

        private void OnIsAeroGlassEnableChanged(bool isEnabled)
        {
            // The glass state changed, so the app-wide background settings are recomputed.
            UISettings.Instance.ResetAeroGlassIndex();
            App.SetBackgroundOpacity(UISettings.Instance.UseBackgroundTransparency, UISettings.Instance.BackgroundOpacity);
        }

        #region IDispsable

        public bool IsDisposed { get; private set; }

        public virtual void Dispose()
        {
            //PLEASE NOTE: its implementors responsibility to call this base method in the 
            //first line of its Dispose method (as we may return from here w/o disposing any
            //of our resources even though the client may have disposed this window).
            if (IsDisposed)
                return;
            IsDisposed = true;

            if (_blurBehind != null)
            {
                _blurBehind.Dispose();
                GlassHelper.IsAeroGlassEnabledChanged -= OnIsAeroGlassEnableChanged;
            }
        }

        #endregion
    }
}
