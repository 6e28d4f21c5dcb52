/*
 * SIM PIN entry window that stays above other windows when the application is set to hide its
 * window completely. It puts focus in the PIN box once loaded, because the box must be in the
 * visual tree to take focus.
 */
using System.Windows;
using System.Windows.Controls;
using iMobility.Resources;
using iMobility.Util;
using iMobility.WPFExtensions;
using iMobility.ViewModel;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for SimPinView.xaml
    /// </summary>
    internal partial class SimPinView : GlassWindow
    {
        public SimPinView()
        {
            InitializeComponent();

            if (App.HideWindowCompletely)
            {
                Topmost = true;
            }

            this.Loaded += (sender, e) =>
                                {
                                    this.EnterPINBox.Focus();
                                };
        }
    }
}
