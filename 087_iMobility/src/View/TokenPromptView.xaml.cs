/*
 * A glass window that asks for an authentication token. It brings itself to the foreground,
 * focuses the token box once loaded or when FocusTokenBox fires, and selects the first combo box
 * entry if none is selected.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using iMobility.Util;
using iMobility.ViewModel;

namespace iMobility.View
{
	///<summary>
	///Class that handles authentication token prompt.
	///</summary>
	
	internal partial class TokenPromptView : WPFExtensions.GlassWindow
	{
		///<summary>
		///Constructor
		///</summary>
		public TokenPromptView()
		{
			// Focusing waits for Loaded, because the token box cannot take focus before the window
			// is shown.
			Loaded += (sender, e) => tpToken.Focus();
			InitializeComponent();
			UIHelpers.SetForegroundWindow(this);
		}

		private TokenPromptVM VM
		{
			get { return (TokenPromptVM)DataContext; }
		}

		private void OnComboBoxLoaded(object sender, RoutedEventArgs e)
		{
			ComboBox comboBox = (ComboBox)sender;
			// An existing selection is kept, and an empty list is left unselected.
			if (comboBox.SelectedIndex == -1 && comboBox.Items.Count > 0)
			{
				comboBox.SelectedIndex = 0;
			}
		}

		private void FocusTokenBox(object sender, System.Windows.RoutedEventArgs e)
		{
			tpToken.Focus();
		}
	}
}
