/*
 * Single shared instance carrying service status and an auto-connect flag, the two values
 * WinTouchDetector serializes to XML.
 */
using sydeTix.Constants;

namespace sydeTix.galroLor
{
    public class WinTouchInteropData
    {
        private WinTouchInteropData() {}
        static readonly WinTouchInteropData _instance = new WinTouchInteropData();

        public EnumServiceStatus ServiceStatus;
        public bool Autoconnect;
        public static WinTouchInteropData GetExistingData()
        {
            return _instance;
        }
    }
}
