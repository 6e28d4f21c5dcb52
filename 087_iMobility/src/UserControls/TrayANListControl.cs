/*
 * Tray list of available networks. It is a templated user control. Mouse and key handlers are
 * added to the items of its list part through a derived item-container style, so a click,
 * double-click or Space/Return on an item asks the MainWindowViewModel in DataContext to connect
 * to that network when the network allows connection. OnLoaded adds blur behind the window when
 * the main window asks for it; once the hosting HwndSource has rendered, OnLoaded also brings that
 * window to the front and focuses the list. OnUnloaded releases the blur helper. Escape runs
 * Close, which disposes the hosting HwndSource, and Help is passed on to the main window.
 */
namespace iMobility.UserControls
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Interop;

    using iMobility.Model;
    using iMobility.Util;
    using iMobility.ViewModel;
    using sydeTix.Constants;
    using sydeTix.Logger;
    using sydeTix.Presentation.Utils;

    /// <summary>
    /// The handlers are added only if the template supplies a Selector named PART_TrayANListBox;
    /// without it the control still renders, but its items do nothing on click or key.
    /// </summary>
    [TemplatePart(Name = "PART_TrayANListBox", Type = typeof(Selector))]
    public class TrayANListControl : UserControl
    {
        /// <summary>
        /// Created in OnLoaded and disposed and set to null in OnUnloaded; it stays null when blur
        /// is off.
        /// </summary>
        GlassHelper _blurBehind;

        public TrayANListControl()
        {
            try
            {
                // In design mode setup is skipped, because the bindings, handlers and style lookup
                // depend on the running application.
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    InitializeComponent();
                }
            }
            catch (Exception ex)
            {
                // A setup failure is only logged, so the control still exists but may lack its
                // command bindings or style.
                IAppLog log = new AppLog(string.Empty, true);
                log.Error(ex);
            }
        }

        /// <summary>
        /// Content is a placeholder, and the visible parts come from the template. TryFindResource
        /// returns null for a missing key, which leaves the default look and no PART_TrayANListBox.
        /// </summary>
        private void InitializeComponent()
        {
            this.CommandBindings.Add(
                new CommandBinding(ApplicationCommands.Close, Close_Executed, Close_CanExecute));
            this.CommandBindings.Add(
                new CommandBinding(ApplicationCommands.Help, Help_Executed, Help_CanExecute));

            this.Content = new FrameworkElement();
            this.InputBindings.Add(new KeyBinding(ApplicationCommands.Close, Key.Escape, ModifierKeys.None));

            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;

            Style = (Style)TryFindResource("TrayANListControlStyle");
        }

        private MainWindowViewModel VM
        {
            // The cast runs on each access and gives null when DataContext is unset;
            // TryConnectNetwork calls members on the result without a null check.
            get { return (MainWindowViewModel)DataContext; }
        }

        private void TryConnectNetwork(Network network)
        {
            // Null networks and networks that do not allow connection are ignored without
            // feedback; otherwise the network is made the selected one before Connect is called.
            if (network != null && network.Allowed2Connect)
            {
                VM.SelectedNetwork = network;
                VM.Connect(network, AuthenticationMethod.Any);
            }
        }

        public Selector TrayANListBox;
        public override void OnApplyTemplate()
        {
            // The as-cast gives null when the part is missing or is not a Selector, and the
            // handlers are then not added.
            TrayANListBox = GetTemplateChild("PART_TrayANListBox") as Selector;
            if (TrayANListBox != null)
            {
                var style = TrayANListBox.ItemContainerStyle;
                // The new style is based on the existing item style, so its setters are kept; with
                // no style set it targets ListBoxItem. Event setters in a container style attach
                // to every item container, including containers created later.
                var derivedStyle = new Style(style != null ? style.TargetType : typeof(ListBoxItem), style);

                // A double click raises MouseLeftButtonUp for each click as well as
                // MouseDoubleClick, so both paths reach TryConnectNetwork.
                derivedStyle.Setters.Add(
                    new EventSetter(
                        UIElement.MouseLeftButtonUpEvent,
                        new MouseButtonEventHandler(TrayANListBox_MouseLeftButtonUp)));
                derivedStyle.Setters.Add(
                    new EventSetter(
                        Control.MouseDoubleClickEvent,
                        new MouseButtonEventHandler(TrayANListBox_MouseDoubleClick)));
                // The Preview (tunnelling) event sees Space/Return before the item's own key
                // handling does.
                derivedStyle.Setters.Add(
                    new EventSetter(
                        UIElement.PreviewKeyDownEvent,
                        new KeyEventHandler(TrayANListBox_PreviewKeyDown)));

                TrayANListBox.ItemContainerStyle = derivedStyle;
            }

            base.OnApplyTemplate();
        }

        void OnLoaded(object sender, EventArgs e)
        {
            // A non-null helper here would mean Unloaded did not run between two Loaded events.
            Logic.Assert(_blurBehind == null, "_blurBehind is not null");
            if (App.Current.MainWindow.ShowBlurBehind)
            {
                _blurBehind = GlassHelper.EnableBlurBehindWindow(this);
            }

            // The cast assumes the control is hosted in an HwndSource. The work waits for
            // ContentRendered, so the window has drawn before it takes the foreground.
            var userControlHandle = (HwndSource)PresentationSource.FromVisual(this);
            userControlHandle.ContentRendered += (sender2, e2) =>
                                                     {
                                                         // The window goes to the foreground first and the
                                                         // list then gets keyboard focus, so Space/Return and
                                                         // Escape work without a click first.
                                                         NativeMethods.SetForegroundWindow(userControlHandle.Handle);
                                                         if (TrayANListBox != null)
                                                         {
                                                             TrayANListBox.Focus();
                                                         }
                                                     };
        }


        void OnUnloaded(object sender, EventArgs e)
        {
            if (_blurBehind != null)
            {
                _blurBehind.Dispose();
                // Resetting the field to null lets the assert in the next OnLoaded pass.
                _blurBehind = null;
            }
        }

        private void TrayANListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = (MainWindowViewModel)DataContext;
            if (vm != null)
            {
                // The first newly selected item is stored; when the change only removed items, for
                // example a cleared selection, null is stored.
                vm.SystemTraySelectedNetwork = e.AddedItems.Count > 0 ? (Network)e.AddedItems[0] : null;
            }
        }

        private void TrayANListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var item = sender as ListBoxItem;
            if (item != null)
            {
                Network network = item.Content as Network;
                TryConnectNetwork(network);
            }
        }

        private void TrayANListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = sender as ListBoxItem;
            if (item != null)
            {
                Network network = item.Content as Network;
                TryConnectNetwork(network);
            }
        }

        private void TrayANListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space/Return connects like a click but reads DataContext directly, so nothing
            // happens while no view-model is set.
            if (e.Key == Key.Space || e.Key == Key.Return)
            {
                var item = sender as ListBoxItem;
                if (item != null)
                {
                    var vm = (MainWindowViewModel)DataContext;
                    if (vm != null)
                    {
                        Network network = item.Content as Network;
                        if (network != null && network.Allowed2Connect)
                        {
                            vm.SelectedNetwork = network;
                            vm.Connect(network, AuthenticationMethod.Any);
                        }
                    }
                }

                // Both keys are marked handled even when nothing connects, so the item's own key
                // handling does not also run.
                e.Handled = true;
            }
        }

        void CloseUserControl()
        {
        }

        #region ApplicationCommands

        private void Close_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void Close_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Disposing the HwndSource tears down the native window that hosts this control.
            var userControlHandle = (HwndSource)PresentationSource.FromVisual(this);
            userControlHandle.Dispose();
        }

        private void Help_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Help availability and Help actions both come from the main window's handlers.
            App.Current.MainWindow.Help_CanExecute(sender, e);
        }

        private void Help_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            App.Current.MainWindow.Help_Executed(sender, e);
        }

        #endregion
    }
}
