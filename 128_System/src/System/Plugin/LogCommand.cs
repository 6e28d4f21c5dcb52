/*
 * Forwards error and debug text to the plugin helper's logger through a lazily created shared
 * instance, adding no formatting or filtering of its own.
 */
using System;
using System.Collections.Generic;

using sydeTix.Bus;

namespace System.Plugin
{
    internal class LogCommand
    {
        #region Singleton

        public LogCommand() { }

        private static readonly object syncRoot = new object();
        private static volatile LogCommand instance;
        public static LogCommand Instance
        {
            get
            {
                // Same double-checked locking as the other command singletons; the volatile field
                // lets readers see a fully built instance without taking the lock.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new LogCommand();
                    }
                }
                return instance;
            }
        }
        #endregion
        private readonly object SyncRoot = new object();
        private Dictionary<string, HandlersPerMessage> MessageHandlerDict = new Dictionary<string, HandlersPerMessage>(StringComparer.OrdinalIgnoreCase);

        public void Error(string msg)
        {
            PluginHelper.Logger.Error(msg);
        }

        public void Debug(string msg)
        {
            PluginHelper.Logger.Debug(msg);
        }
    }

}
