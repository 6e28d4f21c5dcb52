/*
 * A user control that shows an activation message and, when flagged, hands activation failure
 * handling to the main window view model once the control is unloaded. Both values are dependency
 * properties, so they can be bound or set in XAML, and their defaults (empty text, false) mean a
 * board with nothing set shows no message and triggers nothing when it goes away.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using iMobility.ViewModel;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for ActivationMessageBoard.xaml
    /// </summary>
    internal partial class ActivationMessageBoard : UserControl
    {
        /// <summary>
        /// Registered with an empty-string default, so reading Message before any binding or
        /// assignment returns an empty string rather than null.
        /// </summary>
        public static readonly DependencyProperty MessageProperty = DependencyProperty.Register(
                                            "Message",
                                            typeof(string),
                                            typeof(ActivationMessageBoard),
                                            new PropertyMetadata(string.Empty));
        public string Message
        {
            get
            {
                return (string)GetValue(MessageProperty);
            }
            set
            {
                SetValue(MessageProperty, value);
            }
        }

        /// <summary>
        /// Defaults to false; only a true value makes unloading call into the view model.
        /// </summary>
        public static readonly DependencyProperty ProcessActivationFailureProperty = DependencyProperty.Register(
                                            "ProcessActivationFailure",
                                            typeof(bool),
                                            typeof(ActivationMessageBoard),
                                            new PropertyMetadata(false));
        public bool ProcessActivationFailure
        {
            get
            {
                return (bool)GetValue(ProcessActivationFailureProperty);
            }
            set
            {
                SetValue(ProcessActivationFailureProperty, value);
            }
        }

        public ActivationMessageBoard()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Failure processing runs on Unloaded, after the board leaves the visual tree, through the
        /// shared MainWindowViewModel.Instance; if the control is loaded and unloaded again while
        /// the flag is still true, the call runs again.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (ProcessActivationFailure)
                MainWindowViewModel.Instance.ProcessActivationFailure();
        }
    }
}
