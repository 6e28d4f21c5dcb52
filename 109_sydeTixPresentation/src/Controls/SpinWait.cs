using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace sydeTix.Presentation.Controls
{
    /// <summary>
    /// The busy indicator: an open ring that turns while the control is visible.
    /// </summary>
    public class SpinWait : ContentControl
    {
        private readonly RotateTransform _rotation = new RotateTransform();

        public SpinWait()
        {
            Width = 24;
            Height = 24;
            var ring = new Ellipse
            {
                Stroke = SystemColors.HighlightBrush,
                StrokeThickness = 3,
                StrokeDashArray = new DoubleCollection { 4, 2 },
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = _rotation,
            };
            Content = ring;
            IsVisibleChanged += (sender, e) => Spin((bool)e.NewValue);
        }

        private void Spin(bool on)
        {
            var turn = on ? new DoubleAnimation(0, 360, TimeSpan.FromSeconds(1)) { RepeatBehavior = RepeatBehavior.Forever } : null;
            _rotation.BeginAnimation(RotateTransform.AngleProperty, turn);
        }
    }
}
