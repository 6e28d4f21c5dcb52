using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using iMobility.Model;
using iMobility.Util;
using iMobility.View;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;
using sydeTix.PluginConstants;
using RelayCommand = sydeTix.UIPluginApp.ViewModel.RelayCommand;

namespace iMobility.ViewModel
{
    /// <summary>
    /// The user's quick-launch applications (the AppLauncher plug-in's user-defined ones): listed,
    /// edited in EditQuickLaunchAppsWindow, removed; every change is handed to the plug-in
    /// (UpdateDefinedApps) and the launch lists are read again.
    /// </summary>
    internal class QuickLaunchAppsViewModel : BaseWindowViewModel
    {
        static readonly IAppLog _log = new AppLog("`QL:", true);

        QuickLaunchApp _selectedQuickLaunchApp;

        public QuickLaunchAppsViewModel()
        {
            QuickLaunchApps = new ObservableCollection<QuickLaunchApp>(AppLaunchUtil.Instance.UserApps.Select(Convert));
            AddCommand = new RelayCommand(o => Edit(null));
            ModifyCommand = new RelayCommand(o => Edit(o as QuickLaunchApp), o => o is QuickLaunchApp);
            DeleteCommand = new RelayCommand(o => Delete((QuickLaunchApp)o), o => o is QuickLaunchApp);
        }

        public Window ParentWindow { get; set; }

        public ObservableCollection<QuickLaunchApp> QuickLaunchApps { get; private set; }

        /// <summary>
        /// The application being edited: a copy, so a cancelled edit changes nothing.
        /// </summary>
        public QuickLaunchApp SelectedQuickLaunchApp
        {
            get { return _selectedQuickLaunchApp; }
            set { SetValue(ref _selectedQuickLaunchApp, value); }
        }

        public RelayCommand AddCommand { get; private set; }
        public RelayCommand ModifyCommand { get; private set; }
        public RelayCommand DeleteCommand { get; private set; }

        void Edit(QuickLaunchApp app)
        {
            SelectedQuickLaunchApp = app == null ? new QuickLaunchApp { AppId = Guid.NewGuid().ToString() } : (QuickLaunchApp)app.Clone();
            SelectedQuickLaunchApp.IsDirty = false;
            var window = new EditQuickLaunchAppsWindow(this) { Owner = ParentWindow };
            window.ShowDialog();
            if (SelectedQuickLaunchApp.IsDirty && !string.IsNullOrEmpty(SelectedQuickLaunchApp.AppPath))
            {
                int index = app == null ? -1 : QuickLaunchApps.IndexOf(app);
                if (index < 0)
                {
                    QuickLaunchApps.Add(SelectedQuickLaunchApp);
                }
                else
                {
                    QuickLaunchApps[index] = SelectedQuickLaunchApp;
                }
                Save();
            }
        }

        void Delete(QuickLaunchApp app)
        {
            if (QuickLaunchApps.Remove(app))
            {
                Save();
            }
        }

        void Save()
        {
            var document = new AppLauncher { UserDef = new UserDefinedApps() };
            document.UserDef.AppList.AddRange(QuickLaunchApps.Select(Convert));
            var xml = new StringWriter();
            new XmlSerializer(typeof(AppLauncher)).Serialize(xml, document);
            _log.Info("Saving {0} quick launch applications", QuickLaunchApps.Count);
            App.EpDispatcher.BeginInvoke(() =>
            {
                string output;
                EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.AppLauncher.UpdateDefinedApps " + xml, out output);
                App.UiDispatcher.BeginInvoke(AppLaunchUtil.InvalidateCache);
            });
        }

        static QuickLaunchApp Convert(AppToLaunch src)
        {
            var dst = new QuickLaunchApp
            {
                AppId = src.AppId,
                AppDescription = src.AppDesc,
                AppType = src.AppType,
                AppPath = src.Location,
                AppIconPath = src.Icon == null ? null : src.Icon.Value,
                PinAppIcon = src.Icon != null && src.Icon.Pin,
                InternetConnectivityRequired = src.LaunchCondition != null && !string.IsNullOrEmpty(src.LaunchCondition.Internet),
                CorpVpnConnectivityRequired = src.LaunchCondition != null && !string.IsNullOrEmpty(src.LaunchCondition.VPN)
            };
            if (dst.IsURL)
            {
                dst.UrlArguments = src.Arguments;
            }
            else
            {
                dst.AppArguments = src.Arguments;
            }
            return dst;
        }

        static AppToLaunch Convert(QuickLaunchApp src)
        {
            return new AppToLaunch
            {
                AppId = src.AppId,
                AppName = src.AppId,
                AppDesc = src.AppDescription,
                AppType = src.AppType,
                Location = src.AppPath,
                Arguments = src.IsURL ? src.UrlArguments : src.AppArguments,
                Icon = string.IsNullOrEmpty(src.AppIconPath) ? null : new ApplicationIcon { Value = src.AppIconPath, Pin = src.PinAppIcon },
                LaunchCondition = (src.InternetConnectivityRequired || src.CorpVpnConnectivityRequired)
                    ? new LaunchCondition { Internet = src.InternetConnectivityRequired ? "true" : null, VPN = src.CorpVpnConnectivityRequired ? "true" : null }
                    : null
            };
        }

        protected override void CleanUp()
        {
        }
    }
}
