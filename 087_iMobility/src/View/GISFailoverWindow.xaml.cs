/*
 * Shows a connection prompt and records which failover action the user picks. For every
 * EnumFailoverAction value, the prompt is indexed by the value's name and the entry is cast to a
 * hyperlink. Each link shares one command that stores its value in Action and closes the window.
 */
using System;
using iMobility.ViewModel;
using iMobility.WPFExtensions;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for GISFailoverWindow.xaml
    /// </summary>
    partial class GISFailoverWindow : GlassWindow
    {
        public GISFailoverWindow(ConnectionPrompt prompt)
            : base()
        {
            this.InitializeComponent();
         
            var cmd = new RelayCommand(this.OnCommand_Executed);
            foreach (EnumFailoverAction ccAction in Enum.GetValues(typeof(EnumFailoverAction)))
            {
                // An entry that isn't a ConnectionPromptHyperlink makes this cast throw, so the
                // constructor fails.
                var link = (ConnectionPromptHyperlink)prompt[ccAction.ToString()];
                link.Command = cmd;
                link.CommandParameter = ccAction;
            }
            this.CpConnectionPrompt.Content = prompt;
        }

        /// <summary>
        /// Keeps the enum's default value if the window closes without a link being clicked.
        /// </summary>
        public EnumFailoverAction Action { get; private set; }

        private void OnCommand_Executed(object param)
        {
            this.Action = (EnumFailoverAction)param;
            this.Close();
        }
    }
}
