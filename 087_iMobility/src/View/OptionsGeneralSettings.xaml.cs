/*
 * General settings page. It shows the skin selection panel once UISettings reports skin selection
 * enabled. On unload, it saves or discards through the view model and then applies the background
 * transparency settings to the app. Two DockPanel handlers pass focus that lands on a panel itself
 * on to a neighbouring element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using iMobility.ViewModel;
using iMobility.WPFExtensions;
using iMobility.Util;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for OptionsGeneralSettings.xaml
    /// </summary>
    partial class OptionsGeneralSettings : OptionsPage
    {
        #region Constructor

        public OptionsGeneralSettings()
        {
            this.InitializeComponent();
        }

        #endregion Constructor

        #region Properties

        private GeneralSettingsPageVM VM
        {
            get { return (GeneralSettingsPageVM)this.DataContext; }
        }

        #endregion Properties

        #region EventHandlers

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            UISettings.Instance.PropertyChanged += UISettings_Changed;
            // Called once directly so the panel appears at once if skin selection is already
            // enabled; the subscription covers later enabling.
            UISettings_Changed(null, null);
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            UISettings.Instance.PropertyChanged -= UISettings_Changed;
            if (this.Canceled)
            {
                VM.CloseCommand.Execute(null);
            }
            else
            {
                // Save runs unless the page was canceled, in which case the close command runs
                // instead.
                VM.SaveCommand.Execute(null);
            }
            // Applied after the command, so it uses whatever transparency values the command
            // leaves in UISettings.
            App.SetBackgroundOpacity(UISettings.Instance.UseBackgroundTransparency, UISettings.Instance.BackgroundOpacity);
        }

        private void UISettings_Changed(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (UISettings.Instance.IsSkinSelectionEnabled)
            {
                // Once shown, the panel stays visible, and the handler detaches itself so later
                // setting changes no longer reach it.
                SkinSelectionPanel.Visibility = Visibility.Visible;
                UISettings.Instance.PropertyChanged -= UISettings_Changed;
            }
        }

        private void DockPanel_GotFocus(object sender, RoutedEventArgs e)
        {
            var panel = (Panel)sender;

            // Focuses the first child, in child order, that is focusable, enabled and visible; if
            // none qualifies, focus stays on the panel.
            foreach (UIElement child in panel.Children)
            {
                if (child.Focusable && child.IsEnabled && child.IsVisible)
                {
                    child.Focus();
                    break;
                }
            }
        }

        private void DockPanel_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var panel = (Panel)sender;

            // Acts only when the panel itself holds focus, not one of its descendants.
            if (panel.IsFocused)
            {
                var movePrevious = FocusNavigationDirection.Next;

                // For example, if focus arrived from the element below or to the right of the
                // panel, it moves to the previous element; from anywhere else it moves to the next
                // one. Either way, focus never rests on the panel.
                if (e.OldFocus == panel.PredictFocus(FocusNavigationDirection.Down)
                    || e.OldFocus == panel.PredictFocus(FocusNavigationDirection.Right))
                {
                    movePrevious = FocusNavigationDirection.Previous;
                }
                panel.MoveFocus(new TraversalRequest(movePrevious));
            }
        }

        #endregion EventHandlers
    }
}
