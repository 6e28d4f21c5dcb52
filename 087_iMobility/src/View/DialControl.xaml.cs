/*
 * Hosts the dial UI, with the main window view model as its data context, and starts dial page
 * setup on the dial dispatcher once the control is both loaded and visible. Its template may
 * supply an ItemsControl named PART_PopSelector, which is either a TreeView or another Selector.
 * Each time the template is applied, the matching selection handler is detached from the old part
 * and attached to the new one. Every selection change is written to the shared DialUtil instance:
 * a chosen pop becomes the selected pop and turns global dial properties off, and no selection
 * clears the pop and turns them back on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using sydeTix.Logger;
using sydeTix.DialSDK;

using iMobility.Model;
using iMobility.ViewModel;
using iMobility.Util;

namespace iMobility.View
{
    /// <summary>
    /// Declares the template part that OnApplyTemplate looks up; a template without it leaves the
    /// control working, with no selection tracking.
    /// </summary>
    [TemplatePart(Name = "PART_PopSelector", Type = typeof(ItemsControl))]
    public class DialControl : UserControl
    {
        #region Fields

        readonly IAppLog _log = new AppLog(String.Empty, true);
        readonly IDialMgr _dialSDK = new DialMgr();

        #endregion

        #region Constructor

        public DialControl()
        {
            this.DataContext = MainWindowViewModel.Instance;
            this.InitializeComponent();

            this.Loaded += DialControl_Loaded;
        }

        internal DialControl(bool isStandalone) : this()
        {
            this.IsStandalone = isStandalone;
        }

        #endregion Constructor

        #region Members

        /// <summary>
        /// Stands in for a generated initializer. The content is a placeholder element, and the
        /// look comes entirely from the "DialControlStyle" resource.
        /// </summary>
        void InitializeComponent()
        {
            this.Content = new FrameworkElement(); // Workaround for "Object reference not set to instance of an object." error
            this.Style = (Style)TryFindResource("DialControlStyle");
        }

        /// <summary>
        /// Always the DialMainPageVM singleton, not the DataContext, which is the main window view
        /// model.
        /// </summary>
        DialMainPageVM VM
        {
            get
            {
                return DialMainPageVM.Instance;
            }
        }

        #endregion Members

        #region Dependency Properties

        /// <summary>
        /// Read-only from outside; only the internal constructor sets it, through the private
        /// setter and the key, so instances built with the public constructor keep the default
        /// false.
        /// </summary>
        static readonly DependencyPropertyKey IsStandalonePropertyKey = DependencyProperty.RegisterReadOnly(
            "IsStandalone", typeof(bool), typeof(DialControl), new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsStandaloneProperty = IsStandalonePropertyKey.DependencyProperty;

        public bool IsStandalone
        {
            get
            {
                return (bool)GetValue(IsStandaloneProperty);
            }
            private set
            {
                SetValue(IsStandalonePropertyKey, value);
            }
        }

        #endregion Dependency Properties

        #region Overrides

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Handlers are detached from the previous part first, so a re-applied template leaves
            // no stale element raising selection events into this control.
            if (PART_PopSelector != null)
            {
                // TreeView is tested first because it does not derive from Selector; item
                // selection in a tree is reported through TreeViewItem.SelectedEvent, which
                // bubbles up from the items.
                if (PART_PopSelector is TreeView)
                    PART_PopSelector.RemoveHandler(TreeViewItem.SelectedEvent, new RoutedEventHandler(OnTreeViewItemSelected));
                else if (PART_PopSelector is Selector)
                    PART_PopSelector.RemoveHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(OnSelectorSelectionChanged));
            }

            PART_PopSelector = (this.GetTemplateChild("PART_PopSelector")) as ItemsControl;

            if (PART_PopSelector != null)
            {
                if (PART_PopSelector is TreeView)
                    PART_PopSelector.AddHandler(TreeViewItem.SelectedEvent, new RoutedEventHandler(OnTreeViewItemSelected));
                else if (PART_PopSelector is Selector)
                    PART_PopSelector.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(OnSelectorSelectionChanged));
            }
        }

        #endregion Overrides

        #region PartComponents

        public ItemsControl PART_PopSelector;

        #endregion PartComponents

        #region EventHandlers

        /// <summary>
        /// If the control loads hidden, a one-shot IsVisibleChanged handler defers Init until the
        /// first visibility change.
        /// </summary>
        private void DialControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.IsVisible)
            {
                App.DialDispatcher.BeginInvoke(new Action(VM.Init));
            }
            else
            {
                this.IsVisibleChanged += DialControl_IsVisibleChanged;
            }
        }

        private void DialControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribing first keeps Init from being queued more than once.
            this.IsVisibleChanged -= DialControl_IsVisibleChanged;
            App.DialDispatcher.BeginInvoke(new Action(VM.Init));
        }

        private void OnTreeViewItemSelected(object sender, RoutedEventArgs e)
        {
            // A header that isn't a DialPop passes null, which switches back to global dial
            // properties.
            var treeViewItem = e.OriginalSource as TreeViewItem;

            if (treeViewItem != null)
                UpdateSelectedPop(treeViewItem.Header as DialPop);
        }

        private void OnSelectorSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles, so events from nested selectors inside the part are
            // ignored; only the part's own selection counts.
            if (e.OriginalSource == PART_PopSelector)
                UpdateSelectedPop((PART_PopSelector as Selector).SelectedItem as DialPop);
        }

        /// <summary>
        /// For example, picking a pop stores its CDialPop and sets GlobalDialProperties to false;
        /// clearing the selection stores null and sets it to true.
        /// </summary>
        private static void UpdateSelectedPop(DialPop selectedPop)
        {
            if (selectedPop != null)
            {
                DialUtil.Instance.SelectedPop = selectedPop.CDialPop;
                DialUtil.Instance.GlobalDialProperties = false;
            }
            else
            {
                DialUtil.Instance.SelectedPop = null;
                DialUtil.Instance.GlobalDialProperties = true;
            }
        }

        #endregion EventHandlers
    }
}
