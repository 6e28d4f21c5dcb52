/*
 * Loads, copies and converts images between WPF imaging types and System.Drawing types, derives a
 * dimmed palette for disabled-looking images, declares a set of Win32 imports, and positions a
 * window beside the taskbar. The public loaders parse a string as an absolute Uri and send it
 * either to the application's pack resources or to the local file at its path; file loads are
 * re-encoded into in-memory copies so the returned object does not depend on the file. ImageUtils
 * logs the failures it catches through its static log and returns null instead of throwing.
 * TaskBarUtils caches the taskbar window handle in a static field and asks the shell, through
 * NativeMethods, for the taskbar's edge and rectangle.
 */
using System;
using System.IO;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.Remoting;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Resources;
using sydeTix.Logger;
using Microsoft.Win32.SafeHandles;
using System.Runtime.ConstrainedExecution;
using System.Security.Permissions;
using System.Security;
using System.Collections.Generic;
using System.Windows.Shell;
using System.Windows.Interop;
using System.Windows.Controls;
using Color = System.Windows.Media.Color;
using Image = System.Drawing.Image;
using Point = System.Windows.Point;


namespace sydeTix.Presentation.Utils
{
    public static class ImageUtils
    {
        /// <summary>
        /// Receives the exceptions ImageUtils catches; after logging, the catching method returns
        /// null, or simply returns when saving.
        /// </summary>
        private static readonly IAppLog _log = new sydeTix.Logger.AppLog("", true);

        #region disabled image support

        /// <summary>
        /// Built on the first read of DisabledImagePalette and reused on every later read.
        /// </summary>
        static BitmapPalette _disabledImagePalette;
        public static BitmapPalette DisabledImagePalette
        {
            get
            {
                if (_disabledImagePalette == null)
                {
                    // Starts from a copy of the Halftone256Transparent colours and replaces each
                    // entry, at the same index, with a grey.
                    List<Color> colors = new List<Color>(BitmapPalettes.Halftone256Transparent.Colors);
                    for (int i = 0; i < colors.Count; ++i)
                    {
                        Color color = colors[i];
                        double luminance = new HSL(color).L;
                        // Compresses brightness toward the middle by 0.875: L=1 becomes 0.9375 and
                        // L=0 becomes 0.0625, so white maps to grey 239 and black to 15 after the
                        // byte cast truncates. L here is the brightest channel divided by 255.
                        double newLuminance = (luminance - 0.5) * 0.875 + 0.5;
                        byte value = (byte)(255 * newLuminance);
                        // Alpha is scaled by the same factor, so an opaque entry becomes 223 (255
                        // × 0.875 = 223.125, truncated) and a transparent one stays 0.
                        byte newAlpha = (byte)(color.A * 0.875);
                        colors[i] = new Color { A = newAlpha, R = value, G = value, B = value };
                    }
                    _disabledImagePalette = new BitmapPalette(colors);
                }
                return _disabledImagePalette;
            }
        }

        /// <summary>
        /// Maps each pixel of the source onto the grey palette as an 8-bit indexed image; the last
        /// argument is FormatConvertedBitmap's alpha threshold. The result keeps enabledImage as
        /// its Source rather than copying its pixels.
        /// </summary>
        public static BitmapSource GetDisabledImage(BitmapSource enabledImage)
        {
            // create converted bitmap
            // this will be noticeably better than greyscale conversion
            return new FormatConvertedBitmap(enabledImage, PixelFormats.Indexed8, DisabledImagePalette, 10.0);
        }

        #endregion //disabled image support

        #region image loading functions

        /// <summary>
        /// False for null as well as for images whose pixel format has no alpha channel.
        /// </summary>
        public static bool IsDrawingImageAlphaPixelFormat(Image image)
        {
            return image != null && Image.IsAlphaPixelFormat(image.PixelFormat);
        }

        /// <summary>
        /// Relative or malformed strings fail TryCreate and give false.
        /// </summary>
        public static bool IsResourceUri(string uriString)
        {
            bool result = false;
            Uri uri;
            if (Uri.TryCreate(uriString, UriKind.Absolute, out uri))
            {
                result = IsResourceUri(uri);
            }
            return result;
        }

