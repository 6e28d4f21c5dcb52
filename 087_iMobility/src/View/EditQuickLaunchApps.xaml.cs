/*
 * Code-behind for two quick-launch windows that share a QuickLaunchAppsViewModel as their
 * DataContext. EditQuickLaunchAppsWindow edits VM.SelectedQuickLaunchApp. File dialogs and file
 * drops fill in the program and icon paths, the icon path becomes a preview image through a
 * per-window cache, and the radio buttons write the app kind back. OptionsQuickLaunchApps exposes
 * the view model's modify and delete commands as list box resources.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using iMobility.Resources;
using iMobility.ViewModel;
using iMobility.WPFExtensions;
using sydeTix.Logger;
using sydeTix.Presentation.Utils;
using Microsoft.Win32;

namespace iMobility.View
{
    internal partial class EditQuickLaunchAppsWindow
    {
        #region constructor
        private readonly IAppLog _log = new AppLog("", true);
        /// <summary>
        /// Loaded images keyed by icon path, compared without case. Only successful loads are
        /// stored, so a path that failed is tried again on the next lookup.
        /// </summary>
        private readonly Dictionary<string, ImageSource> _imageCache = new Dictionary<string, ImageSource>(StringComparer.OrdinalIgnoreCase);
        internal EditQuickLaunchAppsWindow(QuickLaunchAppsViewModel vm)
        {
            DataContext = vm;
            Loaded += OnWindowLoaded;
            InitializeComponent();
        }
        #endregion

        #region Helper Properties
        QuickLaunchAppsViewModel VM
        {
            get
            {
                return (QuickLaunchAppsViewModel)DataContext;
            }
        }
        #endregion

        #region GUI Events
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog {Title = StringTable.Get(SRID.String_SelectDesktopApp, "Select Desktop Application")};
            // The dialog opens in the nearest existing folder of the current program path.
            SetInitialDirectory(dlg, VM.SelectedQuickLaunchApp.AppPath);
            var res = dlg.ShowDialog();
            // GetValueOrDefault is false for a null result, so this holds only when the user
            // confirmed a file.
            if (res.GetValueOrDefault() && res != null)
            {
                VM.SelectedQuickLaunchApp.AppPath = dlg.FileName;
            }
        }

        private void BrowseIconButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new OpenFileDialog
                              {
                                  Title =
                                      StringTable.Get(SRID.String_SelectToolbarImage, "Select Toolbar Image"),
                                  Filter =
                                      StringTable.Get(SRID.String_ImageFilter,
                                                      "Images|*.png;*.bmp;*.jpg;*.gif|All Files|*.*")
                              };

                SetInitialDirectory(dlg, VM.SelectedQuickLaunchApp.AppIconPath);

                var res = dlg.ShowDialog();

                if (res.GetValueOrDefault() && res != null)
                {
                    // Picking the same file again leaves the current icon untouched.
                    if (VM.SelectedQuickLaunchApp.AppIconPath != dlg.FileName)
                    {
                        VM.SelectedQuickLaunchApp.AppIconPath = dlg.FileName;
                        VM.SelectedQuickLaunchApp.AppIcon = GetAppIcon();
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        private void tbProgramPath_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop, false))
                e.Effects = DragDropEffects.All;
        }

        private void tbProgramPath_Drop(object sender, DragEventArgs e)
        {
            // When several files are dropped, each is assigned in turn, so the last one stays in
            // the box.
            var fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
            foreach (string fileName in fileNames)
            {
                tbProgramPath.Text = fileName;
            }
        }

        private void OnWindowLoaded(object sender, EventArgs e)
        {
            tbName.Focus();
            // The initial state is set before the Checked handlers are attached, so showing the
            // stored value does not write back to the view model.
            AppRadioButton.IsChecked = VM.SelectedQuickLaunchApp.IsDesktopApp;
            URLRadioButton.IsChecked = VM.SelectedQuickLaunchApp.IsURL;

            AppRadioButton.Checked += (sender2, e2) => { VM.SelectedQuickLaunchApp.IsDesktopApp = true; };
            URLRadioButton.Checked += (sender2, e2) => { VM.SelectedQuickLaunchApp.IsURL = true; };
        }

        /// <summary>
        /// Returns the cached image for the current AppIconPath, or loads and caches it. Returns
        /// null when loading fails.
        /// </summary>
        private ImageSource GetAppIcon()
        {
            var path = VM.SelectedQuickLaunchApp.AppIconPath;
            if (!_imageCache.TryGetValue(path, out var icon))
            {
                var img = ImageUtils.LoadBitmapImageFromUri(path);
                icon = img;
                if (img != null)
                {
                    _imageCache[path] = icon;
                }
            }
            return icon;
        }

        private void AppIconPath_GotFocus(object sender, RoutedEventArgs e)
        {
            // TextChanged is followed only while the box has focus, so typing previews the icon
            // live.
            tbAppIconPath.TextChanged += AppIconPath_TextChanged;
        }

        private void AppIconPath_TextChanged(object sender, RoutedEventArgs e)
        {
            var img = GetAppIcon();
            if (img != null)
            {
                VM.SelectedQuickLaunchApp.AppIcon = img;
            }
            // Records whether the current text failed to give an image. The preview keeps the last
            // good icon until focus leaves.
            _hasInvalidAppIcon = img == null;
        }

        private bool _hasInvalidAppIcon;

        private void AppIconPath_LostFocus(object sender, RoutedEventArgs e)
        {
            tbAppIconPath.TextChanged -= AppIconPath_TextChanged;
            // Leaving the box with an unloadable path clears the icon, so a bad path does not keep
            // showing the previous image.
            if (_hasInvalidAppIcon)
            {
                VM.SelectedQuickLaunchApp.AppIcon = null;
                _hasInvalidAppIcon = false;
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Walks up from path until it finds an existing directory; for a file path, that is its
        /// folder. If nothing exists up to the root, GetDirectoryName yields null and
        /// InitialDirectory is not set.
        /// </summary>
        private void SetInitialDirectory(FileDialog fdlg, string path)
        {
            while (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
            {
                path = Path.GetDirectoryName(path);
            }

            if (!string.IsNullOrEmpty(path))
            {
                fdlg.InitialDirectory = path;
            }
        }
        #endregion
    }

    internal partial class OptionsQuickLaunchApps
    {
        #region constructor
        internal OptionsQuickLaunchApps(QuickLaunchAppsViewModel vm)
        {
            DataContext = vm;
            InitializeComponent();
            // The commands go into the list box resources under these keys so that item templates
            // can reach them by resource lookup.
            QuickLaunchListBox.Resources["ModifyItemCommand"] = vm.ModifyCommand;
            QuickLaunchListBox.Resources["DeleteItemCommand"] = vm.DeleteCommand;
        }
        #endregion

        #region Helper Properties
        QuickLaunchAppsViewModel VM
        {
            get
            {
                return (QuickLaunchAppsViewModel)DataContext;
            }
        }
        #endregion
    }
}
