using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using sydeTix.Logger;

namespace sydeTix.Migrator
{
    /// <summary>
    /// Utility class for Images
    /// </summary>
    internal class ImageUtils
    {
        private static readonly IAppLog _log = new AppLog("", true);

        /// <summary>
        /// Is it a valid Uri that points to an application resource
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static bool IsResourceUri(Uri uri)
        {
            if (uri == null)
            {
                return false;
            }

            if (uri.IsFile)
            {
                return false;
            }

            if (uri.Host.ToLowerInvariant() == "application:,,,")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Is it an icon Uri that points to a valid .ico file
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static bool IsIconUri(Uri uri)
        {
            if (uri == null)
            {
                return false;
            }

            return uri.LocalPath.ToLowerInvariant().EndsWith(".ico");

        }

        /// <summary>
        /// Copies the decoded image into memory so the returned image does not keep the file open.
        /// If the copy fails, the original file-backed image is returned. If loading fails, the
        /// result is null.
        /// </summary>
        private static BitmapImage LoadBitmapImageFromFile(Uri uri)
        {
            BitmapImage retVal = null;
            try
            {
                retVal = new BitmapImage(uri);
                if (retVal != null)
                {
                    //steal bits
                    BitmapImage safeImage = CopyBitmapImage(retVal);
                    if (safeImage != null)
                    {
                        retVal = null;
                        retVal = safeImage;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Info(ex);
            }

            return retVal;
        }

        /// <summary>
        /// Resource images are not copied because they come from the application package, not a
        /// disk file. Returns null on failure.
        /// </summary>
        private static BitmapImage LoadBitmapImageFromResource(Uri uri)
        {
            try
            {
                return new BitmapImage(uri);
            }
            catch (Exception ex)
            {
                _log.Info(ex);
                return null;
            }
        }

        /// <summary>
        /// Attempts to load a  bitmap image from file or Resource.
        /// This method forcibly copies the image into memory
        /// and returns a handle to the in-memory copy to unlock the
        /// underlying file on disk to prevent any issues with
        /// hotswapping tray icons.
        /// </summary>
        /// <param name="uri"></param>
        /// <returns></returns>
        public static BitmapImage LoadBitmapImageFromUri(Uri uri)
        {
            if (uri == null)
            {
                return null;
            }

            if (IsResourceUri(uri))
            {
                return LoadBitmapImageFromResource(uri);
            }

            // load from files
            return LoadBitmapImageFromFile(uri);
        }

        /// <summary>
        /// Makes a clone of the supplied bitmap image not bound to any disk file.
        /// (avoids "URI scheme is not supported" exception when using the original uri,
        /// after the main window is closed).
        /// </summary>
        /// <param name="bimg"></param>
        /// <returns></returns>
        public static BitmapImage CopyBitmapImage(BitmapImage bimg)
        {
            try
            {
                var stream = new System.IO.MemoryStream();
                var encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bimg));
                encoder.Save(stream);
                stream.Position = 0;

                var img = new BitmapImage();
                img.BeginInit();
                img.StreamSource = stream;
                img.EndInit();

                return img;
            }
            catch (Exception ex)
            {
                _log.Info(ex);
                return null;
            }
        }

        /// <summary>
        /// Load an icon from a given path/URI.
        /// 
        /// Assumption: Icon resources are packaged inside with the application.
        /// Otherwise it will be a relative or absolute path resource.
        /// If no absolute path is given, assume the icon is available relative to the executable
        /// directory.
        /// </summary>
        /// <param name="iconLocation"></param>
        /// <returns></returns>
        public static BitmapFrame CreateIcon(string iconLocation)
        {
            BitmapFrame logo = null;
            try
            {
                Uri iconUri = new Uri(iconLocation, UriKind.RelativeOrAbsolute);
                if (!iconUri.IsAbsoluteUri)
                {
                    iconUri = new Uri(Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, iconLocation)));
                }
                System.IO.Stream imgStr = null;
                if (IsResourceUri(iconUri))
                {
                    imgStr = Application.GetResourceStream(iconUri).Stream;
                }
                else
                {
                    // copy icon file into memory - THIS is important since
                    // otherwise we will lock on the file between clicks!
                    imgStr = Utils.CopyFileToMemoryStream(iconUri.LocalPath);
                }

                // Create logo bitmap
                logo = BitmapFrame.Create(imgStr);
                if (logo != null)
                {
                    // A frozen frame is read-only and can be used from other threads.
                    logo.Freeze();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                logo = null;
            }
            return logo;
        }
    }
}
