/*
 * Exposes static entry points that return an int status, 0 for success and 1 for failure, and pass
 * troubleshooting text to the client utility library for logging.
 */
using System;
using System.Text;
using sydeTix.ClientUtilitySDK;

namespace sydeTix.TroubleShootLog
{
    public class TroubleShootLogPlugin : IDisposable
    {
        public TroubleShootLogPlugin()
        {
            Init();
        }

        bool Init()
        {
            return true;
        }

        public static int GetInfo(string parameter,
                                    ref StringBuilder outputstr)
        {
           
            return 0;
        }

        public static int WriteLog(string parameter,
                                    ref StringBuilder outputstr)
        {
            try
            {
                // Builds a new manager on each call and hands it the parameter unchanged.
                ClientUtilityMgr cum = new ClientUtilityMgr();
                cum.WriteTroubleShootLog(parameter);
                return 0;
            }
            catch (Exception ex)
            {
                // Any exception from creating the manager or writing the log becomes status 1
                // instead of reaching the caller.
                return 1;
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            // Only writes a console message.
            System.Console.WriteLine("Disposed .... ");
        }
        #endregion
    }
}