        /// <summary>
        /// Recognises WPF pack URIs into the application's own resources, whose authority parses as
        /// the host application:,,,; file URIs are excluded before the host is compared, and null
        /// gives false.
        /// </summary>
        static bool IsResourceUri(Uri uri)
        {
            return (uri != null && !uri.IsFile && "application:,,,".Equals(uri.Host, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsIconUri(string uriString)
        {
            bool result = false;
            Uri uri;
            if (Uri.TryCreate(uriString, UriKind.Absolute, out uri))
            {
                result = uri.LocalPath.EndsWith(".ico", StringComparison.OrdinalIgnoreCase);
            }
            return result;
        }

        /// <summary>
        /// Returns null when the string is not an absolute URI; otherwise the Uri overload picks
        /// file or resource loading.
        /// </summary>
        public static System.Drawing.Icon LoadDrawingIconFromUri(string uriString)
        {
            System.Drawing.Icon result = null;
            Uri uri;
            if (Uri.TryCreate(uriString, UriKind.Absolute, out uri))
            {
                result = LoadDrawingIconFromUri(uri);
            }
            return result;
        }

        /// <summary>
        /// Returns a memory-backed copy when CopyDrawingIcon succeeds, the icon read straight from
        /// the file when the copy fails, and null when the file cannot be read as an icon.
        /// </summary>
        static System.Drawing.Icon LoadDrawingIconFromFile(string filename)
        {
            System.Drawing.Icon result = null;
            try
            {
                result = new System.Drawing.Icon(filename);
                if (result != null)
                {
                    // Really load the image data from the file. 
                    // This will reduce the lock on the file.
                    System.Drawing.Icon icon = CopyDrawingIcon(result);
                    if (icon != null)
                    {
                        // The file-backed icon is disposed only after a copy exists, so a failed
                        // copy still leaves the caller an icon.
                        result.Dispose();
                        result = icon;
                    }
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Reads an icon stored as an application resource; any failure, including a missing
        /// resource, is logged and yields null.
        /// </summary>
        static System.Drawing.Icon LoadDrawingIconFromResource(Uri uri)
        {
            System.Drawing.Icon result = null;
            try
            {
                Stream myStream = Application.GetResourceStream(uri).Stream;
                result = new System.Drawing.Icon(myStream);
                // The resource stream is closed once the Icon has been constructed from it.
                myStream.Close();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return result;
        }

        static System.Drawing.Icon LoadDrawingIconFromUri(Uri uri)
        {
            return (!IsResourceUri(uri)) ? LoadDrawingIconFromFile(uri.LocalPath) : LoadDrawingIconFromResource(uri);
        }

        /// <summary>
        /// Parses the string as an absolute URI and loads it as a System.Drawing image from a
        /// resource or a file; null on a parse or load failure.
        /// </summary>
        public static System.Drawing.Image LoadDrawingImageFromUri(string uriString)
        {
            System.Drawing.Image img = null;
            Uri uri;
            if (Uri.TryCreate(uriString, UriKind.Absolute, out uri))
            {
                img = LoadDrawingImageFromUri(uri);
            }
            return img;
        }

        // Load the actual image from the file.
        // In that way it won't keep the file locked.
        static System.Drawing.Image LoadDrawingImageFromFile(string filename)
        {
            // The copy made below has been re-encoded as PNG, so its RawFormat reports PNG
            // whatever format the file used; if copying fails the file-backed original is returned
            // instead.
            System.Drawing.Image img = null;
            try
            {
                img = System.Drawing.Image.FromFile(filename);
                if (img != null)
                {
                    // Really load the image data from the file. 
                    // This will reduce the lock on the file.
                    System.Drawing.Image image = CopyDrawingImage(img);
                    if (image != null)
                    {
                        // Disposing the file-backed original is what releases the file, since
                        // Image.FromFile holds it until disposal.
                        img.Dispose();
                        img = image;
                    }
                }

            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return img;
        }

        static System.Drawing.Image LoadDrawingImageFromResource(Uri uri)
        {
            System.Drawing.Image img = null;
            try
            {
                StreamResourceInfo sri = Application.GetResourceStream(uri);
                // A null StreamResourceInfo leaves img null.
                if (sri != null)
                {
                    // GDI+ images read from their stream lazily, so the data is copied into a
                    // memory stream that stays open with the image; the resource stream is closed.
                    MemoryStream ms = new MemoryStream();
                    sri.Stream.CopyTo(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    img = System.Drawing.Image.FromStream(ms);
                    sri.Stream.Close();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return img;
        }

        static System.Drawing.Image LoadDrawingImageFromUri(Uri uri)
        {
            if (!IsResourceUri(uri))
            {
                return LoadDrawingImageFromFile(uri.LocalPath);
            }
            else
            {
                return LoadDrawingImageFromResource(uri);
            }
        }

        /// <summary>
        /// Returns a frozen BitmapImage, or null when the string is not an absolute URI or loading
        /// fails.
        /// </summary>
        public static BitmapImage LoadBitmapImageFromUri(string uriString)
        {
            BitmapImage image = null;
            Uri uri;
            if (Uri.TryCreate(uriString, UriKind.Absolute, out uri))
            {
                image = LoadBitmapImageFromUri(uri);
            }
            return image;
        }

        /// <summary>
        /// A null uri yields null. Freezing here covers both branches, making the image read-only
        /// and usable from threads other than the one that created it.
        /// </summary>
        static BitmapImage LoadBitmapImageFromUri(Uri uri)
        {
            BitmapImage image = null;
            if (uri != null)
            {
                if (IsResourceUri(uri))
                {
                    image = LoadBitmapImageFromResource(uri);
                }
                else
                {
                    image = LoadBitmapImageFromFile(uri);
                }
            }
            if (image != null && !image.IsFrozen)
            {
                image.Freeze();
            }
            return (image);
        }

        /// <summary>
        /// OnLoad makes EndInit decode the whole file at once; the image is then re-encoded through
        /// CopyBitmapImage into a PNG-backed memory copy, which replaces the file-based one only
        /// when the copy succeeds.
        /// </summary>
        static BitmapImage LoadBitmapImageFromFile(Uri uri)
        {
            BitmapImage result = null;

            try
            {
                result = new BitmapImage();
                result.BeginInit();
                result.UriSource = uri;
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.EndInit();
                // Really load the image data from the file. 
                // This will reduce the lock on the file.
                if (result != null)
                {
                    BitmapImage image = CopyBitmapImage(result);
                    if (image != null)
                    {
                        result = null;
                        result = image;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, from a bad path to undecodable data, discards the partial image;
                // the log line names the URI as originally written.
                result = null;
                _log.Error("Unable to load image {0}\nException:\n{1}", uri.OriginalString, ex.ToString());
            }
            if (result != null && !result.IsFrozen)
            {
                result.Freeze();
            }
            return (result);
        }

        /// <summary>
        /// Loads a pack-URI resource directly and freezes it straight away; failure is logged and
        /// returns null.
        /// </summary>
        static BitmapImage LoadBitmapImageFromResource(Uri uri)
        {
            BitmapImage result = null;
            try
            {
                result = new BitmapImage(uri);
                result.Freeze();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return (result);
        }

        /// <summary>
        /// Round-trips the WPF image through PNG into a GDI+ image, then asks that bitmap for an
        /// icon handle and wraps it; null when bimg is null or any step fails.
        /// </summary>
        public static System.Drawing.Icon CreateIconFromBitmapImage(BitmapImage bimg)
        {
            System.Drawing.Icon result = null;
            try
            {
                System.Drawing.Image img = ConvertBitmapImageToDrawingImage(bimg);
                if (img != null)
                {
                    // The cast holds because Image.FromStream on PNG data yields a Bitmap.
                    result = System.Drawing.Icon.FromHandle(((Bitmap)img).GetHicon());
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// A non-Bitmap image such as a Metafile fails the cast; that exception is logged and null
        /// returned, the same result as null input, which skips the conversion.
        /// </summary>
        public static System.Drawing.Icon CreateIconFromDrawingImage(System.Drawing.Image img)
        {
            System.Drawing.Icon result = null;
            try
            {
                if (img != null)
                {
                    result = System.Drawing.Icon.FromHandle(((Bitmap)img).GetHicon());
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Encodes bimg as a single PNG frame and decodes it with GDI+. The memory stream is left
        /// open because a GDI+ image reads from its stream for its whole lifetime. Null input
        /// throws inside the try and yields null.
        /// </summary>
        public static System.Drawing.Image ConvertBitmapImageToDrawingImage(BitmapImage bimg)
        {
            try
            {
                MemoryStream strm = new MemoryStream();
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bimg));
                encoder.Save(strm);
                strm.Seek(0, SeekOrigin.Begin);
                return System.Drawing.Image.FromStream(strm);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return null;
            }
        }
   
        /// <summary>
        /// Saves the GDI+ image as PNG and gives the BitmapImage its own byte copy of that PNG as
        /// StreamSource; the result is frozen. Null input or a save failure is logged and yields
        /// null.
        /// </summary>
        public static BitmapImage ConvertDrawingImageToBitmapImage(System.Drawing.Image img)
        {
            try
            {
                MemoryStream strm = new MemoryStream();
                img.Save(strm, System.Drawing.Imaging.ImageFormat.Png);
                strm.Seek(0, SeekOrigin.Begin);
                BitmapImage bimg = new BitmapImage();
                bimg.BeginInit();
                bimg.StreamSource = new MemoryStream(strm.ToArray());
                bimg.EndInit();
                bimg.Freeze();
                return bimg;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Writes the icon into memory and reads a new Icon back from there, so the copy no longer
        /// depends on the source's file or stream; null on failure, for example a null icon.
        /// </summary>
        public static System.Drawing.Icon CopyDrawingIcon(System.Drawing.Icon icon)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                icon.Save(ms);
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                return new System.Drawing.Icon(ms);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return null;
            }
        }


        /// <summary>
        /// Re-encodes as PNG, dropping the source's original format; the memory stream stays
        /// referenced by the returned image and has to remain open while the image is in use.
        /// </summary>
        public static System.Drawing.Image CopyDrawingImage(System.Drawing.Image img)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                img.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                return System.Drawing.Image.FromStream(ms);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Encodes bimg to PNG in memory and decodes a new frozen BitmapImage from that stream, so
        /// the copy holds no reference to the source image or its file.
        /// </summary>
        public static BitmapImage CopyBitmapImage(BitmapImage bimg)
        {
            try
            {
                MemoryStream ms = new MemoryStream();
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bimg));
                encoder.Save(ms);
                ms.Seek(0, System.IO.SeekOrigin.Begin);

                BitmapImage bit = new BitmapImage();
                bit.BeginInit();
                bit.StreamSource = ms;
                bit.EndInit();
                bit.Freeze();
                return bit;
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Appends .png when the extension differs, so photo.jpg is written as photo.jpg.png while
        /// icon.PNG keeps its name; an existing file is overwritten. Errors, including a null
        /// filename or image, are logged and swallowed.
        /// </summary>
        public static void SaveBitmapImageAsPng(string filename, BitmapImage bimg)
        {
            try
            {
                if (!Path.GetExtension(filename).Equals(".png", StringComparison.OrdinalIgnoreCase))
                {
                    filename = filename + ".png";
                }
                using (FileStream fs = File.Open(filename, FileMode.Create))
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(bimg));
                    encoder.Save(fs);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
            }
        }

        /// <summary>
        /// Builds a frozen BitmapFrame from a pack resource or a local file; file bytes are first
        /// copied into memory so the frame reads from memory. A relative location throws when
        /// IsResourceUri queries its Uri properties, so it ends up logged and null.
        /// </summary>
        public static BitmapFrame CreateIcon(string iconLocation)
        {
            var shellIcon = default(BitmapFrame);
            try
            {
                Uri iconUri = new Uri(iconLocation, UriKind.RelativeOrAbsolute);
                Stream ms = null;
                if (IsResourceUri(iconUri))
                {
                    ms = System.Windows.Application.GetResourceStream(iconUri).Stream;
                }
                else
                {
                    // CopyFileToMemoryStream returns null for a missing file, which makes
                    // BitmapFrame.Create throw; that lands in the catch below.
                    ms = CopyFileToMemoryStream(iconUri.LocalPath);
                }
                shellIcon = BitmapFrame.Create(ms);
                if (shellIcon != null)
                {
                    shellIcon.Freeze();
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                shellIcon = null;
            }
            return shellIcon;
        }

        /// <summary>
        /// Returns the whole file as a MemoryStream positioned at its start, or null when the file
        /// does not exist or cannot be read.
        /// </summary>
        public static MemoryStream CopyFileToMemoryStream(string filename)
        {
            if (File.Exists(filename))
            {
                try
                {
                    using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read))
                    {
                        int length = (int)fs.Length;
                        MemoryStream memstream = new MemoryStream();
                        byte[] fsbuffer = new byte[fs.Length];

                        fs.Read(fsbuffer, 0, length);
                        memstream.Write(fsbuffer, 0, length);
                        memstream.Flush();
                        // Rewinding lets callers read from the first byte without seeking
                        // themselves.
                        memstream.Seek(0, SeekOrigin.Begin);
                        return memstream;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex);
                }
            }
            return null;
        }
        #endregion
    }

    #region NativeMethods stuff



    /// <summary>
    /// Declares Win32 functions, structures and flag sets from gdi32, kernel32, shell32 and user32,
    /// plus wrappers that turn failures into a log entry and then null or a Win32Exception. The
    /// attribute suppresses the runtime's unmanaged-code permission check on each call to these
    /// imports.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        private static readonly IAppLog _log = new sydeTix.Logger.AppLog("", true);

        private const string Gdi32 = "gdi32.dll";

        private const string Kernel32 = "kernel32.dll";

        private const string Shell32 = "shell32.dll";

        private const string User32 = "user32.dll";

        #region Eventing Methods

        /// <summary>
        /// Access rights for OpenEvent. EVENT_ALL_ACCESS 0x001F0003 is the four standard rights
        /// (0x000F0000) plus SYNCHRONIZE (0x00100000) plus 0x3, which contains EVENT_MODIFY_STATE.
        /// </summary>
        [Flags]
        public enum EnumEventAccess : int
        {
            DELETE = 0x00010000,
            READ_CONTROL = 0x00020000,
            SYNCHRONIZE = 0x00100000,
            WRITE_DAC = 0x00040000,
            WRITE_OWNER = 0x00080000,
            EVENT_ALL_ACCESS = 0x001F0003,
            EVENT_MODIFY_STATE = 0x00000002,
        };

        /// <summary>
        /// Repeats the standard-right values of EnumEventAccess without the event-specific ones.
        /// </summary>
        [Flags]
        public enum EnumStandardAccess : int
        {
            DELETE = 0x00010000,
            READ_CONTROL = 0x00020000,
            SYNCHRONIZE = 0x00100000,
            WRITE_DAC = 0x00040000,
            WRITE_OWNER = 0x00080000,
        };
        [DllImport(Kernel32, SetLastError = true)]
        public static extern bool SetEvent(SafeHandle hEvent);
        /// <summary>
        /// The native handle is wrapped in SafeFileHandle so that CloseHandle runs when the wrapper
        /// is released.
        /// </summary>
        [DllImport(Kernel32, CharSet = CharSet.Auto, SetLastError = true)]
        static extern SafeFileHandle OpenEvent(
            EnumEventAccess dwDesiredAccess,
            bool bInheritHandle,
            string lpName);
        /// <summary>
        /// Opens an existing named event, with full access by default. A null or invalid handle is
        /// logged and turned into null, or into a Win32Exception built from the last Win32 error
        /// when throwOnError is set; the caller owns a non-null result and disposes it.
        /// </summary>
        public static SafeHandle OpenEvent(string eventName, EnumEventAccess desiredAccess = EnumEventAccess.EVENT_ALL_ACCESS, bool inheritHandle = false, bool throwOnError = false)
        {
            SafeHandle evetnHandle = OpenEvent(desiredAccess, inheritHandle, eventName);
            if (evetnHandle == null || evetnHandle.IsInvalid)
            {
                evetnHandle = null;
                _log.Error("OpenEvent returned NULL. (eventName={0}, desiredAccess={1}, inheritHandle={2}", eventName, desiredAccess, inheritHandle);
                if (throwOnError) throw new Win32Exception();
            }
            return evetnHandle;
        }

        #endregion

        #region OS Version Methods
        /// <summary>
        /// Byte-sized so it fills the one-byte wProductType field of OSVERSIONINFO.
        /// </summary>
        public enum OSProductType : byte
        {
            Undefined = 0,
            WorkStation = 0x0000001,
            DomainController = 0x0000002,
            Server = 0x0000003,
        }

        //We define this simplified Windows operating system version enumeration because it's easier and more
        //robust to handle cases like this rather than examining the details of the OSVERSIONINFO and
        //OSVERSIONINFOEX as the Win32 API requires you to do.
        public enum SimpleOSVersion
        {
            Unknown,
            Windows2K,
            WindowsXP,
            WindowsVista,
            Windows7,
            WindowsFE
        }

        /// <summary>
        /// Sequential layout with the extended fields after the 128-character szCSDVersion;
        /// dwOSVersionInfoSize has to hold the struct's marshalled size before GetVersionEx is
        /// called, and Windows uses that size to decide how much to fill.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
        public struct OSVERSIONINFO
        {
            public uint dwOSVersionInfoSize;

            public uint dwMajorVersion;

            public uint dwMinorVersion;

            public uint dwBuildNumber;

            public uint dwPlatformId;

            /// <summary>
            /// ByValTStr embeds the string inline as a fixed 128-character buffer; CharSet.Auto
            /// decides whether those characters take one or two bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst=128)]
            public string szCSDVersion;

            public short wServicePackMajor;

            public short wServicePackMinor;

            public short wSuiteMask;

            public OSProductType wProductType;

            public byte wReserved;
        }

        /// <summary>
        /// Returns false when dwOSVersionInfoSize is not a size Windows accepts.
        /// </summary>
        [DllImport(Kernel32)]
        public static extern bool GetVersionEx(ref OSVERSIONINFO osvi);
        #endregion

        #region SHAppBar Message Constants
        /// <summary>
        /// Message for SHAppBarMessage that asks for the taskbar's screen edge and bounding
        /// rectangle, returned in APPBARDATA.uEdge and rc.
        /// </summary>
        public const int ABM_GETTASKBARPOS = 5;
        #endregion
        #region NativeStructs Definition

        /// <summary>
        /// Exchanged with SHAppBarMessage; cbSize must hold the marshalled size of this struct, as
        /// GetTaskBarPos sets it, and hwnd names the taskbar window.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct APPBARDATA
        {
            public int cbSize;
            public IntPtr hwnd;
            public int uCallbackMessage;
            public TaskBarEdge uEdge;
            public RECT rc;
            public bool lParam;
        }
        #endregion

        #region DC_Enums
        /// <summary>
        /// Index values for GetDeviceCaps, each selecting one capability of a device context.
        /// </summary>
        public enum DeviceCap
        {
            /// <summary>
            /// Device driver version
            /// </summary>
            DRIVERVERSION = 0,
            /// <summary>
            /// Device classification
            /// </summary>
            TECHNOLOGY = 2,
            /// <summary>
            /// Horizontal size in millimeters
            /// </summary>
            HORZSIZE = 4,
            /// <summary>
            /// Vertical size in millimeters
            /// </summary>
            VERTSIZE = 6,
            /// <summary>
            /// Horizontal width in pixels
            /// </summary>
            HORZRES = 8,
            /// <summary>
            /// Vertical height in pixels
            /// </summary>
            VERTRES = 10,
            /// <summary>
            /// Number of bits per pixel
            /// </summary>
            BITSPIXEL = 12,
            /// <summary>
            /// Number of planes
            /// </summary>
            PLANES = 14,
            /// <summary>
            /// Number of brushes the device has
            /// </summary>
            NUMBRUSHES = 16,
            /// <summary>
            /// Number of pens the device has
            /// </summary>
            NUMPENS = 18,
            /// <summary>
            /// Number of markers the device has
            /// </summary>
            NUMMARKERS = 20,
            /// <summary>
            /// Number of fonts the device has
            /// </summary>
            NUMFONTS = 22,
            /// <summary>
            /// Number of colors the device supports
            /// </summary>
            NUMCOLORS = 24,
            /// <summary>
            /// Size required for device descriptor
            /// </summary>
            PDEVICESIZE = 26,
            /// <summary>
            /// Curve capabilities
            /// </summary>
            CURVECAPS = 28,
            /// <summary>
            /// Line capabilities
            /// </summary>
            LINECAPS = 30,
            /// <summary>
            /// Polygonal capabilities
            /// </summary>
            POLYGONALCAPS = 32,
            /// <summary>
            /// Text capabilities
            /// </summary>
            TEXTCAPS = 34,
            /// <summary>
            /// Clipping capabilities
            /// </summary>
            CLIPCAPS = 36,
            /// <summary>
            /// Bitblt capabilities
            /// </summary>
            RASTERCAPS = 38,
            /// <summary>
            /// Length of the X leg
            /// </summary>
            ASPECTX = 40,
            /// <summary>
            /// Length of the Y leg
            /// </summary>
            ASPECTY = 42,
            /// <summary>
            /// Length of the hypotenuse
            /// </summary>
            ASPECTXY = 44,
            /// <summary>
            /// Shading and Blending caps
            /// </summary>
            SHADEBLENDCAPS = 45,

            /// <summary>
            /// Logical pixels inch in X
            /// </summary>
            LOGPIXELSX = 88,
            /// <summary>
            /// Logical pixels inch in Y
            /// </summary>
            LOGPIXELSY = 90,

            /// <summary>
            /// Number of entries in physical palette
            /// </summary>
            SIZEPALETTE = 104,
            /// <summary>
            /// Number of reserved entries in palette
            /// </summary>
            NUMRESERVED = 106,
            /// <summary>
            /// Actual color resolution
            /// </summary>
            COLORRES = 108,

            // Printing related DeviceCaps. These replace the appropriate Escapes
            /// <summary>
            /// Physical Width in device units
            /// </summary>
            PHYSICALWIDTH = 110,
            /// <summary>
            /// Physical Height in device units
            /// </summary>
            PHYSICALHEIGHT = 111,
            /// <summary>
            /// Physical Printable Area x margin
            /// </summary>
            PHYSICALOFFSETX = 112,
            /// <summary>
            /// Physical Printable Area y margin
            /// </summary>
            PHYSICALOFFSETY = 113,
            /// <summary>
            /// Scaling factor x
            /// </summary>
            SCALINGFACTORX = 114,
            /// <summary>
            /// Scaling factor y
            /// </summary>
            SCALINGFACTORY = 115,

            /// <summary>
            /// Current vertical refresh rate of the display device (for displays only) in Hz
            /// </summary>
            VREFRESH = 116,
            /// <summary>
            /// Vertical height of entire desktop in pixels
            /// </summary>
            DESKTOPVERTRES = 117,
            /// <summary>
            /// Horizontal width of entire desktop in pixels
            /// </summary>
            DESKTOPHORZRES = 118,
            /// <summary>
            /// Preferred blt alignment
            /// </summary>
            BLTALIGNMENT = 119
        }

        #endregion DC_Enums

        #region SetWindowPos Flags
        /// <summary>
        /// Flag values for SetWindowPos, combined with the | operator.
        /// </summary>
        [Flags()]
        public enum SWP
        {
            NOSIZE = 0x0001,
            NOMOVE = 0x0002,
            NOZORDER = 0x0004,
            NOREDRAW = 0x0008,
            NOACTIVATE = 0x0010,
            DRAWFRAME = 0x0020,
            /// <summary>
            /// Shares 0x0020 with DRAWFRAME, so either name sets the same bit.
            /// </summary>
            FRAMECHANGED = 0x0020,
            SHOWWINDOW = 0x0040,
            HIDEWINDOW = 0x0080,
            NOCOPYBITS = 0x0100,
            NOREPOSITION = 0x0200,
            NOSENDCHANGING = 0x0400,
            DEFERERASE = 0x2000,
            ASYNCWINDOWPOS = 0x4000,
            /// <summary>
            /// Shares 0x0200 with NOREPOSITION.
            /// </summary>
            NOOWNERZORDER = 0x0200
        }
        #endregion

        #region Externals

        /// <summary>
        /// Returns IntPtr.Zero when no top-level window matches; a null windowName matches any
        /// title.
        /// </summary>
        [DllImport(User32)]
        public static extern IntPtr FindWindow(string className, string windowName);

        /// <summary>
        /// The RECT structure defines the coordinates of the upper-left and lower-right corners of a rectangle.
        /// http://msdn2.microsoft.com/en-us/library/ms535344.aspx
        /// By convention, the right and bottom edges of the rectangle are normally considered exclusive. 
        /// In other words, the pixel whose coordinates are ( right, bottom ) lies immediately outside of the 
        /// the rectangle. For example, when RECT is passed to the FillRect function, the rectangle is filled up 
        /// to, but not including, the right column and bottom row of pixels. This structure is identical to the RECTL structure.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            /// <summary>
            /// Fields follow the Win32 RECT order left, top, right, bottom, which the Sequential
            /// layout relies on when the struct is marshalled.
            /// </summary>
            public int Left, Top, Right, Bottom;


            public RECT(int left, int top, int right, int bottom)
            {
                Left = left;
                Top = top;
                Right = right;
                Bottom = bottom;
            }

            /// <summary>
            /// Width and Height come out negative when Right or Bottom lies before Left or Top.
            /// </summary>
            public int Width { get { return Right - Left; } }
            public int Height { get { return Bottom - Top; } }
            /// <summary>
            /// Return a WPF Rect
            /// </summary>
            /// <returns></returns>
            public Rect ToRect()
            {
                // Keeps the RECT's coordinate units; a negative Width or Height makes the Size
                // constructor throw ArgumentException.
                return new Rect(new Point(Left, Top), new System.Windows.Size(Width, Height));
            }
        }

        [DllImport(User32, SetLastError = true)]
        private static extern bool GetWindowRect(IntPtr hwnd, out RECT rect);
        /// <summary>
        /// Converts the window's rectangle to a WPF Rect in the units Win32 reported. With
        /// throwOnError false a failed call goes unreported and the Rect is built from rc as the
        /// call left it.
        /// </summary>
        public static Rect GetWindowRect(IntPtr hwnd, bool throwOnError = true)
        {
            RECT rc;
            if (!GetWindowRect(hwnd, out rc))
                if (throwOnError)
                    throw new System.ComponentModel.Win32Exception();
            return rc.ToRect();
        }


        /// <summary>
        /// Returns the region through SafeGdiObjectHandle, so releasing the handle calls
        /// DeleteObject.
        /// </summary>
        [DllImport(Gdi32, SetLastError = true)]
        private static extern SafeGdiObjectHandle CreateRoundRectRgn(int left, int top, int right, int bottom, int ellipseWidth, int ellipseHeight);
        /// <summary>
        /// The caller owns the returned handle and disposing it frees the region; failure gives
        /// null or, with throwOnError, a Win32Exception.
        /// </summary>
        public static SafeHandle CreateRoundRectRgn(Rect bounds, double ellipseWidth, double ellipseHeight, bool throwOnError = true)
        {
            // Math.Round rounds midpoints to even, so 10.5 becomes 10 and 11.5 becomes 12 before
            // the values reach GDI.
            SafeHandle safeHandle = CreateRoundRectRgn((int)Math.Round(bounds.Left), (int)Math.Round(bounds.Top), (int)Math.Round(bounds.Right), (int)Math.Round(bounds.Bottom), (int)Math.Round(ellipseWidth), (int)Math.Round(ellipseHeight));
            if (safeHandle == null || safeHandle.IsInvalid)
            {
                safeHandle = null;
                _log.Error("CreateRoundRectRgn returned NULL.");
                if (throwOnError) throw new Win32Exception();
            }
            return safeHandle;
        }

        [DllImport(Gdi32)]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport(Gdi32)]
        public static extern int GetDeviceCaps(IntPtr hdc, DeviceCap nIndex);

        [DllImport(Kernel32)]
        public static extern int GetCurrentThreadId();

        [DllImport(User32)]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Returns the id of the thread that created hWnd and writes its process id to processId.
        /// </summary>
        [DllImport(User32, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetWindowThreadProcessId(
            IntPtr hWnd,
            out int processId);

        /// <summary>
        /// The process handle is wrapped in SafeFileHandle, so CloseHandle runs when it is
        /// released.
        /// </summary>
        [DllImport(Kernel32, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern SafeFileHandle OpenProcess(
          uint dwDesiredAccess,
          int bInheritHandle,
          int dwProcessId);

        /// <summary>
        /// Attaches, or with fAttach false detaches, the input state of two threads given by thread
        /// id, such as those from GetCurrentThreadId and GetWindowThreadProcessId.
        /// </summary>
        [DllImport(User32, SetLastError = true)]
        public static extern bool AttachThreadInput(
            int idAttach,
            int idAttachTo,
            bool fAttach);

        /// <summary>
        /// The first argument is the parent whose child windows are enumerated; the third is handed
        /// unchanged to each callback as its parameter argument.
        /// </summary>
        [DllImport(User32, SetLastError = true)]
        public static extern bool EnumChildWindows(
            IntPtr hwnd,
            EnumChildWindowsCallback callback,
            IntPtr hwndParent);

        /// <summary>
        /// Returning false from the callback stops the enumeration.
        /// </summary>
        public delegate bool EnumChildWindowsCallback(IntPtr hWnd, IntPtr parameter);

        [DllImport(User32, SetLastError = true)]
        public static extern IntPtr GetDC(IntPtr hwnd);

        [DllImport(User32)]
        public static extern bool IsWindow(IntPtr hwnd);

        [DllImport(Shell32)]
        public static extern IntPtr SHAppBarMessage(uint dwMessage,
            ref APPBARDATA abData);

        [DllImport(User32, SetLastError = true)]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        [DllImport(User32)]
        public static extern bool SetForegroundWindow(
            IntPtr hWnd
            );

        /// <summary>
        /// hWndInsertAfter is ignored when flags include NOZORDER, as are x and y with NOMOVE and
        /// width and height with NOSIZE.
        /// </summary>
        [DllImport(User32, SetLastError = true)]
        public static extern bool SetWindowPos(
          IntPtr hWnd,
          IntPtr hWndInsertAfter,
          int x,
          int y,
          int width,
          int height,
          SWP flags);

        /// <summary>
        /// Owns a GDI object handle; the marshaller creates it through the private parameterless
        /// constructor, and a handle of 0 or -1 counts as invalid.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
        [SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
        private class SafeGdiObjectHandle : SafeHandleZeroOrMinusOneIsInvalid
        {
            /// <summary>
            /// base(true) marks the handle as owned, so ReleaseHandle runs when the wrapper is
            /// disposed or finalised.
            /// </summary>
            private SafeGdiObjectHandle()
                : base(true)
            {
            }

            [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
            protected override bool ReleaseHandle()
            {
                // DeleteObject's result tells the runtime whether the release succeeded.
                return NativeMethods.DeleteObject(DangerousGetHandle());
            }
        }
        #endregion

    }

    #endregion

    /// <summary>
    /// Finds the taskbar by its window class and computes an on-screen rectangle and an off-screen
    /// rectangle for a window placed beside it.
    /// </summary>
    public static class TaskBarUtils
    {
        /// <summary>
        /// Cached taskbar window; IntPtr.Zero means not yet found, and GetTaskBarPos clears it
        /// after a failed query.
        /// </summary>
        private static IntPtr _taskBarHwnd;

        /// <summary>
        /// Defaults are Bottom and default(Rect), which remain when no taskbar window is found or
        /// both queries fail; on success the RECT goes through DpiHelper.DevicePixelsToLogical.
        /// </summary>
        public static bool GetTaskBarPos(out TaskBarEdge edge, out Rect bounds)
        {
            bool result = false;
            IntPtr taskBarHwnd = GetTaskBarHandle();
            edge = TaskBarEdge.Bottom;
            bounds = default(Rect);
            if (taskBarHwnd != IntPtr.Zero)
            {
                NativeMethods.APPBARDATA appBarData = new NativeMethods.APPBARDATA
                {
                    cbSize = Marshal.SizeOf(typeof(NativeMethods.APPBARDATA)),
                    hwnd = taskBarHwnd
                };
                result = NativeMethods.SHAppBarMessage(NativeMethods.ABM_GETTASKBARPOS, ref appBarData) != IntPtr.Zero;
                // The retry reuses appBarData, whose hwnd is still the old handle; clearing the
                // cache only makes the next call look the window up again.
                if (!result)
                {
                    // reset the cached handle and ask once more
                    _taskBarHwnd = IntPtr.Zero;
                    result = NativeMethods.SHAppBarMessage(NativeMethods.ABM_GETTASKBARPOS, ref appBarData) != IntPtr.Zero;
                }
                if (result)
                {
                    bounds = DpiHelper.DevicePixelsToLogical(appBarData.rc.ToRect());
                    edge = appBarData.uEdge;
                }
            }
            return result;
        }

        /// <summary>
        /// Convenience overload that keeps only the on-screen rectangle.
        /// </summary>
        public static Rect ComputeSysTrayWindowBounds(System.Windows.Size size)
        {
            Rect offScreenBounds, onScreenBounds;
            TaskBarEdge edge;
            ComputeSysTrayWindowBounds(size, out offScreenBounds, out onScreenBounds, out edge);
            return onScreenBounds;
        }

        /// <summary>
        /// Places a window of the given size 25 units from the side of the taskbar's corner and 5
        /// units from its edge; the off-screen rectangle is the same size shifted onto or behind
        /// the taskbar edge.
        /// </summary>
        public static void ComputeSysTrayWindowBounds(System.Windows.Size size, out Rect offScreenBounds, out Rect onScreenBounds, out TaskBarEdge edge)
        {
            double horizontalMargin = 25.0;
            double verticalMargin = 5.0;
            double offsetX = size.Width + horizontalMargin;
            double offsetY = size.Height + verticalMargin;
            Rect taskBarBounds;
            // Rect.IsEmpty is true only for Rect.Empty, so a zero-sized default(Rect) still passes
            // this test.
            if (GetTaskBarPos(out edge, out taskBarBounds) && !taskBarBounds.IsEmpty)
            {
                switch (edge)
                {
                    // Left: both rectangles start 25 right of the taskbar's bottom-right corner;
                    // off-screen sits below that corner, and on-screen is raised by the height
                    // plus 5.
                    case TaskBarEdge.Left:
                        offScreenBounds = new Rect(taskBarBounds.BottomRight + new Vector(horizontalMargin, 0.0), size);
                        onScreenBounds = new Rect(taskBarBounds.BottomRight + new Vector(horizontalMargin, -offsetY), size);
                        return;
                    // Top: the off-screen rectangle ends at the taskbar's lower edge, lying above
                    // it, and the on-screen one starts 5 below that edge.
                    case TaskBarEdge.Top:
                        offScreenBounds = new Rect(taskBarBounds.BottomRight + new Vector(-offsetX, -size.Height), size);
                        onScreenBounds = new Rect(taskBarBounds.BottomRight + new Vector(-offsetX, verticalMargin), size);
                        return;
                    // Right: both rectangles end 25 left of the taskbar's left edge, with the same
                    // vertical placement as Left.
                    case TaskBarEdge.Right:
                        offScreenBounds = new Rect(taskBarBounds.BottomLeft + new Vector(-offsetX, 0.0), size);
                        onScreenBounds = new Rect(taskBarBounds.BottomLeft + new Vector(-offsetX, -offsetY), size);
                        return;
                    // Bottom and any other edge: a 300×200 window with the taskbar's TopRight at
                    // (1920, 1040) gives offsetX 325 and offsetY 205, so off-screen (1595, 1040)
                    // and on-screen (1595, 835).
                    default:
                        offScreenBounds = new Rect(taskBarBounds.TopRight + new Vector(-offsetX, 0.0), size);
                        onScreenBounds = new Rect(taskBarBounds.TopRight + new Vector(-offsetX, -offsetY), size);
                        return;
                }
            }
            // With no usable taskbar position, the work area's bottom-right corner is used and the
            // edge is reported as Bottom.
            Rect workArea = SystemParameters.WorkArea;
            offScreenBounds = new Rect(workArea.BottomRight + new Vector(-size.Width - horizontalMargin, 0.0), size);
            onScreenBounds = new Rect(workArea.BottomRight + new Vector(-size.Width - horizontalMargin, -size.Height - verticalMargin), size);
            edge = TaskBarEdge.Bottom;
        }

        /// <summary>
        /// Looks up the taskbar by its window class; a zero result is not cached, so the lookup is
        /// repeated on the next call.
        /// </summary>
        private static IntPtr GetTaskBarHandle()
        {
            if (_taskBarHwnd == IntPtr.Zero)
            {
                _taskBarHwnd = NativeMethods.FindWindow("Shell_TrayWnd", null);
            }
            return _taskBarHwnd;
        }
    }
}
