using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using iMobility.ViewModel;
using iMobility.Util;
using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for OptionsAutoConnectSettings.xaml
    /// </summary>
    partial class OptionsAutoConnectSettings : OptionsPage      
    {
        #region Constructor



        public OptionsAutoConnectSettings()
        {
            // Required to initialize variables
            InitializeComponent();
        }


        #endregion

        #region Private properties

        private AutoConnectSettingsPageVM VM { get { return (AutoConnectSettingsPageVM)DataContext; } }

        #endregion

        /// <summary>
        /// Event handler that monitors when the window is closing.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OptionsPage_PageClosing(object sender, RoutedEventArgs e)
        {
            // On cancel the view model's close command discards the edits; otherwise the save
            // command commits them, so closing the page always runs exactly one of the two.
            if(Canceled)
                VM.CloseCommand.Execute(null);
            else
                VM.SaveCommand.Execute(null);
        }

        /// <summary>
        /// On focus, propogate to first child
        /// </summary>
        private void DockPanel_GotFocus(object sender, RoutedEventArgs e)
        {
            Panel panel = (Panel)sender;

            // Focus goes to the first child that is focusable, enabled and visible; if no child
            // qualifies, the panel keeps focus.
            foreach (UIElement child in panel.Children)
                if (child.Focusable && child.IsEnabled && child.IsVisible) 
                {
                    child.Focus();
                    break;
                }
        }

        /// <summary>
        /// On keyboard focus, move in the direction from which the focus has moved.
        /// 
        /// This is required to avoid getting a double focus mark on panels with TAB cycling.
        /// (visually see it as a lack of contrast when doing Tab cycling)
        /// </summary>
        private void DockPanel_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Panel panel = (Panel)sender;

            // This only acts when the panel itself holds keyboard focus, not when a child inside
            // it does.
            if (panel.IsFocused)
            {
                FocusNavigationDirection direction = FocusNavigationDirection.Next;

                // If focus came from the element below or to the right, the user is tabbing
                // backwards, so focus moves on to the previous element instead of stopping on the
                // panel.
                if (e.OldFocus == panel.PredictFocus(FocusNavigationDirection.Down) ||
                    e.OldFocus == panel.PredictFocus(FocusNavigationDirection.Right))
                    direction = FocusNavigationDirection.Previous;

                panel.MoveFocus(new TraversalRequest(direction));
            }
        }
      
    }
}
