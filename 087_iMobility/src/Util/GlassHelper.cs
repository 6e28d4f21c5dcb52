using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace iMobility.Util
{
    /// <summary>
    /// Aero glass through the desktop window manager (dwmapi.dll): whether composition is on, a
    /// change of it, and the blur behind one window, undone by Dispose.
    /// </summary>
    public class GlassHelper : IDisposable
    {
        const int WM_DWMCOMPOSITIONCHANGED = 0x031E;
        const uint DWM_BB_ENABLE = 0x1;

        [StructLayout(LayoutKind.Sequential)]
        struct DWM_BLURBEHIND
        {
            public uint dwFlags;
            public bool fEnable;
            public IntPtr hRgnBlur;
            public bool fTransitionOnMaximized;
        }

        [DllImport("dwmapi.dll")]
        static extern int DwmIsCompositionEnabled(out bool enabled);

        [DllImport("dwmapi.dll")]
        static extern int DwmEnableBlurBehindWindow(IntPtr hWnd, ref DWM_BLURBEHIND blurBehind);

        /// <summary>
        /// Raised with the new state when glass is turned on or off.
        /// </summary>
        public static event Action<bool> IsAeroGlassEnabledChanged;

        public static bool IsAeroGlassEnabled
        {
            get
            {
                bool enabled = false;
                try
                {
                    return Environment.OSVersion.Version.Major >= 6 && DwmIsCompositionEnabled(out enabled) == 0 && enabled;
                }
                catch (DllNotFoundException)
                {
                    return false;
                }
                catch (EntryPointNotFoundException)
                {
                    return false;
                }
            }
        }

        readonly HwndSource _source;

        GlassHelper(HwndSource source)
        {
            _source = source;
            _source.AddHook(WndProc);
            SetBlurBehind(true);
        }

        /// <summary>
        /// Blurs what is behind the visual's window; null when glass is off or the visual has no
        /// window yet.
        /// </summary>
        public static GlassHelper EnableBlurBehindWindow(Visual visual)
        {
            var source = PresentationSource.FromVisual(visual) as HwndSource;
            if (source == null || !IsAeroGlassEnabled)
            {
                return null;
            }
            return new GlassHelper(source);
        }

        void SetBlurBehind(bool enable)
        {
            if (enable)
            {
                _source.CompositionTarget.BackgroundColor = Colors.Transparent;
            }
            var blurBehind = new DWM_BLURBEHIND { dwFlags = DWM_BB_ENABLE, fEnable = enable };
            DwmEnableBlurBehindWindow(_source.Handle, ref blurBehind);
        }

        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_DWMCOMPOSITIONCHANGED)
            {
                bool enabled = IsAeroGlassEnabled;
                if (enabled)
                {
                    SetBlurBehind(true);
                }
                var handler = IsAeroGlassEnabledChanged;
                if (handler != null)
                {
                    handler(enabled);
                }
            }
            return IntPtr.Zero;
        }

        public void Dispose()
        {
            _source.RemoveHook(WndProc);
            if (!_source.IsDisposed)
            {
                SetBlurBehind(false);
            }
        }
    }
}
