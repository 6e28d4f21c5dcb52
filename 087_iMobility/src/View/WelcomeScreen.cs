using System.Windows;
using System.Windows.Controls;

namespace iMobility.View
{
// not exposed outside the assembly

/// <remarks>
/// Interaction logic for WelcomeScreen.xaml
/// </remarks>
internal partial class WelcomeScreen : UserControl
{
	public WelcomeScreen()
	{
		// Builds the controls declared in WelcomeScreen.xaml; this class adds no logic.
		InitializeComponent();
	}
}
} // namespace iMobility.View
