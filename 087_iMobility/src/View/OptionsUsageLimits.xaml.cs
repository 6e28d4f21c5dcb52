/*
 * Code-behind for the usage-limits options page. It hides cellular limit items when mobile data is
 * unsupported, rebuilds the selected item's template when the selection changes, and opens one
 * non-modal DefaultUsageLimits window beside the clicked button. When the page closes, it closes
 * that window and commits the view model. It also gives each slider thumb a tooltip bound to
 * DisplayValue. The thumb and its repeat buttons share that tooltip and a one-second close timer
 * through their Tag.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Threading;
using iMobility.Model;
using iMobility.ViewModel;
using iMobility.WPFExtensions;
using sydeTix.Logger;

namespace iMobility.View
{
	///<summary>
	///Manages Usage Limits configuration options.
	///</summary>
    internal partial class OptionsUsageLimits
    {
	    private static readonly IAppLog _log = new AppLog("`UsageLimits:", true);
		/// <summary>
		/// Holds at most one open defaults window. It is reset to null when that window closes.
		/// </summary>
		private DefaultUsageLimits _defaultUsageLimits;
        public OptionsUsageLimits()
        {
            InitializeComponent();
        }

        ///<summary>
        ///Instance of UsageLimitsVM
        ///</summary>
        private UsageLimitsVM VM
        {
            get { return (UsageLimitsVM)DataContext; }
        }

        #region Eventhandlers

        private void Items_Filter(object sender, FilterEventArgs e)
        {
            // When mobile data is supported, every item is shown, whatever its source.
            if (OptionsPanelVM.Instance.IsMobileDataSupported)
            {
                e.Accepted = true;
                return;
            }

            UsageLimitItem item = (UsageLimitItem)e.Item;
            switch (item.UsageDataSource)
            {
                case sydeTix.Constants.EnumUsageDataSource.Cellular:
                    e.Accepted = false;
                    break;
                default:
                    e.Accepted = true;
                    break;
            }
        }

        private void Items_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Force reevaluation of data template to avoid stale data bindings..
            var template = cpSelectedItem.ContentTemplate;
            // Setting null first matters, because assigning the same template again would not
            // count as a change.
            cpSelectedItem.ContentTemplate = null;
            cpSelectedItem.ContentTemplate = template;
        }

        private void DefaultLimits_Click(object sender, RoutedEventArgs e )
        {
            // A second click while the window exists only calls Show again. It does not create or
            // reposition a window.
            if (_defaultUsageLimits == null)
            {
                _defaultUsageLimits = new DefaultUsageLimits()
                {
                    DataContext = DataContext,
                    Owner = Window.GetWindow(this)
                };
                // Clearing the field on close lets the next click build and position a fresh
                // window.
                _defaultUsageLimits.Closed += (sender2, e2) => _defaultUsageLimits = null;

                //Position near options window
                var ownerWindow = Window.GetWindow(this);
                var senderElement = (FrameworkElement)sender;
                var transform = senderElement.TransformToAncestor(ownerWindow);
                // Gets the button's top-right corner in window coordinates, then offsets it by the
                // owner's position. For example, a button at (300, 40) that is 80 wide, in an
                // owner at Left 100 and Top 50, places the dialog at (480, 90).
                var point = transform.Transform(new Point(senderElement.ActualWidth, 0));
                _defaultUsageLimits.WindowStartupLocation = WindowStartupLocation.Manual;
                _defaultUsageLimits.Left = ownerWindow.Left + point.X;
                _defaultUsageLimits.Top = ownerWindow.Top + point.Y;
            }
            _log.Info("Showing DefaultUsageLimits");
            _defaultUsageLimits.Show();

            //Need to force default window location in case the window was opened by mouse and then resized .
            _defaultUsageLimits.Width += 2.220446049250313e-16;
            _defaultUsageLimits.ClearValue(WidthProperty);
        }

        private void OptionsPage_PageClosing(object sender, System.Windows.RoutedEventArgs e)
        {
            //Close DefaultUsageLimits window
            if (_defaultUsageLimits != null)
                _defaultUsageLimits.Close();

            // Commits after the defaults window is closed, so the pending changes are kept when
            // the page closes.
            VM.Commit();
        }

        #endregion

        #region Slider ToolTips

        /// <summary>
        /// Sliders whose template lacks a track or thumb get no tooltip. Missing repeat buttons are
        /// passed as null and skipped.
        /// </summary>
        private void Slider_Loaded(object sender, RoutedEventArgs e)
        {
            var slider = (Slider) sender;

            //Look for the Track element in the slider template 
            if (slider.Template is ControlTemplate template)
            {
                var track = template.FindName("PART_Track", slider) as Track;
                if (track?.Thumb != null)
                {
                    var decreaseButton = template.FindName("PART_DecreaseButton", slider) as RepeatButton;
                    var increaseButton = template.FindName("PART_IncreaseButton", slider) as RepeatButton;
                    SetThumbToolTip(slider, track.Thumb, decreaseButton, increaseButton);
                    
                }
            }
        }

        /// <summary>
        /// Builds one tooltip and one close timer per slider. The pair is stored in the Tag of the
        /// thumb and of each repeat button, so the static handlers can reach them from the sender
        /// alone.
        /// </summary>
        private static void SetThumbToolTip(Slider slider, Thumb thumb, params RepeatButton[] repeatButtons)
        {
            var toolTip = new ToolTip
            {
                CustomPopupPlacementCallback = AutoToolTipCustomPlacementCallback,
                Placement = PlacementMode.Custom,
                PlacementTarget = thumb
            };
            // The source is the slider's DataContext as it is when the slider loads. The binding
            // does not follow later DataContext changes.
            BindingOperations.SetBinding(toolTip, ContentControl.ContentProperty, new Binding("DisplayValue") { Source = slider.DataContext });

            var toolTipCloseTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1),
                Tag = toolTip
            };
            toolTipCloseTimer.Tick += OnCloseToolTip;

            var tag = new KeyValuePair<ToolTip, DispatcherTimer>(toolTip, toolTipCloseTimer);

            thumb.Tag = tag;
            thumb.DragStarted += OpenToolTip;
            thumb.DragCompleted += CloseToolTip;
            // Opening again on each drag step keeps the tooltip shown and repositions it as the
            // thumb moves.
            thumb.DragDelta += OpenToolTip;

            //Repeat buttons Open and Close the tooltip when clicked.
            foreach (var button in repeatButtons)
            {
                if (button != null)
                {
                    button.Tag = tag;
                    button.Click += OpenToolTip;
                    button.PreviewMouseLeftButtonDown += OpenToolTip;
                    button.PreviewMouseLeftButtonUp += CloseToolTip;
                }
            }
        }

        /// <summary>
        /// Stopping the timer cancels a close scheduled by an earlier release, so a quick second
        /// press keeps the tooltip open.
        /// </summary>
        private static void OpenToolTip(object sender, System.EventArgs e)
        {
            var fe = (FrameworkElement)sender;
            var tag = (KeyValuePair<ToolTip, DispatcherTimer>)fe.Tag;
            ToolTip toolTip = tag.Key;
            DispatcherTimer closeTimer = tag.Value;
            closeTimer.Stop();

            // Tooltip doesn't seem to refresh placement unless this value is modified.
            toolTip.HorizontalOffset = 2.220446049250313e-16; 
            // The net offset stays 0. Only the change itself matters.
            toolTip.HorizontalOffset = 0;
            toolTip.IsOpen = true;
        }

        /// <summary>
        /// The tooltip is not closed here. It stays visible for the one-second timer interval after
        /// the release.
        /// </summary>
        private static void CloseToolTip(object sender, System.EventArgs e)
        {
            var fe = (FrameworkElement)sender;
            var tag = (KeyValuePair<ToolTip, DispatcherTimer>)fe.Tag;
            DispatcherTimer closeTimer = tag.Value;
            closeTimer.Start();
        }

        private static void OnCloseToolTip(object sender, System.EventArgs e)
        {
            var timer = (DispatcherTimer)sender;
            var toolTip = (ToolTip)timer.Tag;
            // Stopping the timer makes each Start lead to a single close.
            timer.Stop();
            toolTip.IsOpen = false;
        }

        /// <summary>
        /// Position to use for the tooltip
        /// </summary>
        private static CustomPopupPlacement[] AutoToolTipCustomPlacementCallback(Size popupSize, Size targetSize, Point offset)
        {
            // Centres the popup horizontally under the thumb. For example, a thumb 20 wide and a
            // popup 60 wide give x = -20, with y at the thumb's height.
            return new[] { new CustomPopupPlacement(
                new Point(
                    (targetSize.Width-popupSize.Width) * 0.5 ,
                    targetSize.Height), 
                PopupPrimaryAxis.Horizontal) };
        }

        #endregion
    }
}
