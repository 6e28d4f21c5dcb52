/*
 * Holds, per message name, the commands listening for it and runs them as command lines through
 * the plugin manager. HandlersPerMessage keeps handlers in a case-insensitive dictionary keyed by
 * command name, guarded by its own lock; SendToAllHandler copies them under that lock and calls
 * each MessageHandler outside it. MessageHandler builds the command line, records it for status
 * listings and flags itself as running while the plugin manager executes it.
 */
using System;
using System.Collections.Generic;
using System.Text;

using sydeTix.Bus;

namespace System.Plugin
{
    class HandlersPerMessage
    {
        protected readonly object SyncRoot = new object();
        
        public readonly string MessageName;

        private Dictionary<string, MessageHandler> HandlerDict = new Dictionary<string, MessageHandler>(StringComparer.OrdinalIgnoreCase);


        public HandlersPerMessage(string msg)
        {
            MessageName = msg;
        }

        public void AddHandler(MessageHandler handler)
        {
            lock (SyncRoot)
            {
                HandlerDict[handler.CommandName] = handler;
            }
        }

        public void RemoveHandler(string commandName)
        {
            lock (SyncRoot)
            {
                HandlerDict.Remove(commandName);
            }
        }

        public int SendToAllHandler(string parameter)
        {
            StringBuilder output = null;
            return SendToAllHandler(parameter,ref  output);
        }

        public int SendToAllHandler(string parameter, ref StringBuilder outputstr)
        {

            string msg = this.MessageName;
            IPluginManagerForHelper busmgr = PluginHelper.PluginManager;

            //then we iterate the list of listeners
            int ret = 0;

            // A supplied builder is cleared first, so it ends up holding only this dispatch's
            // per-handler results.
            if (outputstr != null) outputstr.Length = 0;

            MessageHandler[] listeners = null;
            lock (SyncRoot)
            {
                if (HandlerDict.Count == 0)
                    return ret;

                // Handlers are copied into an array so the lock is released before any command
                // runs; commands added or removed meanwhile do not affect this dispatch.
                listeners = new MessageHandler[HandlerDict.Count];
                int i = 0;
                foreach (KeyValuePair<string, MessageHandler> entry in HandlerDict)
                {
                    listeners[i++] = entry.Value;
                }
            }

            foreach (MessageHandler handler in listeners)
            {
                int handlerResult = handler.SendMessage(msg, parameter);

                // The returned code is the last non-zero one in dispatch order: results 0, 5, 0, 7
                // give 7, and all zeros give 0.
                if (handlerResult != 0) ret = handlerResult;

                if (outputstr != null)
                {
                    // Each handler adds one line of the form "<code> <command>", e.g. "0 Notify".
                    outputstr.Append(handlerResult.ToString()); outputstr.Append(' ');
                    outputstr.Append(handler.CommandName);
                    outputstr.AppendLine();
                }
            }

            return ret;

        }

        public void PrintAll(ref StringBuilder output)
        {
            foreach (KeyValuePair<string, MessageHandler> entry in this.HandlerDict)
            {
                MessageHandler handler = entry.Value;
                // One tab-separated line per handler: message, command, MSG or NOMSG for whether
                // the message name is passed, RUNNING or IDLE, and the last command line in
                // quotes.
                output.AppendFormat("{0}\t{1}\t{2}\t{3}\t\"{4}\"",
                    this.MessageName, handler.CommandName,
                    handler.MsgNameAsParameter ? "MSG" : "NOMSG",
                    handler.IsCallingBack ? "RUNNING" : "IDLE",
                    handler.LastCommandLine);
                output.AppendLine();
            }

        }

    }

    /// <summary>
    /// A message handler pairing of Command Name - MessageName
    /// </summary>
    class MessageHandler
    {

        public readonly string CommandName;
        public readonly bool MsgNameAsParameter;
        public bool IsCallingBack { get; private set; }

        private StringBuilder callbackCommandLine = new StringBuilder();

        public MessageHandler(string command, bool msgNameAsParameter)
        {
            CommandName = command;
            MsgNameAsParameter = msgNameAsParameter;
            IsCallingBack = false;

        }

        public int SendMessage(string msg, string parameter)
        {

            StringBuilder cmd = new StringBuilder();
            cmd.Append(CommandName);
            if (MsgNameAsParameter) { cmd.Append(" "); cmd.Append(msg); }
            cmd.Append(" "); cmd.Append(parameter);
            // The line is stored under a lock on the builder itself, so LastCommandLine never
            // reads it half rewritten.
            lock (callbackCommandLine)
            {
                callbackCommandLine.Length = 0;
                callbackCommandLine.Append(cmd.ToString());
            }

            IPluginManagerForHelper busmgr = PluginHelper.PluginManager;
            IsCallingBack = true;
            int recode = 0;

            try
            {
                StringBuilder result = new StringBuilder();
                // The command's text output is discarded; only its return code is passed back.
                recode = busmgr.ExecuteCommand(cmd.ToString(), ref result);
            }
            catch (CommandNotFoundException)
            {
                // A missing command is logged and skipped; like any other exception below, it
                // leaves recode at 0, so it does not change the group's combined result.
                PluginHelper.Logger.Error(string.Format("Message handling has skipped a missing command. msg: {0}, cmd: {1}, fullcmd: {2}.", msg, this.CommandName, cmd));
            }
            catch (Exception e)
            {

                PluginHelper.Logger.Error(string.Format("Message handling has encounted handler error. msg: {0}, cmd: {1}, fullcmd: {2}, Exception:\r\n{3}",
                msg, this.CommandName, cmd, e.ToString()));
            }
            finally
            {
                // Cleared in finally so the status shows IDLE again even when the command throws.
                IsCallingBack = false;
            }

            return recode;

        }

        public string LastCommandLine { get { lock (callbackCommandLine) { return callbackCommandLine.ToString(); } } }

    }
}
