using System.Runtime.InteropServices;

namespace sydeTix.Utils
{
    /// <summary>
    /// Checks shared by the interop callers.
    /// </summary>
    internal static class CommonInteropUtil
    {
        /// <summary>
        /// True for no handle, an invalid one or one already closed.
        /// </summary>
        public static bool IsHandleInvalidOrClosed(SafeHandle handle)
        {
            return (null == handle) || handle.IsInvalid || handle.IsClosed;
        }
    }
}
