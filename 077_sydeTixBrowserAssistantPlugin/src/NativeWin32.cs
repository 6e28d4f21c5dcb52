using System.Runtime.InteropServices;

namespace sydeTix.BrowserAssistantPlugin
{
    /// <summary>
    /// The user32 window calls the plug-in makes; window handles are passed as int.
    /// </summary>
    static class NativeWin32
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(int hWnd);
    }
}
