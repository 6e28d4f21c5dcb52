/*
 * Collects WPF helpers used by the UI server: loading embedded images through a case-insensitive
 * cache, testing whether the cursor really lies over an element, and bringing a window to the
 * foreground. SetForegroundWindow defers its work until a window is loaded. StealFocus then uses
 * native calls to take focus, temporarily sharing input with the foreground thread of another
 * process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using sydeTix.Logger;
using sydeTix.Presentation.Utils;

namespace sydeTix.UIPluginApp.Util
{
    internal static class UIHelpers
    {
        /// <summary>
        /// Keyed case-insensitively, so IconError.png and iconerror.png share one entry; entries
        /// are never evicted.
        /// </summary>
        private static readonly Dictionary<string, ImageSource> _imageCache =
            new Dictionary<string, ImageSource>(StringComparer.OrdinalIgnoreCase);

        public static ImageSource GetEmbeddedImage(string imageName)
        {
            ImageSource src = null;
            // A null or empty name returns null without touching the cache.
            if (!string.IsNullOrEmpty(imageName) && !_imageCache.TryGetValue(imageName, out src))
            {
                // Images are embedded as resources...
                Assembly assembly = typeof(UIHelpers).Assembly;
                // Resource names are the fixed namespace prefix plus the file name, for example
                // the prefix followed by IconError.png.
                using (Stream stream = assembly.GetManifestResourceStream(@"sydeTix.UIPluginApp.Resources.Images." + imageName))
                {
                    Logic.Assert(stream != null, "Image stream is null");
                    src = BitmapFrame.Create(stream);
                    Logic.Assert(src != null, "Image is null");
                    // Freezing makes the cached image read-only, so one instance can be shared by
                    // every window and thread.
                    src.Freeze();
                    _imageCache[imageName] = src;
                }
            }
            return src;
        }

        /// <summary>
        /// Confirms WPF's IsMouseOver against the actual cursor position converted from screen to
        /// element coordinates; for example, a 100x30 element with the cursor at local (120, 10)
        /// returns false.
        /// </summary>
        public static bool IsMouseOver(UIElement element)
        {
            bool isMouseOver = false;
            if (element.IsMouseOver)
            {
                var rect = new Rect(element.RenderSize);
                var originalmousePoint = System.Windows.Forms.Control.MousePosition;
                var mousePoint = new Point(originalmousePoint.X, originalmousePoint.Y);
                Point point1 = element.PointFromScreen(mousePoint);
                isMouseOver = rect.Contains(point1);
            }
            return isMouseOver;
        }

        // Steal the focus to the windows, or place it at the very top.
        // Attach our current thread to the foreground thread if need to steal focus.
        public static void SetForegroundWindow(Window window)
        {
            if (window == null)
            {
                Logic.Fail("window is null");
                return;
            }

            if (window.IsLoaded == false)
            {
                // An unloaded window is made topmost until it loads, unless it already was, so it
                // appears above others; the original false is restored on Loaded.
                if (window.Topmost == false)
                {
                    window.Topmost = true;
                    window.Loaded += (sender, e) => ((Window)sender).Topmost = false;
                }
                window.Loaded += (sender, e) => StealFocus((Window)sender);
                return;
            }

            StealFocus(window);
        }

        #region Implementation

        private static void StealFocus(Window window)
        {
            if (window.IsLoaded == false)
            {
                // Retries once the window loads, since the handle below is needed.
                window.Loaded += (sender, e) => StealFocus((Window)sender);
                return;
            }

            IntPtr currentHwnd = new WindowInteropHelper(window).Handle;
            if (currentHwnd == IntPtr.Zero)
            {
                Logic.Fail("hwnd of {0} is null", window.GetType());
                return;
            }

            IntPtr foregroundHwnd = NativeMethods.GetForegroundWindow();
            int foregroundPid;
            int foregroundTid = NativeMethods.GetWindowThreadProcessId(foregroundHwnd, out foregroundPid);
            int currentTid = NativeMethods.GetCurrentThreadId();
            // If foreground window is a different process, we attach the thread..
            bool attach = (App.ProcessId != foregroundPid);
            if (attach)
            {
                NativeMethods.AttachThreadInput(currentTid, foregroundTid, true);
            }
            NativeMethods.SetFocus(currentHwnd);
            NativeMethods.SetForegroundWindow(currentHwnd);
            if (attach)
            {
                NativeMethods.AttachThreadInput(currentTid, foregroundTid, false);
            }
        }

        #endregion
    }
}
