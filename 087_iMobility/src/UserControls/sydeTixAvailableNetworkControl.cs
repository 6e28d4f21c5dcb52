/*
 * Main-window list of available networks plus a separate recommended-network element, both taken
 * from the control's template. A double-click or Space/Return on a list item connects through the
 * MainWindowViewModel in DataContext, but only in Full or Mini window mode, and while the list is
 * hidden the recommended network is used instead of the item. The recommended element connects to
 * VM.RecommendedNetwork in any mode. A Refresh binding lets NavigationCommands.Refresh ask the
 * view-model to refresh network status once the view-model is initialized. ScrollIntoView lets
 * other code bring a given network into view.
 */
namespace iMobility.UserControls
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Resources;

    using iMobility.Model;
    using sydeTix.Constants;
    using sydeTix.Logger;
    using sydeTix.Presentation.Utils;
    using iMobility.ViewModel;

    /// <summary>
    /// Only the list part is declared here; PART_RecommendedNetworkContent is also looked up in the
    /// template, and it is just as optional.
    /// </summary>
    [TemplatePart(Name="PART_ANListBox", Type = typeof(Selector))]
    public class sydeTixAvailableNetworkControl : UserControl
    {
            readonly IAppLog _log = new AppLog(string.Empty, true);
        public sydeTixAvailableNetworkControl()
        {
            try
            {
                if (!DesignerProperties.GetIsInDesignMode(this))
                {
                    // In design mode setup is skipped, and any exception during setup is only
                    // logged.
                    InitializeComponent();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// The Refresh binding sits on this control, so the command reaches it from any focused
        /// element inside it. The keyed style, which holds the template, is looked up last.
        /// </summary>
        void InitializeComponent()
        {
            this.CommandBindings.Add(
            new CommandBinding(NavigationCommands.Refresh, Refresh_Executed, Refresh_CanExecute));

            this.Content = new FrameworkElement();
            Style = (Style)TryFindResource("sydeTixAvailableNetworkControlStyle");
        }

        private MainWindowViewModel VM
        {
            get { return (MainWindowViewModel)DataContext; }
        }

        /// <summary>
        /// Both fields are set in OnApplyTemplate; they are null until the template is applied or
        /// when a part is missing.
        /// </summary>
        public Selector ANListBox;
        public Control RecommendNetworkContent;

        public override void OnApplyTemplate()
        {
            ANListBox = GetTemplateChild("PART_ANListBox") as Selector;
            if (ANListBox != null)
            {
                var style = ANListBox.ItemContainerStyle;
                // The new style keeps the existing item style through BasedOn and adds event
                // setters, so every item container, including ones created later, gets the
                // handlers. A single click here only selects the item.
                var derivedStyle = new Style(style != null ? style.TargetType : typeof(ListBoxItem), style);
                derivedStyle.Setters.Add(
                    new EventSetter(
                        ListBoxItem.MouseDoubleClickEvent,
                        new MouseButtonEventHandler(ANListBox_MouseDoubleClick)));
                derivedStyle.Setters.Add(
                    new EventSetter(
                        ListBoxItem.PreviewKeyDownEvent,
                        new KeyEventHandler(ANListBox_PreviewKeyDown)));
                ANListBox.ItemContainerStyle = derivedStyle;
            }

            RecommendNetworkContent = GetTemplateChild("PART_RecommendedNetworkContent") as Control;
            if (RecommendNetworkContent != null)
            {
                // These handlers connect to VM.RecommendedNetwork rather than to whatever the
                // element displays.
                RecommendNetworkContent.MouseDoubleClick += new MouseButtonEventHandler(RecommendedNetwork_MouseDoubleClick);
                RecommendNetworkContent.PreviewKeyDown += new KeyEventHandler(RecommendedNetwork_PreviewKeyDown);
            }

            base.OnApplyTemplate();
        }

        internal void ScrollIntoView(Network network)
        {
            // The call works only when the part is a ListBox; other Selector types make this a
            // no-op.
            var PART_ANListBox = ANListBox as ListBox;
            if (PART_ANListBox != null)
            {
                PART_ANListBox.ScrollIntoView(network);
            }
        }

        private void ANListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = sender as ListBoxItem;
            if (item != null)
            {
                // Only Full and Mini modes go on; any other mode returns before anything happens.
                switch (VM.WindowMode)
                {
                    case MainWindowViewModel.EnumWindowMode.Full:
                        break;

                    case MainWindowViewModel.EnumWindowMode.Mini:
                        break;

                    default:
                        return;
                }

                Network network = item.Content as Network;
                // ANY might be different from ANListBox.SelectedItem, example: When you hide myServices while there is condition Counter, the network might change to not ANListBox.SelectedItem(DoubleClickedItem)
                if (!ANListBox.IsVisible)
                {
                    network = VM.RecommendedNetwork;
                }

                // Networks that do not allow connection are ignored without feedback;
                // SelectedNetwork is set before Connect is called.
                if (network != null && network.Allowed2Connect)
                {
                    VM.SelectedNetwork = network;
                    VM.Connect(network, AuthenticationMethod.Any);
                }
            }
        }

        private void ANListBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space || e.Key == Key.Return)
            {
                var item = sender as ListBoxItem;
                if (item != null)
                {
                    // This is the same mode rule as for double-click, written as a direct
                    // comparison.
                    if (VM.WindowMode == MainWindowViewModel.EnumWindowMode.Full ||
                        VM.WindowMode == MainWindowViewModel.EnumWindowMode.Mini)
                    {
                        Network network = item.Content as Network;
                        // ANY might be different from ANListBox.SelectedItem, example: When you hide myServices while there is condition Counter, the network might change to not ANListBox.SelectedItem(DoubleClickedItem)
                        if (!ANListBox.IsVisible)
                        {
                            network = VM.RecommendedNetwork;
                        }

                        if (network != null && network.Allowed2Connect)
                        {
                            VM.SelectedNetwork = network;
                            VM.Connect(network, AuthenticationMethod.Any);
                        }
                    }
                }

                // Space/Return are marked handled in every window mode, so the item's own handling
                // of these keys never runs.
                e.Handled = true;
            }
        }

        private void RecommendedNetwork_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Unlike list items, the recommended element connects regardless of window mode.
            var network = VM.RecommendedNetwork;
            if (network != null && network.Allowed2Connect)
            {
                VM.SelectedNetwork = network;
                VM.Connect(network, AuthenticationMethod.Any);
            }
        }

        private void RecommendedNetwork_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Space || e.Key == Key.Return)
            {
                var network = VM.RecommendedNetwork;
                if (network != null && network.Allowed2Connect)
                {
                    VM.SelectedNetwork = network;
                    VM.Connect(network, AuthenticationMethod.Any);
                }

                // The key is consumed even when there is nothing to connect.
                e.Handled = true;
            }
        }

        private void Refresh_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Refresh stays disabled until the view-model reports that it is initialized; Handled
            // stops the query from reaching outer command bindings.
            e.CanExecute = VM.IsInitialized;
            e.Handled = true;
        }

        private void Refresh_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            VM.RefreshNetworkStatus(false);
            // Handled keeps an outer Refresh binding from also running.
            e.Handled = true;
        }

    }
}
