/*
 * Shows an options page that is either empty or carries one message; the second constructor loads
 * the markup and then puts the given text into the InformationMsg label.
 */
using System;
using System.Windows.Controls;
using iMobility.Resources;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for BlankOptionsPage.xaml
    /// </summary>
    internal partial class BlankOptionsPage : Page
    {
        public BlankOptionsPage()
        {
            InitializeComponent();
        }

        public BlankOptionsPage(String displayMsg)
        {
            try
            {
                InitializeComponent();
                InformationMsg.Content = displayMsg;
            }
            catch (Exception)
            {

            }
        }

    }
}
