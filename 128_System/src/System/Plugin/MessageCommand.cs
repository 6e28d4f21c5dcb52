/*
 * Keeps a case-insensitive table from message names to groups of listening commands and dispatches
 * messages to them, either on the caller's thread (Send) or on the thread pool (Post). Register
 * and Unregister change the table under SyncRoot, while Send and Post take the same lock only to
 * find a message's group and then call into it outside the lock. ListAll asks each group to print
 * its handlers. Post hands the message to ExecPostMessageWork, which routes it back through Send,
 * so posted and sent messages reach handlers the same way.
 */
using System;
using System.Collections.Generic;
using System.Text;

using sydeTix.Bus;
using System.Diagnostics;
using System.Threading;

namespace System.Plugin
{
    internal class MessageCommand
    {

        private readonly object SyncRoot = new object();
        private Dictionary<string, HandlersPerMessage> MessageHandlerDict = new Dictionary<string, HandlersPerMessage>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returned by Post when no command has registered for the message; Send returns 0 in that
        /// case instead.
        /// </summary>
        const int NO_MESSAGE_HANDLER = -3803;

        #region Singleton

        public MessageCommand() { }

        private static readonly object syncRoot = new object();
        private static volatile MessageCommand instance;
        public static MessageCommand Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new MessageCommand();
                    }
                }
                return instance;
            }
        }
        #endregion

        #region API Implementation

        #region ListenForMessage

        /// <summary>
        /// Creates the message's group on first registration. Handlers inside a group are keyed by
        /// command name, so registering the same command twice for a message replaces the earlier
        /// handler and its msgAsParam flag.
        /// </summary>
        public void Register(string msg, string commandName, bool msgAsParam)
        {

            MessageHandler handler = new MessageHandler(commandName, msgAsParam);

            lock (SyncRoot)
            {
                if (!MessageHandlerDict.ContainsKey(msg))
                {
                    MessageHandlerDict[msg] = new HandlersPerMessage(msg);
                }

                MessageHandlerDict[msg].AddHandler(handler);
            }

        }
        #endregion

        #region StopListening

        public void Unregister(string msg, string commandName)
        {

            lock (SyncRoot)
            {
                // The message must have been registered before: the dictionary indexer throws
                // KeyNotFoundException for an unknown name. Removing a command that is not in the
                // group does nothing.
                MessageHandlerDict[msg].RemoveHandler(commandName);
            }
            return;
        }

        #endregion

        #region ListAll

        /// <summary>
        /// Writes a header followed by one line per handler from every group, and always returns 0.
        /// </summary>
        public int ListAll(ref StringBuilder output)
        {

            lock (SyncRoot)
            {
                output.AppendLine("#Message         Command         /m              Status           LastCLI");
                output.AppendLine("#------------------------------------------------------------------------");
                foreach (KeyValuePair<string, HandlersPerMessage> entry in MessageHandlerDict)
                {
                    HandlersPerMessage handlersOfMes = entry.Value;

                    handlersOfMes.PrintAll(ref output);
                    
                }
            }

            return 0;

        }

        #endregion



        #region SendMessage

        public int Send(string msg, string parameter)
        {
            StringBuilder outputstr = null;
            return Send(msg, parameter, ref outputstr);
        }
        
        public int Send(string msg, string parameter, ref StringBuilder outputstr)
        {
            HandlersPerMessage handlersOfMes;
            // Only the lookup runs under the lock; handlers then run without holding it, so other
            // threads can register, unregister or send while a slow command executes.
            lock (SyncRoot)
            {
                if (!MessageHandlerDict.TryGetValue(msg, out handlersOfMes))
                    return 0;
            }
            return handlersOfMes.SendToAllHandler(parameter, ref outputstr);
        }


        #endregion

        #region PostMessage

        struct PostMessageControlBlock
        {
            public string Message;
            public string Parameter;
        }

        /// <summary>
        /// Posts the message to all listening commands.
        /// </summary>
        /// <param name="msg">message</param>
        /// <param name="parameter">parameters. if has more than one, jam all parameters together seperated by space.</param>
        public int Post(string msg, string parameter)
        {
            HandlersPerMessage handlersOfMes;
            lock (SyncRoot)
            {
                // The group is looked up here only to report NO_MESSAGE_HANDLER at once; the
                // worker looks it up again through Send, so a handler added or removed in between
                // is honoured.
                if (!MessageHandlerDict.TryGetValue(msg, out handlersOfMes))
                    return NO_MESSAGE_HANDLER;
            }

            PostMessageControlBlock cb = new PostMessageControlBlock();
            cb.Message = msg;
            cb.Parameter = parameter;

            // Returns before any handler runs; handler return codes never reach the caller and are
            // only logged by the worker.
            ThreadPool.QueueUserWorkItem(ExecPostMessageWork, cb);

            return 0;
        }

        private void ExecPostMessageWork(object obj)
        {
            DateTime start = DateTime.Now;

            PostMessageControlBlock cb = (PostMessageControlBlock)obj;
            string msg = cb.Message;
            string parameter = cb.Parameter;

            int err=0;

            // Exceptions from handlers are logged rather than rethrown, because an unhandled
            // exception on a thread-pool thread ends the process; err stays 0 in that case.
            try
            {
                err = Send(msg, parameter);
            }
            catch (Exception e)
            {
                PluginHelper.Logger.Debug(String.Format("During posting message <{0}> , message send failed with exception {1}", msg,e.ToString()));
            }

            PluginHelper.Logger.Debug(String.Format("Message [{0}] posted with active handler, took [{1}]ms, sendmsg ret: {2}", msg, DateTime.Now.Subtract(start).TotalMilliseconds, err));
        }
        #endregion

        #endregion
    }
}
