/*
 * Options page for dial properties, bound to the given view model. On closing, a canceled page
 * runs the view model's close command and any other page runs its save command. Key-up handlers on
 * the access field and the call-waiting box rebuild the dial string after each keystroke.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

using sydeTix.Logger;
using sydeTix.DialSDK;

using iMobility.ViewModel;
using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for OptionsDialProperties.xaml
    /// </summary>
    partial class OptionsDialProperties : OptionsPage
    {
        #region Fields

        readonly IAppLog _log = new AppLog(String.Empty, true);
        readonly IDialMgr _dialSDK = new DialMgr();

        #endregion Fields

        #region Constructors

        internal OptionsDialProperties(DialPropertiesPageVM vm)
        {
            this.DataContext = vm;
            this.PageClosing += OptionsPage_PageClosing;
            this.InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        DialPropertiesPageVM VM
        {
            get { return (DialPropertiesPageVM)this.DataContext; }
        }

        #endregion Properties

        #region EventHandlers

        void OptionsPage_PageClosing(object sender, RoutedEventArgs e)
        {
            // Both commands take no parameter; exactly one of them runs per close.
            if (this.Canceled)
                VM.CloseCommand.Execute(null);
            else
                VM.SaveCommand.Execute(null);
        }

        private void Access_KeyUp(object sender, KeyEventArgs e)
        {
            // Rebuilds the dial string on every key release, so the preview follows typing rather
            // than waiting for focus to leave.
            VM.UpdateDialString();
        }

        private void DisableCallWaiting_KeyUp(object sender, KeyEventArgs e)
        {
            // The combo box's typed text is copied into the view model before the rebuild, so
            // UpdateDialString sees what has been typed so far.
            VM.SelectedDisableCallWaiting = CB_DP_DisableCallWaiting.Text;
            VM.UpdateDialString();
        }
        
        #endregion EventHandlers
    }
}
