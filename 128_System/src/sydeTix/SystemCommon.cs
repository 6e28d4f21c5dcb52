/*
 * Implements built-in console commands as static handlers that take the raw parameter string and a
 * StringBuilder for output, and return an int status. Most handlers split the parameter with
 * CommandLineParser and print a usage text when nothing is given. They then pick an action from
 * the first switch and hand the work to a shared singleton such as VarCommand, MessageCommand,
 * LogCommand, PowerStringCommand or FilePackCommand, or to PluginHelper for processes and the
 * plugin registry. Most return 0 on success, -1 on bad syntax or a caught exception, and
 * CommandReturnValue.ITEM_NOT_FOUND when a named item is missing. Several also return 0 for
 * unknown switches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Diagnostics;
using System.Security.Permissions;
using System.Security;
using System.IO;
using System.Plugin;
using sydeTix.Bus;
using sydeTix.galroLor;
using Microsoft.Win32;

namespace sydeTix
{
    /// <summary>
    /// Holds no state of its own: every member is static, and state lives in the singletons it
    /// calls.
    /// </summary>
    public class SystemCommon
    {
        /// <summary>
        /// Echo &lt;message&gt;   : print message
        /// e.g. @Echo "Hello World" 
        /// </summary>
        public static int Echo(string msg, ref StringBuilder outputstr)
        {
            // A null or empty message prints usage yet still reports success. Otherwise the text
            // is appended without a line break.
            if(string.IsNullOrEmpty(msg))
            {
                outputstr.AppendLine("Usage: Echo [message to echo]");
                return 0;
            }

            outputstr.Append(msg);
            return 0;
        }

        /// <summary>
        /// Launches a command line through PluginHelper.CreateProcessAsCurrentUser. It returns the
        /// process's return value, or lastError when isRunning comes back true, and -1 on a
        /// Win32Exception.
        /// </summary>
        public static int RunAsCurrentUser(string parameter, ref System.Text.StringBuilder outputstr)
        {
            // Output is cleared first, so anything the caller had placed in the builder is
            // discarded.
            outputstr.Length = 0;

            string[] argArray = CommandLineParser.ParseToArray(parameter, true);
            if (argArray.Length == 0)
            {
                outputstr.AppendLine(
@"Usage: RunAsCurrentUser [/wait[:time_to_wait]] [/currentdirectory:<directory>] [command line to run]

   /wait:[time to wait]          wait for process complete, number is in miliseconds. 
   /currentdirectory:<directory>   the working directory of this process
");
                return 0;
            }

            outputstr.Length = 0;
            List<string> argList = new List<string>();
            Dictionary<string, string> cliDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // The parameter is parsed a second time, into a dictionary, so switch values can be
            // looked up by name case-insensitively.
            CommandLineParser.ParseToDictionary(parameter, ref argList, ref cliDict,false);

            // Counts recognised switches. The first switchesNdx tokens of the array are dropped
            // when building the command line, so the switches must come before it. Example: with
            // "/wait:5000 notepad.exe a.txt" and /wait:5000 as one token, one switch is counted
            // and cli becomes "notepad.exe a.txt".
            int switchesNdx = 0;

            // -1 is passed on as the wait time when /wait is absent. /wait without a time waits
            // indefinitely; a /wait value that is not a number is reported as invalid syntax and
            // returns -1.
            int msecondsToWait = -1;
            if (cliDict.ContainsKey("wait"))
            {
                if (cliDict["wait"].Length == 0)
                    msecondsToWait = int.MaxValue;
                else if (!int.TryParse(cliDict["wait"], out msecondsToWait))
                {
                    outputstr.Append("invalid syntax.\r\n");
                    return -1;
                }
                switchesNdx++;
            }

            string currentDirectory = null;
            // The key lookup is case-insensitive, so /currentdirectory matches. When the switch is
            // absent, null is passed as the directory.
            if (cliDict.ContainsKey("CurrentDirectory"))
            {
                currentDirectory = cliDict["CurrentDirectory"];
                switchesNdx++;
            }


            string[] parsedArgArray = CommandLineParser.ParseToArray(parameter, true);

            string cli = string.Join(" ", parsedArgArray, switchesNdx, parsedArgArray.Length - switchesNdx);

            PluginHelper.Logger.Debug(string.Format("Execute RunAsCurrentUser, wait_time:{0}, current dir:{1}, cli:{2}",
                msecondsToWait, currentDirectory, cli));

            try
            {
                int returnValue;
                int lastError;
                bool isRunning;
                PluginHelper.CreateProcessAsCurrentUser(cli, currentDirectory, false, msecondsToWait, out returnValue, out isRunning, out lastError);

                if (isRunning) return lastError;
                return returnValue;
            }
            catch(Win32Exception exp)
            {
                string error = exp.ToString();
                PluginHelper.Logger.Error(error);
                outputstr.AppendLine(error);
                return -1;
            }
        }

        /// <summary>
        /// List all commands.
        /// </summary>
        public static int ListAllCommands(string parameter, ref System.Text.StringBuilder outputstr)
        {
            // The parameter is ignored; each command's FullName is printed on its own line.
            Command[] cmdList = PluginHelper.PluginManager.GetCommands();

            foreach (Command command in cmdList)
            {
                outputstr.AppendLine(command.FullName);
            }
            return 0;
        }

        /// <summary>
        /// List services.
        /// </summary>
        public static int ListAllServices(string parameter, ref System.Text.StringBuilder outputstr)
        {
            // The parameter is ignored; each service's Name is printed on its own line.
            Service[] serviceList = PluginHelper.PluginManager.GetServices();
            foreach (Service service in serviceList)
            {
                outputstr.AppendLine(service.Name);
            }
            return 0;
        }        

        /// <summary>
        /// Message API.
        /// E.g.  Message /register &lt;msg name&gt; &lt;command&gt;
        ///         Message /unregister &lt;msg name&gt; &lt;command&gt;              
        ///         Message /post &lt;msg name&gt; &lt;msg parameter&gt;
        ///         Message /send &lt;msg name&gt; &lt;msg parameter&gt;
        /// </summary>
        public static int Message(string parameter, ref System.Text.StringBuilder outputstr)
        {
            string[] argArray = CommandLineParser.ParseToArray(parameter, true);

            if (argArray.Length == 0)
            {
                outputstr.AppendLine(@"Usage: Message [/switches]

/register [/m] <msg> <cmd>     Register a command as message handler. 
                       /m      Include message name as parameter passed to
                               command.

/unregister <msg> <cmd>        Unregister a command as message handler. 

/list                          List all message and its handlers.

/send <msg> <msg param>        Send message.

/post <msg> <msg param>        Post message, it doesn't wait for message handling complete.
");

                return 0;
            }

            int switchesNdx = 0;
            // Switches match case-insensitively through ToLower. An unrecognised first token falls
            // through to the final return 0 with no output.
            if (argArray[switchesNdx].ToLower() == "/register")
            {
                switchesNdx++;

                // /register with nothing after it returns -1. The optional /m shifts the message
                // name and command one position right. For example, "/register /m Evt Cmd"
                // registers Cmd for Evt with passMsgName true.
                if (switchesNdx >= argArray.Length) return -1;
                bool passMsgName = false;
                if (argArray[switchesNdx].ToLower() == "/m")
                {
                    passMsgName = true;
                    switchesNdx++;
                }

                if (switchesNdx + 1 >= argArray.Length) return -1;  // 2 parameters

                MessageCommand.Instance.Register(argArray[switchesNdx], argArray[switchesNdx + 1], passMsgName);

                return 0;
            }
            else if (argArray[switchesNdx].ToLower() == "/unregister")
            {
                switchesNdx++;

                // Requires exactly "/unregister msg cmd". On success this branch falls through to
                // the final return 0.
                if (argArray.Length != 3)
                {
                    return -1;    // 2 parameters only
                }

                MessageCommand.Instance.Unregister(argArray[switchesNdx], argArray[switchesNdx + 1]);
            }
            else if (argArray[switchesNdx].ToLower() == "/send")
            {
                // The token after /send is the topic. All remaining tokens are rejoined with
                // single spaces as the parameter. Send writes handler output into outputstr, and
                // its result becomes this method's return value.
                switchesNdx++;

                string msgTopic = argArray[switchesNdx];

                switchesNdx++;

                string msgParam = string.Join(" ", argArray, switchesNdx, argArray.Length - switchesNdx);

                return MessageCommand.Instance.Send(msgTopic, msgParam, ref outputstr);
            }
            else if (argArray[switchesNdx].ToLower() == "/post")
            {
                // Post gets no output builder, so nothing from handlers reaches outputstr; its
                // return value is passed through.
                switchesNdx++;

                string msgTopic = argArray[switchesNdx];

                switchesNdx++;

                string msgParam = string.Join(" ", argArray, switchesNdx, argArray.Length - switchesNdx);

                return MessageCommand.Instance.Post(msgTopic, msgParam);

            }
            else if (argArray[switchesNdx].ToLower() == "/list")
            {
                switchesNdx++;

                return MessageCommand.Instance.ListAll(ref outputstr);
            }
            

            return 0;
        }

        /// <summary>
        /// /debug &lt;msg&gt;     print message on debug log.
        /// /error &lt;msg&gt;     print message on error log.
        /// e.g. @Log /debug "Hello world"
        /// </summary>
        public static int Log(string parameter, ref System.Text.StringBuilder outputstr)
        {
            outputstr.Length = 0;

            string[] argArray = CommandLineParser.ParseToArray(parameter, false);

            if (argArray.Length == 0)
            {
                outputstr.AppendLine(@"Usage: Log [/switches]

/debug <msg>     print message on debug log. 
/error <msg>     print message on error log. 

");

                return 0;
            }


            int switchesNdx = 0;
            // "/debug Hello world" logs "Hello world" through LogCommand. A switch with no message
            // returns -1, and any other first token returns 0 without logging.
            if (argArray[switchesNdx].ToLower() == "/debug")
            {
                switchesNdx++;
                if (switchesNdx >= argArray.Length) return -1;

                string message = string.Join(" ", argArray, switchesNdx, argArray.Length - switchesNdx);
                LogCommand.Instance.Debug(message);
                return 0;
            }
            else if (argArray[switchesNdx].ToLower() == "/error")
            {
                switchesNdx++;
                if (switchesNdx >= argArray.Length) return -1;

                string message = string.Join(" ", argArray, switchesNdx, argArray.Length - switchesNdx);
                LogCommand.Instance.Error(message);
                return 0;
            }

            return 0;
        }

        /// <summary>
        /// /set [/user|/sys]&lt;name&gt; &lt;value&gt; :            set a variable.
        ///  
        /// /get &lt;variable name&gt;    : get a variable.
        /// /delete &lt;variable name&gt;    : delete a variable.
        /// /deletealluservar       : delete all user variables.
        /// /list                   : list all variables.
        /// /parse                  : Parse a string contains tag, including variables, process, services, registry value, etc.
        /// /eval                   : Evaluate the value of expression, with tag support.
        /// /copy [/user|/sys] &lt;Source&gt; &lt;Destination&gt; : Set value from specified source into specified destination
        /// e.g. @Var /set myvar "Hello world", @Var /get myvar. 
        /// </summary>
        public static int Var(string parameter, ref StringBuilder outputstr)
        {
            // The whole dispatch sits in one try. An unexpected exception is logged as an error,
            // its full text including the stack trace is echoed into output, and -1 is returned.
            try
            {
                string[] argArray = CommandLineParser.ParseToArray(parameter, true);
                if (argArray.Length == 0)
                {
                    outputstr.AppendLine(@"Usage: Var [/switches]

/set [/user|/sys] <name> <value>     Set a variable. 

/get <variable name>    Get a variable. 

/delete <variable name>    Delete a variable. 

/deletealluservar       Delete all user variables. 

/list                   List all variables.

/parse                  Parse a string contains tag, including variables, process, services, registry value, etc.

/eval                   Evaluate the value of expression, with tag support.

/copy [/user|/sys] <Source> <Destination> Set value from specified source into specified destination
                    Where <Source> <Destination> is $$ENV:<var name>$$|$$VAR:<var name>$$|$$REGVALUE:<var name>$$|

");
                    return 0;
                }

                int switchesNdx = 0;

                if (argArray[switchesNdx].ToLower() == "/get")
                {
                    // Exactly one name is accepted; "/get a b" is rejected as invalid syntax.
                    if (argArray.Length != 2)
                    {
                        outputstr.Append("invalid syntax.\r\n");
                        return -1;
                    }

                    switchesNdx++;

                    string value;
                    if (!VarCommand.Instance.TryGet(argArray[switchesNdx], out value))
                    {
                        string error = "Variable Name was not found: " + argArray[switchesNdx];
                        outputstr.AppendLine(error);
                        // A missing variable returns ITEM_NOT_FOUND, kept distinct from the -1
                        // used for syntax errors.
                        return (int)CommandReturnValue.ITEM_NOT_FOUND;
                    }

                    outputstr.Append(VarCommand.Instance.Get(argArray[switchesNdx]));

                    return 0;
                }
                else if (string.Compare(argArray[switchesNdx], "/set", true) == 0)
                {
                    switchesNdx++;

                    // Scope defaults to user, so /deletealluservar removes such variables unless
                    // /sys was given.
                    bool isUser = true;

                    if (switchesNdx >= argArray.Length)
                    {
                        outputstr.Append("invalid syntax.\r\n");
                        return -1;
                    }

                    // Any token starting with "/" in this position is taken as a scope switch, so
                    // a variable name cannot start with "/". Only /sys and /user are accepted.
                    if (argArray[switchesNdx].StartsWith("/"))
                    {
                        if (string.Compare(argArray[switchesNdx], "/sys", true) == 0)
                        {
                            isUser = false;
                            switchesNdx++;
                        }
                        else if (string.Compare(argArray[switchesNdx], "/user", true) == 0)
                        {
                            isUser = true;
                            switchesNdx++;
                        }
                        else
                        {
                            outputstr.Append("invalid switch, it has to be /user or /sys.\r\n");
                            return -1;
                        }
                    }

                    // After the optional switch, at least a name and one value token must remain.
                    if (switchesNdx + 1 >= argArray.Length)
                    {
                        outputstr.Append("invalid syntax.\r\n");
                        return -1;
                    }

                    string variableName = argArray[switchesNdx];

                    switchesNdx++;

                    // Value tokens are rejoined with single spaces, then every leading and
                    // trailing double quote is trimmed. For example, a joined value of "Hello
                    // world" with surrounding quotes becomes Hello world, while quotes inside the
                    // text are kept.
                    string variableValue = string.Join(" ", argArray, switchesNdx, argArray.Length - switchesNdx);
                    variableValue = variableValue.Trim(new char[] { '"' });

                    VarCommand.Instance.Set(variableName, variableValue, isUser);

                    return 0;
                }
                else if (string.Compare(argArray[switchesNdx], "/delete", true) == 0)
                {
                    // Exactly one name is accepted. An unknown name returns ITEM_NOT_FOUND with a
                    // message.
                    if (argArray.Length != 2)
                    {
                        outputstr.Append("invalid syntax.\r\n");
                        return -1;
                    }

                    switchesNdx++;

                    bool foundIt = VarCommand.Instance.Delete(argArray[switchesNdx]);
                    if (!foundIt)
                    {
                        string error = "Variable Name was not found: " + argArray[switchesNdx];

                        outputstr.AppendLine(error);
                        return (int)CommandReturnValue.ITEM_NOT_FOUND;
                    }

                    return 0;
                }
                else if (string.Compare(argArray[switchesNdx], "/deletealluservar", true) == 0)
                {
                    switchesNdx++;

                    // Reports how many user variables were found and deleted, and still returns 0
                    // when the count is zero.
                    int count = VarCommand.Instance.DeleteAllUserVariable();

                    string bookmark = count + " User Variable(s) deleted.";
                    outputstr.AppendLine(bookmark);

                    return 0;
                }
                else if (argArray[switchesNdx].ToLower() == "/list")
                {
                    switchesNdx++;

                    return VarCommand.Instance.List(ref outputstr);
                }
                else if (string.Compare(argArray[switchesNdx], "/copy", true) == 0)
                {
                    switchesNdx++;

                    // /copy uses the same scope rules as /set; the scope is passed on to the
                    // destination write.
                    bool isUser = true;

                    if (switchesNdx >= argArray.Length)
                    {
                        outputstr.Append("invalid syntax.\r\n");
                        return -1;
                    }

                    if (argArray[switchesNdx].StartsWith("/"))
                    {
                        if (string.Compare(argArray[switchesNdx], "/sys", true) == 0)
                        {
                            isUser = false;
                            switchesNdx++;
                        }
                        else if (string.Compare(argArray[switchesNdx], "/user", true) == 0)
                        {
                            isUser = true;
                            switchesNdx++;
                        }
                        else
                        {
                            outputstr.Append("invalid switch, it has to be /user or /sys.\r\n");
                            return -1;
                        }
                    }

                    if (switchesNdx + 1 >= argArray.Length)
                    {
                        outputstr.Append("invalid syntax.\r\n");
                        return -1;
                    }

                    // The source is a single token, and everything after it, rejoined with spaces,
                    // is the destination. Copy handles its own errors inside VarCommand, so this
                    // branch returns 0 even when nothing was copied.
                    string sourceToken = argArray[switchesNdx];

                    switchesNdx++;

                    if (switchesNdx + 1 > argArray.Length)
                    {
                        outputstr.Append("invalid syntax.\r\n");
                        return -1;
                    }

                    string destinationToken = string.Join(" ", argArray, switchesNdx, argArray.Length - switchesNdx);


                    VarCommand.Instance.Copy(sourceToken, destinationToken, isUser);

                    return 0;
                }
                else if (argArray[switchesNdx].ToLower() == "/parse")
                {
                    if (argArray.Length < 2)
                    {
                        outputstr.Append("invalid syntax.\r\n");
                        return -1;
                    }

                    switchesNdx++;

                    // The tokens after /parse are rejoined and expanded by
                    // PowerStringCommand.Parse straight into outputstr.
                    string[] argTokenList = CommandLineParser.ParseToArray(parameter, true);
                    // make composite primitive sequence into a composite
                    string sourceData = string.Join(" ", argTokenList, switchesNdx, argArray.Length - switchesNdx);

                    try
                    {
                        PowerStringCommand.Instance.Parse(sourceData, ref outputstr);
                    }
                    catch (ArgumentException exp)
                    {
                        PluginHelper.Logger.Debug(exp.ToString());
                        outputstr.AppendLine(exp.Message);
                        return (int)CommandReturnValue.ITEM_NOT_FOUND;
                    }

                    return 0;
                }
                else if (argArray[switchesNdx].ToLower() == "/eval")
                {
                    if (argArray.Length < 2)
                    {
                        outputstr.Append("invalid syntax.\r\n");
                        return -1;
                    }

                    switchesNdx++;

                    // make composite primitive sequence into a composite
                    string expression = string.Join(" ", argArray, switchesNdx, argArray.Length - switchesNdx);


                    try
                    {
                        // The rejoined expression is evaluated with tag support, and the result is
                        // appended to outputstr. An ArgumentException is reported the same way as
                        // for /parse.
                        PowerStringCommand.Instance.Eval(expression, ref outputstr);
                    }
                    catch (ArgumentException exp)
                    {
                        PluginHelper.Logger.Debug(exp.ToString());
                        outputstr.AppendLine(exp.Message);
                        return (int)CommandReturnValue.ITEM_NOT_FOUND;
                    }

                    return 0;
                }
                else
                {
                    // An unknown switch returns 0 with no output.
                    return 0;
                }
            }
            catch (Exception exp)
            {
                string error = exp.ToString();
                PluginHelper.Logger.Error(error);
                outputstr.AppendLine(error);
                return -1;
            }
        }


        /// <summary>
        /// FilePack api
        /// 
        /// /verifydir &lt;directory to verify&gt; 
        /// 
        /// e.g. 
        /// @FilePack /verifydir $$VAR:.Temp$$ 
        /// 
        /// @var /set DirectoryToVerify $$VAR:.Temp$$
        /// @FilePack /verifydir $$VAR:DirectoryToVerify$$
        /// 
        /// </summary>
        public static int FilePack(string parameter, ref System.Text.StringBuilder outputstr)
        {
            try
            {
                string[] argArray = CommandLineParser.ParseToArray(parameter, false);

                if (argArray.Length == 0)
                {
                    outputstr.AppendLine(@"Usage: FilePack [/switches]

/verifydir <directory to verify> 

");

                    return 0;
                }


                int switchesNdx = 0;
                if (argArray[switchesNdx].ToLower() == "/verifydir")
                {
                    // /verifydir takes exactly one directory token; anything else is invalid
                    // syntax.
                    if (argArray.Length != 2)
                    {
                        outputstr.Append("invalid syntax.\r\n");
                        return -1;
                    }

                    switchesNdx++;

                    // A failed signature check reports ITEM_NOT_FOUND. A passing check appends its
                    // message without a line break and returns 0.
                    if (!FilePackCommand.Instance.VerifyDirectory(argArray[switchesNdx]))
                    {
                        string error = "This directory signature is invalid: " + argArray[switchesNdx];
                        outputstr.AppendLine(error);

                        return (int)CommandReturnValue.ITEM_NOT_FOUND;
                    }


                    string bookmark = "This directory signature is valid: " + argArray[switchesNdx];
                    outputstr.Append(bookmark);

                    return 0;
                }
            }
            catch (Exception exp)
            {
                string error = exp.ToString();
                PluginHelper.Logger.Error(error);
                outputstr.AppendLine(error);
                return -1;
            }
            // Any first token other than /verifydir reaches this point and returns 0 with no
            // output.
            return 0;
        }

        /// <summary>
        /// Reads into a 32 KB buffer until Read returns 0 at end of stream, writing only the bytes
        /// read in each pass. Neither stream is closed or flushed here.
        /// </summary>
        private static void CopyStream(System.IO.Stream input, System.IO.Stream output)
        {
            byte[] buffer = new byte[32 * 1024];
            while (true)
            {
                int read = input.Read(buffer, 0, buffer.Length);
                if (read <= 0)
                    break;

                output.Write(buffer, 0, read);
            }

            return;
        }

        /// <summary>
        /// Parameters are all after this function name
        /// </summary>
        public static int DownloadAsCurrentUser(string parameter, ref StringBuilder outputstr)
        {
            outputstr.Length = 0;

            List<string> argList = new List<string>();
            Dictionary<string, string> cliDict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Positional arguments land in argList, and switches such as /trynoproxy land in
            // cliDict with case-insensitive keys.
            CommandLineParser.ParseToDictionary(parameter, ref argList, ref cliDict, false);

            // Exactly two positional arguments are required. Any other count prints usage and
            // returns 0.
            if (argList.Count != 2)
            {
                outputstr.AppendLine(@"Usage: DownloadAsCurrentUser [/trynoproxy] <Source URI> <Destination File>

");
                return 0;
            }

            string srcUri = argList[0];
            string destFile = argList[1];
            bool isTryNoProxy = cliDict.ContainsKey("trynoproxy");

            try
            {
                // The remote and local names are echoed before any transfer, so they appear in the
                // output even when the download fails.
                outputstr.AppendLine("remote: " + srcUri + "\r\nlocal: " + destFile);
                if (IsWebURI(srcUri))
                {
                    using (System.Net.WebClient webClient = new System.Net.WebClient())
                    using (System.Net.WebClient noProxyWebClient = new System.Net.WebClient())
                    {
                        try
                        {
                            // The first attempt uses the default proxy with the credentials of the
                            // current security context. When no proxy is set, it connects
                            // directly.
                            if (webClient.Proxy != null)
                                webClient.Proxy.Credentials = System.Net.CredentialCache.DefaultCredentials;
                            else
                            {
                                PluginHelper.Logger.Debug("Proxy attribute is null, skip it.");
                            }
                            PluginHelper.Logger.Debug("Downloading file with default proxy, url: " + srcUri);
                            webClient.DownloadFile(srcUri, destFile);
                            PluginHelper.Logger.Debug("File is downloaded with default proxy, url:" + srcUri);
                        }
                        catch (System.Net.WebException exp)
                        {
                            // Without /trynoproxy, the WebException is rethrown to the outer
                            // catch, which returns -1. With it, a second client whose Proxy is
                            // null retries as a direct connection. A failure of that retry also
                            // ends in the outer catch.
                            if (false == isTryNoProxy)
                            {
                                throw;
                            }
                            else
                            {
                                string debugstr = string.Format("Warning: Try URL without proxy, url: {0}, exception: {1}", srcUri, exp.ToString());
                                PluginHelper.Logger.Debug(debugstr);
                                outputstr.AppendLine(debugstr);
                                noProxyWebClient.Proxy = null;
                                PluginHelper.Logger.Debug("Downloading file without proxy, url: " + srcUri);
                                noProxyWebClient.DownloadFile(srcUri, destFile);
                                PluginHelper.Logger.Debug("File is downloaded without proxy, url: " + srcUri);
                                PluginHelper.Logger.Debug(debugstr);
                                outputstr.AppendLine("File is downloaded successfully without proxy.");
                            }
                        }
                    }
                }
                else
                {
                    // A non-web source is treated as a file path. File.Create creates or truncates
                    // the destination before the source is opened, so a missing source leaves an
                    // empty destination file and returns -1.
                    using (System.IO.Stream destStream = System.IO.File.Create(destFile))
                    using (System.IO.Stream inputStream = System.IO.File.Open(srcUri, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        CopyStream(inputStream, destStream);
                        inputStream.Close();
                        destStream.Close();
                    }
                }
            }
            catch (Exception exp)
            {
                string error = exp.ToString();
                PluginHelper.Logger.Error(error);
                outputstr.AppendLine(error);
                return -1;
            }

            return 0;
        }

        private static bool IsWebURI(string uri)
        {
            if (uri.StartsWith("http://", StringComparison.OrdinalIgnoreCase)) return true;
            if (uri.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) return true;
            if (uri.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }


        /// <summary>
        /// Reads from the current process environment. The whole parameter, spaces included, is the
        /// name. A missing variable appends nothing, because appending a null string adds nothing.
        /// </summary>
        public static int UserEnvVar(string parameter, ref StringBuilder outputstr)
        {
            string varName = parameter;
            if (string.IsNullOrEmpty(varName))
            {
                outputstr.AppendLine(@"Usage: UserEnvVar <environment variable name>

");
                return 0;
            }

            string value = Environment.GetEnvironmentVariable(varName);
            outputstr.Append(value);

            return 0;
        }


        /// <summary>
        /// Splits on single spaces: the first token is the name, and the rest are rejoined as the
        /// value, so "MY_VAR a b" sets MY_VAR to "a b". The value is written to the User target,
        /// which persists for the current user. Any exception, including a null parameter, is
        /// swallowed, and 0 is returned in every case.
        /// </summary>
        public static int SetUserEnvVar(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                var tokens = parameter.Split(' ');

                // A single token such as "MY_VAR" prints usage.
                if (tokens != null && tokens.Length < 2)
                {
                    outputstr.AppendLine(@"Usage: SetUserEnvVar <environment variable name> <value>

");
                    return 0;
                }

                string varName = tokens[0];
                if (string.IsNullOrEmpty(varName))
                {
                    outputstr.AppendLine(@"Usage: SetUserEnvVar <environment variable name> <value>

");
                    return 0;
                }

                // Empty tokens from repeated spaces are kept. For example, "MY_VAR  a" splits into
                // "MY_VAR", "" and "a", giving the value " a".
                string value = tokens[1];
                if (tokens.Length > 2)
                {
                    for (int i = 2; i < tokens.Length; i++)
                        value += " " + tokens[i];
                }
                if (string.IsNullOrEmpty(value))
                {
                    outputstr.AppendLine(@"Usage: SetUserEnvVar <environment variable name> <value>

");
                    return 0;
                }

                Environment.SetEnvironmentVariable(varName, value, EnvironmentVariableTarget.User);
            }
            catch (Exception)
            {
            }

            return 0;
        }

        /// <summary>
        /// The first token is a full registry path ending in the value name, and the rest is the
        /// string data. Registry.SetValue expects the path to begin with a root key name such as
        /// HKEY_CURRENT_USER. A failed write appends the ITEM_NOT_FOUND code as text but still
        /// returns 0.
        /// </summary>
        public static int SetUserRegVar(string parameter, ref StringBuilder outputstr)
        {
            try
            {
                var tokens = parameter.Split(' ');

                if (tokens != null && tokens.Length < 2)
                {
                    outputstr.AppendLine(@"Usage:  SetUserRegVar <Full Registry Path> <value>

");
                    return 0;
                }

                string regVarName = tokens[0];
                if (string.IsNullOrEmpty(regVarName))
                {
                    outputstr.AppendLine(@"Usage:  SetUserRegVar <Full Registry Path> <value>

");
                    return 0;
                }

                string value = tokens[1];
                if (tokens.Length > 2)
                {
                    for (int i = 2; i < tokens.Length; i++)
                        value += " " + tokens[i];
                }
                if (string.IsNullOrEmpty(value))
                {
                    outputstr.AppendLine(@"Usage:  SetUserRegVar <Full Registry Path> <value>

");
                    return 0;
                }

                try
                {
                    // Splits at the last backslash. For example,
                    // "HKEY_CURRENT_USER\Software\Demo\Color red" gives key
                    // "HKEY_CURRENT_USER\Software\Demo", value name "Color" and data "red". A path
                    // with no backslash logs an error, appends the code as text and returns 1.
                    int argumentIndex = regVarName.LastIndexOfAny(@"\".ToCharArray());
                    if (argumentIndex == -1)
                    {
                        PluginHelper.Logger.Error("Invalid registry value path, it doesn't contain \\, str: " + regVarName);
                        outputstr.Append(((int)CommandReturnValue.ITEM_NOT_FOUND).ToString());
                        return 1;
                    }

                    string registryName = regVarName.Substring(0, argumentIndex);
                    string registryValue = regVarName.Substring(argumentIndex + 1);

                    Registry.SetValue(registryName, registryValue, value);
                }
                catch (Exception exp)
                {
                    PluginHelper.Logger.Error(exp.ToString());
                    outputstr.Append(((int)CommandReturnValue.ITEM_NOT_FOUND).ToString());
                }
            }
            catch (Exception)
            {
            }

            return 0;
        }
    }

    /// <summary>
    /// Status codes shared by the handlers. ITEM_NOT_FOUND marks a missing variable, a failed
    /// lookup or a failed signature check, separate from the -1 used for syntax errors and caught
    /// exceptions.
    /// </summary>
    public enum CommandReturnValue
    {
        OK = 0,
        ITEM_NOT_FOUND = -3802,
    }
}
