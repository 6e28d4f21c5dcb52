using System;

using sydeTix.Logger;

namespace sydeTix.MobilityServiceBootstrap
{
    /// <summary>
    /// Static helper. SetLog must be called before LogInitializationEntry, or _log is null.
    /// </summary>
    public class InitializationReporting
    {
        private static IAppLog _log;

        public static void SetLog(IAppLog log)
        {
            _log = log;
        }

        /// <summary>
        /// log StateMachine info into log file.
        /// </summary>
        public static void LogInitializationEntry(int logIx, string action, string name, double t)
        {
            // Keeps only the text after the last dot, for example "sydeTix.X.ConfigMgrInitializer"
            // gives "ConfigMgrInitializer". A name with no dot is kept whole.
            name = name.Substring(name.LastIndexOf('.') + 1);
            // The name is left-padded to 35 characters and the time takes 7 characters with 3
            // decimals, for example "  1.234 sec".
            string msg = string.Format("`O{0}: {1}: {2,-35} {3,7:0.000} sec", logIx, action, name, t);
            Console.WriteLine(msg);
            _log.Info(msg);
        }
    }
}
