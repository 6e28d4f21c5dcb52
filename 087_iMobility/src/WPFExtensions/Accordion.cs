/*
 * Lays out Expander children as a vertical stack with one child open. Expanding a child collapses
 * the rest, and the open child stretches to fill the height the collapsed ones leave.
 * OnInitialized hooks the Expanded event of the children present at that moment. The handler sets
 * IsExpanded on every child and invalidates measure, and MeasureOverride and ArrangeOverride then
 * place the stack.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using sydeTix.Logger;

namespace iMobility.WPFExtensions
{
    /// <summary>
    /// Declares the named template parts, and their types, that a style for this control is
    /// expected to supply.
    /// </summary>
    [TemplatePart(Name = Accordion.PART_HeaderSite,
                                Type = typeof(ToggleButton))]
    [TemplatePart(Name = Accordion.PART_ExpandSite,
                                Type = typeof(ContentPresenter))]
    public class Accordion : Panel
    {
        public const String PART_HeaderSite = "PART_HeaderSite";
        public const String PART_ExpandSite = "PART_ExpandSite";

        #region Constructors

        static Accordion()
        {
            // Points default style lookup at the Accordion type, so a theme style keyed on it
            // applies.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Accordion), new FrameworkPropertyMetadata(typeof(Accordion)));
        }

        #endregion Constructors

        #region Methods

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            InitializeAccordion();
        }

        private void InitializeAccordion()
        {
            // Only children present when initialization completes are hooked, so Expanders added
            // later never collapse their siblings.
            foreach (Expander expander in ExpanderChildren)
            {
                expander.Expanded += new RoutedEventHandler(OnExpander_Expanded);
            }
        }

        #endregion Methods

        #region Properties

        private IEnumerable<Expander> ExpanderChildren
        {
            get
            {
                foreach (object child in Children)
                {
                    Expander expander = child as Expander;
                    Logic.Assert(expander != null, "Accordion contains non-Expander child of type '{0}'", child.GetType());

                    yield return expander;
                }
            }
        }

        #endregion Protected Properties

        #region Layout

        protected override Size MeasureOverride(Size constraint)
        {
            Double width = 0;
            Double height = 0;

            foreach (Expander expander in ExpanderChildren)
            {
                // Each child gets the full width but only the height left after the children above
                // it, never below zero: with 200 available and 150 used, the next child is offered
                // 50.
                Size desiredSize = new Size(constraint.Width, Math.Max(0, constraint.Height - height));
                expander.Measure(desiredSize);
                Size measuredSize = expander.DesiredSize;
                width = Math.Max(width, measuredSize.Width);
                height += measuredSize.Height;
            }

            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            List<Expander> expanders = new List<Expander>(ExpanderChildren);
            int expanderCount = expanders.Count;
            int selectedIndex = -1;
            Double selectedTop = 0;
            Rect childRect = new Rect();

            for (int x = 0; x < expanderCount; x++)
            {
                Expander expander = expanders[x];
                // Only the first expanded child counts as selected; children after it are placed
                // by the bottom-up pass.
                if (expander.IsExpanded)
                {
                    selectedIndex = x;
                    selectedTop = childRect.Y;
                    break;
                }

                childRect.Height = expander.DesiredSize.Height;
                childRect.Width = Math.Max(arrangeSize.Width, expander.DesiredSize.Width);

                expander.Arrange(childRect);

                childRect.Y += childRect.Height;
            }

            // With none expanded, the top-down loop has already placed every child.
            if (selectedIndex != -1)
            {
                // Children below the selected one are stacked upward from the panel's bottom edge
                // at their desired heights.
                childRect.Y = arrangeSize.Height;

                for (int x = expanderCount - 1; x > selectedIndex; x--)
                {
                    Expander expander = expanders[x];
                    childRect.Height = expander.DesiredSize.Height;
                    childRect.Width = Math.Max(arrangeSize.Width, expander.DesiredSize.Width);

                    childRect.Y -= childRect.Height;
                    expander.Arrange(childRect);
                }

                Expander selectedExpander = expanders[selectedIndex];
                // The selected child fills the gap: with panel height 300 and children of 30, 100
                // and 30 where the middle one is expanded, it gets Y 30 and height 300 - 30 - 30 =
                // 240.
                childRect.Height = childRect.Y - selectedTop;
                childRect.Width = Math.Max(arrangeSize.Width, selectedExpander.DesiredSize.Width);
                childRect.Y = selectedTop;
                selectedExpander.Arrange(childRect);
            }

            return arrangeSize;
        }

        #endregion Layout

        #region Event Handling

        private void OnExpander_Expanded(Object sender, RoutedEventArgs e)
        {
            foreach (Expander expander in ExpanderChildren)
            {
                // Collapses every other child. The sender is already expanded, so this raises no
                // further Expanded event.
                expander.IsExpanded = (expander == sender);
            }

            // Measure is invalidated so the newly open child gets the spare height.
            InvalidateMeasure();
        }

        #endregion Event Handling
    }
}
