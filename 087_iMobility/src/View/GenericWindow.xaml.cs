using iMobility.WPFExtensions;

namespace iMobility.View
{
    /// <summary>
    /// Interaction logic for GenericWindow.xaml
    /// </summary>
    internal partial class GenericWindow : GlassWindow
    {
        /// <summary>
        /// Plain shell window; content is hosted in DialogFrame, defined in the XAML.
        /// </summary>
        public GenericWindow()
        {
            this.InitializeComponent();
        }
    }
}
