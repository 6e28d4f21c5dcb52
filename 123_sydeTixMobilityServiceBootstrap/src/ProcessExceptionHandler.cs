/*
 * Logs an unhandled-exception report, a readable summary plus a full dump, then flushes the logs
 * and ends the process with exit code 0 whatever happened while logging.
 */
using System;
using System.Diagnostics;
using sydeTix.Logger;
using sydeTix.TroubleshootLogger;

namespace sydeTix.MobilityServiceBootstrap
{
    class ProcessExceptionHandler
    {
        public static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            IAppLog _log = new AppLog(string.Empty, true);
            TroubleshootLog troubleshootLog = new TroubleshootLog();
            _log.Info("****************** Unhandled Exception:  **********************");
            try
            {
                // If ExceptionObject is not an Exception, the cast throws and the catch block logs
                // that failure instead of the summary.
                Exception exception = (Exception)e.ExceptionObject;
                string caption = "An application error occurred. Please contact the help desk with the following information:\\n\\n";
                // Uses the inner exception's message when there is one, otherwise the outer
                // message, and appends the outer stack trace in both cases.
                if(exception.InnerException != null)
                {
                    caption = caption + exception.InnerException.Message + "\\\\nStack Trace:\\n";
                }
                else
                {
                    caption = caption + exception.Message + "\\nStack Trace:\\n";
                }

                caption += exception.StackTrace;
                if (_log != null)
                    _log.Error(caption);
                if (_log != null)
                    _log.Error("EXCEPTION DUMP:\n" + e.ExceptionObject);

                // Unsubscribing stops this handler from being entered again for a later exception
                // in the same domain.
                AppDomain.CurrentDomain.UnhandledException -= UnhandledExceptionHandler;
            }
            catch (Exception e1)
            {
                string message = "FataliMobilityService error.  Reason: \\n\\n";
                if (e1.InnerException != null)
                    message += e1.InnerException.Message;
                else
                    message += e1.Message;

                if (_log != null)
                    _log.Error(message);

            }
            finally
            {
                // Finally always runs, so both logs are flushed and Environment.Exit ends the
                // process even when building the report failed.
                troubleshootLog.Finish();
                _log.Finish(); // to flush pups errors

                int exitCode = 0;
                System.Environment.Exit(exitCode);
            }
        }
    }
}
