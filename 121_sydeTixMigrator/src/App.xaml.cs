using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.Migrator
{
    /// <summary>
    /// Migrator.exe: asks whether to migrate the older client's settings, in the window titled and
    /// labelled by its "/caption:", "/message:", "/yes:" and "/no:" arguments (the defaults else)
    /// and branded by the active profile's UIConfig.xml. Exits with 0 for Yes, 1 otherwise.
    /// </summary>
    public partial class App : Application
    {
        public static ImageSource AppIcon { get; private set; }

        private void App_Startup(object sender, StartupEventArgs e)
        {
            AppLog.Initialize("Migrator.log");
            var labels = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string arg in e.Args)
            {
                int colon = arg.IndexOf(':');
                if (arg.StartsWith("/") && colon > 1)
                {
                    labels[arg.Substring(1, colon - 1)] = arg.Substring(colon + 1);
                }
            }

            UIConfig.Instance.LoadFromFile(Path.Combine(ActivePath.GetActiveProfilePath(), "UIConfig.xml"));
            ReBrandConfig brand = UIConfig.Instance.ReBrand;
            if (brand != null && !string.IsNullOrEmpty(brand.WindowIcon))
            {
                AppIcon = ImageUtils.CreateIcon(brand.WindowIcon);
            }

            var window = new MessageBoxEXWindow();
            window.Title = brand != null && !string.IsNullOrEmpty(brand.TitleText) ? brand.TitleText : Label(labels, "caption", Constants.MigrationMessageBoxCaption);
            window.Message.Document = new FlowDocument(new Paragraph(new Run(Label(labels, "message", Constants.MigrationMessageBoxText))));
            window.ButtonYes.Content = Label(labels, "yes", "Yes");
            window.ButtonNo.Content = Label(labels, "no", "No");
            window.ButtonYes.IsDefault = true;
            window.ButtonOK.Visibility = Visibility.Collapsed;
            window.ButtonCancel.Visibility = Visibility.Collapsed;
            window.DontShowAgainCheckPanel.Visibility = Visibility.Collapsed;
            window.ShowDialog();
            Shutdown(window.Result == MessageBoxResult.Yes ? 0 : 1);
        }

        private static string Label(Dictionary<string, string> labels, string name, string defaultLabel)
        {
            string label;
            return labels.TryGetValue(name, out label) && label.Length > 0 ? label : defaultLabel;
        }
    }
}
