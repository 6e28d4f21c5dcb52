/*
 * Code-behind for the About window: it shows a brand logo, binds the window to a new
 * AboutViewModel, and lets Escape raise the Close command. The logo starts as the rebrand window
 * icon when that file exists. A BrandingImageFileHelper is handed SetBrandLogo so it can replace
 * the logo. On closing, UnloadBrushes clears the logo through the same setter if the helper
 * reports that an image was set. Hyperlinks open in the default handler only for non-file URIs
 * that use their scheme's default port.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.ComponentModel;
using System.IO;
using iMobility.Util;
using iMobility.ViewModel;
using System.Windows.Threading;
using sydeTix.Logger;

namespace iMobility
{
    /// <summary>
    /// Interaction logic for About page window.
    /// </summary>
    partial class About
    {
        private readonly AboutViewModel _aboutViewModel;
        private readonly Image _brandLogoImage;
        private readonly BrandingImageFileHelper _brandLogoInfo;

        public About()
        {
            InitializeComponent();

            // The logo element is cached before the rebrand check because both the icon swap and
            // the helper below read and write its Source.
            this._brandLogoImage = this.PART_BrandLogo;
            if (UIConfig.Instance.HasRebrand)
            {
                if (File.Exists(UIConfig.Instance.ReBrand.WindowIcon))
                {
                    this._brandLogoImage.Source = sydeTix.Presentation.Utils.ImageUtils.CreateIcon(UIConfig.Instance.ReBrand.WindowIcon);
                }
            }

            // The helper receives whatever Source the logo holds at this point, either the rebrand
            // icon or the XAML default, together with SetBrandLogo as its callback.
            _brandLogoInfo = new BrandingImageFileHelper(App.AssemblyDir, "MainLogo", this._brandLogoImage.Source, SetBrandLogo);


            this._aboutViewModel = new AboutViewModel();
            this.DataContext = this._aboutViewModel;

            // Close window when user hits escape
            var keyBinding = new KeyBinding(ApplicationCommands.Close, Key.Escape, ModifierKeys.None);
            this.InputBindings.Add(keyBinding);
        }

        private void SetBrandLogo(ImageSource imageSource)
        {
            this._brandLogoImage.Source = imageSource;
            // Asks WPF to re-evaluate command CanExecute states after the logo changes.
            CommandManager.InvalidateRequerySuggested();
        }

        private void UnloadBrushes()
        {
            if (this._brandLogoInfo.ImageSet)
            {
                SetBrandLogo(null);
            }
        }

        private void AboutFlowDoc_Unloaded(object sender, RoutedEventArgs e)
        {
            var view = (FlowDocumentScrollViewer)sender;
            // Detaches the FlowDocument when the viewer unloads, so the document is no longer held
            // by this viewer.
            view.Document = null;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            UnloadBrushes();
        }

        private void OnHyperlinkClicked(object sender, RoutedEventArgs e)
        {
            var link = (Hyperlink)sender;
            var uri = link.NavigateUri;
            // For example, an https link on port 443 opens, while a file URI or a link with an
            // explicit non-default port such as 8080 is ignored.
            if (uri != null && !uri.IsFile && uri.IsDefaultPort)
            {
                Process.Start(uri.ToString());
            }
        }
    }
}
