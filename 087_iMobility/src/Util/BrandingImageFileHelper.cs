/*
 * Keeps a branding image in step with files named Filename plus any extension in a "uiconfig"
 * subfolder, falling back to the original image when no such file can be loaded. One
 * FileSystemWatcher on the parent folder notices the uiconfig folder appearing or vanishing, and a
 * second one on uiconfig notices matching image files changing. Every relevant event only restarts
 * a short DispatcherTimer. Its tick rescans the folder, picks the newest image by last write time
 * and hands it to the caller's delegate. ImageSet, FullFilename and CompareTime record what is
 * shown, so a tick pushes an image only when that differs.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using sydeTix.Presentation.Utils;

namespace iMobility.Util
{
    public class BrandingImageFileHelper
    {
        public delegate void SetBrandImageDelegate(ImageSource imageSource);
        public const string ConfigFolder = "uiconfig";

        #region Private CImageFile class
        /// <summary>
        /// Snapshot of one candidate image file's timestamps. CompareTime is the last write time
        /// and decides which candidate wins.
        /// </summary>
        private class CImageFile : IComparable<CImageFile>
        {
            public string Filename { get; private set; }
            public DateTime CompareTime { get; private set; }
            public DateTime CreationTime { get; private set; }
            public DateTime LastAccessTime { get; private set; }
            public DateTime LastWriteTime { get; private set; }
            public FileAttributes Attributes { get; private set; }

            public CImageFile(string filename)
            {
                Filename = filename;

                CreationTime = File.GetCreationTime(filename);
                LastAccessTime = File.GetLastAccessTime(filename);
                LastWriteTime = File.GetLastWriteTime(filename);
                Attributes = File.GetAttributes(filename);
                CompareTime = LastWriteTime;
            }

            /// <summary>
            /// Orders newest first, the reverse of normal date order, so after Sort the first
            /// element is the most recently written file. Example: A written 10:00 and B written
            /// 10:05 gives B before A. A null argument sorts after every real file.
            /// </summary>
            public int CompareTo(CImageFile y)
            {
                if (y == null)
                    return 1;

                if (this.CompareTime == y.CompareTime)
                    return 0;
                if (this.CompareTime < y.CompareTime)
                    return 1;
                return -1;
            }

            /// <summary>
            /// Moves the file's last write time to now, which makes it the newest candidate on the
            /// next scan.
            /// </summary>
            public void Touch()
            {
                File.SetLastWriteTime(Filename, DateTime.Now);
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Holds the uiconfig folder with a trailing separator, so it can be used directly as the
        /// search folder.
        /// </summary>
        public string BrandLogoPath { get; set; }
        public string FullFilename { get; set; }
        public string Filename { get; set; }
        /// <summary>
        /// Last write time of the image now shown; a newer write to the same file forces a reload.
        /// </summary>
        public DateTime CompareTime { get; set; }
        public bool ImageSet { get; set; }

        /// <summary>
        /// Builds the search path, hooks the delegate and creates the timer before the watchers,
        /// because their handlers restart the timer. Starting the timer at the end performs the
        /// first load.
        /// </summary>
        public BrandingImageFileHelper(string brandlogopath, string filename, ImageSource originalImageSource, SetBrandImageDelegate setBrandingImageDelegate)
        {
            BrandLogoPath = brandlogopath + "\\uiconfig\\";
            Filename = filename;
            FullFilename = "";
            ImageSet = false;
            _originalImageSource = originalImageSource;
            SetBrandingImage += setBrandingImageDelegate;

            _brandTimer = new DispatcherTimer();
            _brandTimer.Tick += new EventHandler(OnBrandTimedEvent);
            // 20 ms is a short settle delay. The tick stops the timer, so the timer fires once per
            // start, and several starts before it fires give only one rescan.
            _brandTimer.Interval = TimeSpan.FromMilliseconds(20);

            InitWatchFolders(brandlogopath, brandlogopath + "\\uiconfig");
            _brandTimer.Start();
        }
        #endregion

        #region Private boilerplate file related routines

        /// <summary>
        /// Accepts the extension with or without its leading dot, in any letter case. Example:
        /// ".PNG" matches.
        /// </summary>
        private bool IsImageExtension(string ext)
        {
            switch (ext.ToLower())
            {
                case ".jpg":
                case "jpg":
                case ".png":
                case "png":
                case ".bmp":
                case "bmp":
                case ".gif":
                case "gif":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Refills _imageFileList with every image named Filename.* in the uiconfig folder, newest
        /// first. Any exception, such as a file vanishing between listing and reading its times, is
        /// swallowed and can leave the list partial or empty. The returned string is always empty.
        /// </summary>
        private string LoadImageFileList()
        {
            _imageFileList.Clear();

            try
            {
                if (Directory.Exists(BrandLogoPath))
                {
                    string[] files = System.IO.Directory.GetFiles(BrandLogoPath, Filename + ".*");
                    foreach (string filename in files)
                    {
                        string ext = Path.GetExtension(filename);
                        if (IsImageExtension(ext))
                        {
                            _imageFileList.Add(new CImageFile(filename));
                        }
                    }
                }

                if (_imageFileList.Count > 1)
                    _imageFileList.Sort();
            }
            catch { }
            return "";
        }

        /// <summary>
        /// Returns the newest matching image, or null when none was found.
        /// </summary>
        private CImageFile FindImageFile()
        {
            LoadImageFileList();
            CImageFile imageFile = null;

            if (_imageFileList != null && _imageFileList.Count > 0)
                imageFile = _imageFileList[0];

            return imageFile;
        }

        /// <summary>
        /// Decides whether the delegate must be called and sets imageSource to the image to show.
        /// Null means revert to the original. Three cases: no file while an image is set means
        /// revert. A file that differs from the shown one by path (ignoring case) or by write time,
        /// or any file while nothing is set, means load it. If loading fails while an image is set,
        /// it also reverts. If loading fails with nothing set, it returns false and nothing
        /// changes.
        /// </summary>
        private bool NeedToUpdateImage(ref ImageSource imageSource)
        {
            bool bImageNeedsUpdate = false;

            CImageFile newFile = FindImageFile();

            if (newFile == null)
            {
                if (ImageSet)
                {
                    ImageSet = false;
                    FullFilename = "";
                    imageSource = null;
                    bImageNeedsUpdate = true;
                }
            }
            else
            {
                if (!ImageSet)
                {
                    bImageNeedsUpdate = true;
                }
                else if (FullFilename.ToLower() != newFile.Filename.ToLower())
                {
                    bImageNeedsUpdate = true;
                }
                else if (CompareTime != newFile.CompareTime)
                {
                    bImageNeedsUpdate = true;
                }

                if (bImageNeedsUpdate)
                {
                    ImageSource newImage = ImageUtils.LoadBitmapImageFromUri(newFile.Filename);
                    if (newImage != null)
                    {
                        FullFilename = newFile.Filename;
                        CompareTime = newFile.CompareTime;
                        imageSource = newImage;
                        ImageSet = true;
                    }
                    else
                    {
                        if (ImageSet)
                        {
                            ImageSet = false;
                            FullFilename = "";
                            imageSource = null;
                            bImageNeedsUpdate = true;
                        }
                    }
                }
            }
            return bImageNeedsUpdate;
        }

        #endregion Boilerplate file related routines

        #region Private files auto-watch routines

        /// <summary>
        /// _lastFile and _lastChangeTime remember the previous Changed event for the 250 ms
        /// duplicate filter in OnChanged.
        /// </summary>
        private string _lastFile = "";
        private DateTime _lastChangeTime = DateTime.Now;
        private string _watchParentPath = "";
        private string _watchUIConfigPath = "";
        private List<CImageFile> _imageFileList = new List<CImageFile>();
        private FileSystemWatcher _watchParent = new FileSystemWatcher();
        /// <summary>
        /// Null whenever the uiconfig folder is not being watched; CheckUIConfigDir uses that to
        /// detect a state change.
        /// </summary>
        private FileSystemWatcher _watchUIConfig;
        private SetBrandImageDelegate SetBrandingImage;
        /// <summary>
        /// Static, so one flag is shared by every instance. A tick that finds it set skips its
        /// rescan.
        /// </summary>
        private static bool _bBrandTimedEventSemephore = false;
        private ImageSource _originalImageSource;
        private DispatcherTimer _brandTimer;

        /// <summary>
        /// Watching uiconfig is only possible if the parent exists. When the parent is missing, no
        /// watcher is started, and only the initial tick loads anything.
        /// </summary>
        private void InitWatchFolders(string strParentPath, string strConfigPath)
        {
            _watchParentPath = strParentPath;
            _watchUIConfigPath = strConfigPath;

            if (Directory.Exists(_watchParentPath))
            {
                DoWatchParent();
                if (Directory.Exists(_watchUIConfigPath))
                    DoWatchUIConfig();
            }
        }

        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        private void DoWatchParent()
        {
            _watchParent.Path = _watchParentPath;

            // Watch for changes in LastAccess and LastWrite times, and
            // the renaming of files or directories.
            _watchParent.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName
                                     | NotifyFilters.LastWrite | NotifyFilters.LastAccess;

            // Only watch the config folder
            _watchParent.Filter = ConfigFolder;

            // Add event handlers.
            _watchParent.Changed += new FileSystemEventHandler(OnParentChanged);
            _watchParent.Created += new FileSystemEventHandler(OnParentChanged);
            _watchParent.Deleted += new FileSystemEventHandler(OnParentChanged);
            _watchParent.Renamed += new RenamedEventHandler(OnParentRenamed);

            // Begin watching.
            _watchParent.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Reacts to the uiconfig folder being created or removed. When it appears, watching
        /// starts. When it disappears, the watcher reference is dropped. Both cases restart the
        /// timer, so the image is reloaded, or reverted because no files are found.
        /// </summary>
        private void CheckUIConfigDir()
        {
            if (Directory.Exists(_watchUIConfigPath))
            {
                if (_watchUIConfig == null)
                {
                    _brandTimer.Start();
                    DoWatchUIConfig();
                }
            }
            else
            {
                if (_watchUIConfig != null)
                {
                    _brandTimer.Start();
                    _watchUIConfig = null;
                }
            }
        }

        private void OnParentChanged(object source, FileSystemEventArgs e)
        {
            CheckUIConfigDir();
        }

        private void OnParentRenamed(object source, RenamedEventArgs e)
        {
            CheckUIConfigDir();
        }

        [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
        private void DoWatchUIConfig()
        {
            _watchUIConfig = new FileSystemWatcher();

            if (_watchUIConfig != null)
            {
                _watchUIConfig.Path = _watchUIConfigPath;

                // Watch for changes in LastAccess and LastWrite times, and
                // the renaming of files or directories.
                _watchUIConfig.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName
                                        | NotifyFilters.LastWrite | NotifyFilters.LastAccess;

                // Only watch files with the branding image name
                _watchUIConfig.Filter = Filename + ".*";

                // Add event handlers.
                _watchUIConfig.Changed += new FileSystemEventHandler(OnChanged);
                _watchUIConfig.Created += new FileSystemEventHandler(OnChanged);
                _watchUIConfig.Deleted += new FileSystemEventHandler(OnChanged);
                _watchUIConfig.Renamed += new RenamedEventHandler(OnRenamed);

                // Begin watching.
                _watchUIConfig.EnableRaisingEvents = true;
            }
        }

        // Define the event handlers.
        private void OnChanged(object source, FileSystemEventArgs e)
        {
            // Specify what is done when a file is changed, created, or deleted.
            if ((e.FullPath != _lastFile) ||
                (DateTime.Now - _lastChangeTime > TimeSpan.FromMilliseconds(250)))
            {
                CheckFileThatChanged(e.FullPath);
            }

            _lastChangeTime = DateTime.Now;
            _lastFile = e.FullPath;
        }

        /// <summary>
        /// Both names are checked, so renaming a matching file to something else, or renaming
        /// another file to a matching name, triggers a rescan.
        /// </summary>
        private void OnRenamed(object source, RenamedEventArgs e)
        {
            CheckFileThatChanged(e.OldFullPath);
            CheckFileThatChanged(e.FullPath);
        }

        /// <summary>
        /// Only files whose base name equals Filename, ignoring case, matter. A copied-in file can
        /// keep an old write time. Example: shown image written 10:05, new file stamped 09:00.
        /// Touching it makes it newest, so the scan picks it instead of the older current image.
        /// </summary>
        private void CheckFileThatChanged(string filename)
        {
            if (Path.GetFileNameWithoutExtension(filename).ToLower() == Filename.ToLower())
            {
                if (File.Exists(filename))
                {
                    try
                    {
                        CImageFile check = new CImageFile(filename);
                        if (CompareTime > check.CompareTime)
                            check.Touch();
                    }
                    catch (IOException) { }
                }

                // Restarted even when the file no longer exists, so a deletion also leads to a
                // rescan and possibly a revert.
                _brandTimer.Start();
            }
        }

        #endregion File auto-watch routines

        #region Brand event method
        private void OnBrandTimedEvent(object sender, EventArgs e)
        {
            // Stopping first makes each start of the timer produce a single rescan.
            _brandTimer.Stop();

            if (!_bBrandTimedEventSemephore)
            {
                _bBrandTimedEventSemephore = true;
                ImageSource imageSource = null;
                // A true result with a null image means no usable file remains, so the original
                // image passed to the constructor is restored.
                if (NeedToUpdateImage(ref imageSource))
                {
                    if (imageSource != null)
                        SetBrandingImage(imageSource);
                    else
                        SetBrandingImage(_originalImageSource);
                }

                _bBrandTimedEventSemephore = false;
            }
        }
        #endregion Brand event method
    }
}
