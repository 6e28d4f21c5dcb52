/*
 * Handles an unhandled exception by logging a message and a full dump, then ending the process; it
 * unsubscribes itself, and in every path the finally block finishes both logs and exits with code
 * 0.
 */
using System;
using System.ServiceProcess;
using sydeTix.TroubleshootLogger;
using sydeTix.WCFMgr;
using sydeTix.ConfigMgr;
using sydeTix.NetworkAccess;
using sydeTix.Logger;
#pragma warning disable

namespace sydeTix.MobilityServiceBootstrap
{
    class ProcessExceptionpHandler
    {
        /// <summary>
        /// Logs the inner exception's message when one exists, otherwise the outer one, followed by
        /// the outer stack trace; the outer message then appears only in the ToString dump.
        /// </summary>
        public static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            IAppLog log = new AppLog();
            TroubleshootLog troubleshootLog = new TroubleshootLog();
            log.Info("****************** Unhandled Exception:  **********************");
            try
            {
                // If ExceptionObject is not an Exception this cast throws; the catch block then
                // logs that cast error's message instead, and finally still exits.
                Exception ex = (Exception)e.ExceptionObject;
                string errorMsg = "An application error occurred. Please contact the help desk with the following information:\\n\\n";

                if (ex.InnerException != null)
                {
                    errorMsg += ex.InnerException.Message + "\\\\nStack Trace:\\n";
                }
                else
                {
                    errorMsg += ex.Message + "\\nStack Trace:\\n";
                }
                errorMsg += ex.StackTrace;
                //Logs the error to the Application log file.
                if (log != null)
                {
                    log.Error(errorMsg);
                }
                if (log != null)
                {
                    log.Error("EXCEPTION DUMP:\n" + e.ExceptionObject.ToString());
                }
                // Removing the subscription stops a further unhandled exception, raised before
                // Environment.Exit completes, from re-entering this handler.
                AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(UnhandledExceptionHandler);
             }
            catch (Exception exception)
            {
                string errorMsg = "FataliMobilityService error.  Reason: \\n\\n";

                if (exception.InnerException != null)
                {
                    errorMsg += exception.InnerException.Message;
                }
                else
                {
                    errorMsg += exception.Message;
                }

                if (log != null)
                {
                    log.Error(errorMsg);
                }

            }
            finally
            {
                troubleshootLog.Finish();
                log.Finish();
                int errorCode = 0;
                //Exit the service to the windows SCM.
                Environment.Exit(errorCode);

            }
        }
    }
}
