/*
 * Polls for a visible tooltip-class window owned by the explorer process and switches off its
 * tracked balloon, repeating until an external status query reports a connection state.
 * BalloonHandler drives the loop. On each pass it asks WindowFinder to scan windows under parent
 * handle 0, and the finder stores the first match in its own fields. The loop then calls
 * HideBalloonWindow, which acts on that stored handle. When nothing matches, the loop sleeps
 * before scanning again.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;

namespace BalloonPopper
{
    class BalloonHandler
    {
        const int WM_GETTEXT = 0x000D;
        const int WM_GETTEXTLENGTH = 0x000E;

        [DllImport("User32.Dll")]
        private static extern void GetClassName(int hWnd, StringBuilder s, int nMaxCount);

        [DllImport("User32.dll")]
        private static extern Int32 GetWindowText(int hWnd, StringBuilder text, int count);
        
        [DllImport("User32.dll")]
        private static extern int SendMessage(int hWnd, int Msg, int wParam, StringBuilder lParam);

        [DllImport("User32.dll")]
        private static extern int SendMessage(int hWnd, int Msg, int wParam, int lParam);

        public BalloonHandler()
        {
        }

        public EnumCommandLineErrorCode FindAndCloseBalloon()
        {
            EnumCommandLineErrorCode returnCode = EnumCommandLineErrorCode.ERROR_FAIL;
            WindowFinder windowFinder = new WindowFinder();
            // Thread.Sleep takes milliseconds, so a scan that finds no window waits one second
            // before the next status check.
            int pollcount = 1000;
            
            // The status check runs before every scan, including the first, so if the status
            // already reports a state, no window is touched.
            while (StopPollingNow() == false)
            {
                windowFinder.FindWindows(0, "tooltips_class32", string.Empty, "explorer");
                if (windowFinder.bWindowFound == false)
                {
                    Thread.Sleep(pollcount);
                    continue;
                }

                // After a hide, the loop repeats with no sleep, so while a matching window stays
                // visible the scans run back to back.
                windowFinder.HideBalloonWindow();
            }
            
            return returnCode;
        }

        /// <summary>
        /// Runs "var /get internetConnStatus" through the command proxy and stops polling only when
        /// the call returns 0 with output equal to Connected or Disconnected; a nonzero result,
        /// empty output or any other text keeps polling.
        /// </summary>
        private bool StopPollingNow()
        {
            bool returnCode = false;
            string strOutputData = string.Empty;

            string strCommand = string.Format("{0} {1}", "var /get ", "internetConnStatus");
            int iRet = sydeTix.EPcmdHelper.EPCmdProxy.Instance.ExecuteEPCmd(strCommand, out strOutputData);

            if (iRet == 0 && !string.IsNullOrEmpty(strOutputData))
            {
                // Both sides are lowercased, so case is ignored, but surrounding spaces or a
                // trailing newline in the output would prevent a match.
                if (strOutputData.ToLower().Equals("Connected".ToLower()) == true ||
                    strOutputData.ToLower().Equals("Disconnected".ToLower()) == true)
                {
                    returnCode = true;
                }
            }
            return returnCode;
        }
    }

    /// <summary>
    /// Finds the first visible window matching a class name and owning process, keeping its handle for
    /// HideBalloonWindow.
    /// </summary>
    public class WindowFinder
    {
        /// <summary>
        /// Laid out like the Win32 RECT; the constructor stores its Width and Height arguments
        /// directly as Right and Bottom.
        /// </summary>
        struct RECT
        {
        	internal RECT(int X, int Y, int Width, int Height)
        	{
        	    this.Left = X;
        	    this.Top = Y;
        	    this.Right = Width;
        	    this.Bottom = Height;
        	}

            internal int Left;
            internal int Top;
            internal int Right;
            internal int Bottom;
            
        }	

        delegate bool PChildCallBack(int hWnd, int lParam);

        /// <summary>
        /// Mirrors the Win32 TOOLINFO field order; cbSize is filled from Marshal.SizeOf so the
        /// tooltip control can tell which structure size it was given.
        /// </summary>
        struct TOOLINFO
        {
        	internal TOOLINFO(int flags)
        	{
        		this.cbSize   = Marshal.SizeOf(typeof(TOOLINFO));
        		this.uFlags   = flags;	
        		this.hwnd     = IntPtr.Zero;
        		this.uId      = IntPtr.Zero;
        		this.rect     = new RECT(0, 0, 0, 0);
        		this.hinst    = IntPtr.Zero;
        		this.lpszText = IntPtr.Zero;
        		this.lParam   = IntPtr.Zero;
            }

            internal Int32 cbSize;
            internal Int32 uFlags;
            internal IntPtr hwnd;
            internal IntPtr uId;
            internal RECT  rect;
            internal IntPtr hinst;
            internal IntPtr lpszText;
            internal IntPtr lParam;

        }    

        [DllImport("User32.Dll")]
        private static extern void GetClassName(int hWnd, StringBuilder s, int nMaxCount);

        [DllImport("User32.dll")]
        private static extern Int32 GetWindowText(int hWnd, StringBuilder text, int count);

        [DllImport("User32.dll")]
        private static extern int SendMessage(int hWnd, int Msg, int wParam, StringBuilder lParam);

        [DllImport("User32.dll")]
        private static extern int SendMessage(int hWnd, int Msg, int wParam, int lParam);

        const int WM_GETTEXT = 0x000D;
        const int WM_GETTEXTLENGTH = 0x000E;
        const int WM_LBUTTONDOWN = 0x0201;
        const int WM_CLOSE = 0x0010;
        const int WM_USER = 0x400;
        /// <summary>
        /// WM_USER is 0x400, so this is 0x411.
        /// </summary>
        const int TTM_TRACKACTIVATE  = WM_USER + 17;
            
        [DllImport("user32.dll")]
        private static extern int SendMessage(int hWnd, int msg, int wParam, ref TOOLINFO lParam);

        [DllImport("User32.dll")]
        static extern int ShowWindow(int hWnd, int cmdShow);

        [DllImport("user32")]
        private static extern int GetWindowThreadProcessId(int hWnd, out Int32 lpdwProcessId); 

        [DllImport("user32.Dll")]
        private static extern bool EnumChildWindows(int hWndParent, PChildCallBack lpEnumFunc, int lParam);

        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(int hWnd);


        private int parentHandle;
        private string className;
        private string windowText;
        private string process;
        /// <summary>
        /// Every FindWindows call resets this flag and the handle below, and the callback sets both
        /// together, so HideBalloonWindow always works on the latest scan.
        /// </summary>
        public bool bWindowFound;   
        private int windowHandle;
        
        public WindowFinder()
        {
        }

        public void FindWindows(int parentHandle, string className,
                string windowText, string  process)
        {
            this.parentHandle = parentHandle;
            this.className    = className;
            this.windowText   = windowText;
            this.process = process;
            windowHandle = 0;

            bWindowFound = false;
    
            // The callback runs synchronously for each window, and the enumeration ends early once
            // it returns false.
            EnumChildWindows(parentHandle, new PChildCallBack(enumChildWindowsCallback), 0);


        }

        /// <summary>
        /// Filters in order by exact class name, owning process name and visibility, skipping any
        /// filter whose value is null. Returning true moves on to the next window, while returning
        /// false stops at the first window that passes all filters.
        /// </summary>
        private bool enumChildWindowsCallback(int handle, int lParam)
        {
            if (className != null)
            {
                StringBuilder s = new StringBuilder(256);
                GetClassName(handle, s, s.Capacity);


                if (!className.Equals(s.ToString()))
                {
                    return true;
                }
            }

            if (process != null)
            {
                int processId; 
                GetWindowThreadProcessId(handle, out processId);
                // ProcessName has no ".exe" extension, which is why it is compared against plain
                // "explorer".
                Process p = Process.GetProcessById(processId);

                if (!process.Equals(p.ProcessName)) { return true; }
            }

            if (!IsWindowVisible(handle)) { return true; }

            bWindowFound = true;
            windowHandle = handle;

            return false; 
        }

        /// <summary>
        /// Sends TTM_TRACKACTIVATE with wParam 0, which turns tracking off for the tooltip; it does
        /// nothing when the last scan found no window, and returns true either way.
        /// </summary>
        public bool HideBalloonWindow()
        {
            if (windowHandle != 0)
            {
                TOOLINFO ti = new TOOLINFO(0);

                ti.lpszText = IntPtr.Zero;

                // Close the balloon
                int lRetval = SendMessage(windowHandle, TTM_TRACKACTIVATE, 0, ref ti);
                
                int nError = Marshal.GetLastWin32Error();
            }
            return true;
        }


    }

    public enum EnumCommandLineErrorCode
    {
        ERROR_FAIL = 0,
        ERROR_SUCCESS,
        ERROR_COMMAND_INVALID,
        ERROR_COMMAND_NOTSUPPORTED,
    }

}
