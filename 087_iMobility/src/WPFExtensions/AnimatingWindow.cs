#region

using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Animation;
using iMobility.Util;

#endregion

namespace iMobility.WPFExtensions
{
    /// <summary>
    /// Extends System.Windows.Window to add support for opening and closing animations.
    /// </summary>
    public class AnimatingWindow : Window
    {
        #region Dependency Property: OpenAnimation

        /// <summary>Specifies the animation that plays when a window is opened.</summary>
        public static readonly DependencyProperty OpenAnimationProperty =
            DependencyProperty.Register("OpenAnimation", typeof (Storyboard), typeof (AnimatingWindow),
                                        new PropertyMetadata(null, null, CoerceAnimation));

        /// <summary>
        /// Gets/sets the animation that plays when a window is opened.
        /// </summary>
        public Storyboard OpenAnimation
        {
            get { return (Storyboard) GetValue(OpenAnimationProperty); }
            set { SetValue(OpenAnimationProperty, value); }
        }

        #endregion

        #region Dependency Property: CloseAnimation

        /// <summary>Specifies the animation that plays when a window is closed.</summary>
        public static readonly DependencyProperty CloseAnimationProperty =
            DependencyProperty.Register("CloseAnimation", typeof (Storyboard), typeof (AnimatingWindow),
                                        new PropertyMetadata(null, null, CoerceAnimation));

        /// <summary>
        /// Gets/sets the animation that plays when a window is closed.
        /// </summary>
        public Storyboard CloseAnimation
        {
            get { return (Storyboard) GetValue(CloseAnimationProperty); }
            set { SetValue(CloseAnimationProperty, value); }
        }

        #endregion

        #region Dependency property CoerceAnimation

        /// <summary>
        /// Frozen storyboards are cloned because Completed handlers are attached to them later, and
        /// a frozen instance cannot take them.
        /// </summary>
        private static object CoerceAnimation(DependencyObject d, object baseValue)
        {
            var sb = (Storyboard) baseValue;
            if (sb != null && sb.IsFrozen)
            {
                sb = sb.Clone();
            }

            return sb;
        }

        #endregion

        #region Class Members

        static AnimatingWindow()
        {
            ResizeModeProperty.OverrideMetadata(typeof (AnimatingWindow),
                                                new FrameworkPropertyMetadata(ResizeMode.NoResize));
        }

        public AnimatingWindow()
        {
            UIHelpers.SetDefaultWindowTitle(this);
            Initialized += AnimatingWindow_Initialized;
            ContentRendered += OnContentRendered;
            Closing += OnClosing;
        }

        #region Event: Showed

        /// <summary>
        /// Raised when a window is "Shown"
        /// </summary>
        public event EventHandler Showed;

        #endregion

        #region Event: CloseCanceled

        /// <summary>
        /// Raised when the close process of a window is canceled
        /// </summary>
        public event EventHandler CloseCanceled;

        #endregion

        #region Private State Data

        private double _originalOpacity;
        private bool _closeAnimationPlaying;
        private bool _openAnimationPlayed;

        #endregion

        #region AnimationState Property

        /// <summary>
        /// Gets the current animation state of the window
        /// </summary>
        public EnumAnimationState AnimationState { get; private set; }

        #endregion

        #region Start Logic

        private void AnimatingWindow_Initialized(object sender, EventArgs e)
        {
            // Starts the window invisible so nothing flashes before the open animation begins. The
            // opacity is restored when the content is rendered.
            if (OpenAnimation != null)
            {
                // If the window has an opening animation, hide it until it's
                // ready to be shown.

                _originalOpacity = Opacity;
                Opacity = 0;
            }
        }

        #endregion

        #region Open

        private void OnOpenAnimationCompleted(object sender, EventArgs e)
        {
            // Unhooks the handler so the Completed event of a shared storyboard does not fire it
            // again.
            OpenAnimation.Completed -= OnOpenAnimationCompleted;
            AnimationState = EnumAnimationState.Opened;
            if (Showed != null)
            {
                Showed(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Close

        private void OnCloseAnimationCompleted(object sender, EventArgs e)
        {
            AnimationState = EnumAnimationState.Closed;
            try
            {
                // Unhooks the handler before calling Close, because Close raises Closing again.
                CloseAnimation.Completed -= OnCloseAnimationCompleted;
                // OnClosing was unhooked in the first pass, so this Close goes through without
                // being cancelled.
                Close();
            }
            finally
            {
                // Resets the flag in finally so it clears even if Close throws.
                _closeAnimationPlaying = false;
            }
        }

        public void CancelClose()
        {
            //canceling only works if it's not during a direct window.Close() but rather from some button click or other methods
            //if the app.Shutdown is happening, then we CANNOT cancel the close
            if (!_closeAnimationPlaying || MainWindow.IsAppExiting)
                return;
            AnimationState = EnumAnimationState.Opened;
            if (CloseCanceled != null)
            {
                CloseCanceled(this, EventArgs.Empty);
            }
            // Remove-then-add re-arms OnClosing exactly once, so the next close plays the
            // animation again.
            Closing -= OnClosing;
            Closing += OnClosing;
            CloseAnimation.Completed -= OnCloseAnimationCompleted;
            CloseAnimation.Stop(this);
            _closeAnimationPlaying = false;
        }

        #endregion

        #region Override OnContentRendered

        /// <remarks>
        /// Launches the opening storyboard.
        /// </remarks>
        private void OnContentRendered(object sender, EventArgs e)
        {
            // Runs once per window, since ContentRendered can fire more than once.
            ContentRendered -= OnContentRendered;
            //only show open animation once - this is to avoid multiple animations 
            if (OpenAnimation != null && !_openAnimationPlayed)
            {
                AnimationState = EnumAnimationState.Opening;
                OpenAnimation.Completed -= OnOpenAnimationCompleted;
                OpenAnimation.Completed += OnOpenAnimationCompleted;
                OpenAnimation.Begin(this);
                // Restores the opacity saved in Initialized. The storyboard then animates from
                // there.
                Opacity = _originalOpacity;
                _openAnimationPlayed = true;
            }
            else
            {
                AnimationState = EnumAnimationState.Opened;
            }
        }

        #endregion

        #region Closing Logic

        private void OnClosing(object sender, CancelEventArgs e)
        {
            // Unhooked so the Close call after the animation passes straight through. CancelClose
            // re-hooks it.
            Closing -= OnClosing; //we always unhook the event and rehook if animation fails, or it's done again...

            // During app exit the animation is skipped so shutdown is not blocked.
            if (CloseAnimation != null && !MainWindow.IsAppExiting)
            {
                AnimationState = EnumAnimationState.Closing;
                // Cancels this close. OnCloseAnimationCompleted closes the window for real.
                e.Cancel = true;

                // Remove the handler, just in case it was already added.
                CloseAnimation.Completed -= OnCloseAnimationCompleted;

                CloseAnimation.Completed += OnCloseAnimationCompleted;
                // Begins as controllable against this window so CancelClose can Stop it.
                CloseAnimation.Begin(this, true);
                _closeAnimationPlaying = true;
            } 
            else
            {
                AnimationState = EnumAnimationState.Closed;
            }
        }

        #endregion

        #endregion
    }
}
