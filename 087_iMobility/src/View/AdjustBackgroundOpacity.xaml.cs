/*
 * Lets the user change the opacity of the application-level brush resource named
 * MainWindowBackgroundBrush with a slider. The constructor copies the brush's current opacity into
 * the slider, and each slider change writes the new value straight back to that brush instance.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects; 
using iMobility.Util;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for AdjustBackgroundOpacity.xaml
    /// </summary>
    internal partial class AdjustBackgroundOpacity : Window
    {
        public AdjustBackgroundOpacity()
        {
            UIHelpers.SetDefaultWindowTitle(this);
            InitializeComponent();

            double dSolidColorBrushOpacity = 0.0;
            // If the brush cannot be used, the slider keeps its initial value.
            if (GetSolidColorBrushOpacity("MainWindowBackgroundBrush", ref dSolidColorBrushOpacity))
            {
                slider1.Value = dSolidColorBrushOpacity;
            }
        }

        private void slider1_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            SetSolidColorBrushOpacity("MainWindowBackgroundBrush", e.NewValue);
        }

        private void SetSolidColorBrushOpacity(string resourceName, double dOpacity)
        {
            SolidColorBrush scb = GetSolidColorBrush(resourceName);
            if (scb != null)
            {
                scb.Opacity = dOpacity;
            }
        }

        private bool GetSolidColorBrushOpacity(string resourceName, ref double dOpacity)
        {
            SolidColorBrush scb = GetSolidColorBrush(resourceName);
            if (scb != null)
            {
                dOpacity = scb.Opacity;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns null rather than throwing when the resource is missing, is not a
        /// SolidColorBrush, or is frozen, since a frozen brush cannot have its opacity changed. A
        /// missing key throws from FindResource, and a non-brush gives null from the as cast, which
        /// makes IsFrozen throw; both exceptions are caught here.
        /// </summary>
        private SolidColorBrush GetSolidColorBrush(string resourceName)
        {
            SolidColorBrush scb = null;
            try
            {
                scb = App.Current.FindResource(resourceName) as SolidColorBrush;
                if (scb.IsFrozen)
                {
                    scb = null;
                }
            }
            catch (Exception)
            {
                scb = null;
            }

            return scb;
        }
    }
}
