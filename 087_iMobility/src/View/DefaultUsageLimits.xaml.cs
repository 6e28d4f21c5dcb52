/*
 * A dialog window that shows a consent message and returns the user's answer through DialogResult.
 * Yes gives true, No gives false, and the close button gives null, and each of them closes the
 * window. The title bar can be dragged to move the window.
 */
using System.Windows;
using iMobility.Model;

namespace iMobility.View
{
	///<summary>
	///Manages updates to default usage limits.
	///</summary>
    internal partial class DefaultUsageLimits
    {
        #region Constructor

        public DefaultUsageLimits()
        {
            InitializeComponent();
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Backing dependency property for UserConsentMessage, with a null default, so the XAML can
        /// bind to the message text.
        /// </summary>
        public static readonly DependencyProperty UserConsentMessageProperty =
            DependencyProperty.Register("UserConsentMessage",
            typeof(string), typeof(DefaultUsageLimits), new UIPropertyMetadata(null));

        public string UserConsentMessage
        {
            get { return (string)GetValue(UserConsentMessageProperty); }
            set { SetValue(UserConsentMessageProperty, value); }
        }

        //Network associated with default usage limits.
        internal Network Network { get; set; }
        #endregion

        #region Eventhandlers

        /// <summary>
        /// DragMove needs the left button to be held down, and this handler only runs on a
        /// left-button press.
        /// </summary>
        private void TitleBar_MouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
			// Null lets callers tell a dismissed window apart from an explicit No.
			DialogResult = null;
            Close();
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        #endregion
    }
}
