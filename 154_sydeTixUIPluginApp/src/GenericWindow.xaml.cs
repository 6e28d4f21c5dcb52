using System.Windows;
using System.Windows.Controls;

using sydeTix.UIPluginApp.Util;
using sydeTix.UIPluginApp.ViewModel;

using sydeTix.Logger;

namespace sydeTix.UIPluginApp
{
    /// <summary>
    /// Interaction logic for GenericWindow
    /// 
    /// This hosts a frame. Set the source of the frame from the view model,
    /// and it will navigate to the page.
    /// </summary>
    public partial class GenericWindow : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GenericWindow"/> class.
        /// </summary>
        public GenericWindow()
            : base()
         {
            // Loads the XAML, including DialogFrame, which must exist before a view model sets the
            // frame's source.
            this.InitializeComponent();
        }

    }
}
