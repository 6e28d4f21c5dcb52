using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;

namespace sydeTix.Presentation.Controls
{
    /// <summary>
    /// An adorner that shows content through a control template over the adorned element, both
    /// bound so that later changes show at once.
    /// </summary>
    public class TemplatedAdorner : Adorner
    {
        private Control _child;

        public TemplatedAdorner(UIElement adornedElement, Binding contentBinding, Binding templateBinding)
            : base(adornedElement)
        {
            _child = new ContentControl();
            BindingOperations.SetBinding(_child, ContentControl.ContentProperty, contentBinding);
            BindingOperations.SetBinding(_child, Control.TemplateProperty, templateBinding);
            AddVisualChild(_child);
        }

        /// <summary>
        /// Lets the child go, before the adorner leaves its layer.
        /// </summary>
        public void ClearChild()
        {
            if (_child != null)
            {
                BindingOperations.ClearAllBindings(_child);
                RemoveVisualChild(_child);
                _child = null;
            }
        }

        protected override int VisualChildrenCount
        {
            get { return _child == null ? 0 : 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _child;
        }

        protected override Size MeasureOverride(Size constraint)
        {
            if (_child != null)
            {
                _child.Measure(constraint);
            }
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (_child != null)
            {
                _child.Arrange(new Rect(finalSize));
            }
            return finalSize;
        }
    }
}
