/*
 * Expands strings in which $$TYPE:argument$$ tokens stand for live values: echoed text, whether a
 * process or service is running, environment, registry and stored variables, and the output or
 * return code of a plugin command. Parse scans left to right under a lock, copying plain text and
 * replacing each recognised token with its processor's result, while unknown or unterminated
 * tokens are kept as written. ParseAndSetData uses the same token syntax the other way round,
 * writing a value to the ENV, REGVALUE or VAR target named by the first token.
 */
using System;
using System.Text;
using System.Diagnostics;
using System.Plugin;
using sydeTix.Bus;

using System.IO;

namespace sydeTix.PowerString
{
    /// <summary>
    /// This class parses strings that have variables represented by preceding and
    /// following tags and replaces the variables with actual values.
    /// </summary>
    class Parser
    {
        /// <summary>
        /// Type prefixes are matched case-insensitively against the text just after the start
        /// marker, so "Echo:" and "ECHO:" both select the echo processor.
        /// </summary>
        const string EchoToken = "ECHO:";
        const string ProcessToken = "PROCESS:";
        const string ServiceToken = "SERVICE:";
        const string EnvVarToken = "ENV:";
        const string VarToken = "VAR:";
        const string RegistryValueToken = "REGVALUE:";
        const string CmdOutToken = "CMDOUT:";
        const string CmdRetToken = "CMDRET:";

        /// <summary>
        /// Strings appended by the process and service checks; the Evaluator accepts them as
        /// boolean literals, as its tests with TRUE show.
        /// </summary>
        const string RetTrue = "True";
        const string RetFalse = "False";

        readonly char[] RegistryPathSeperator = @"\".ToCharArray();

        /// <summary>
        /// Start and end markers are identical by default, so the scan pairs each $$ with the next
        /// $$ rather than nesting them.
        /// </summary>
        public string StartToken = "$$";
        public string EndToken = "$$";

        private readonly object SyncRoot = new object();

       
        /// <summary>
        /// Covers mixed case, adjacent tokens, unknown types, unterminated tokens and the process,
        /// service and environment processors. Results are not compared with expected values; "Test
        /// passed." is printed unless a call throws.
        /// </summary>
        public static void Test()
        {
            Parser p = new Parser();
            StringBuilder outputstr = new StringBuilder();

            p.Parse("saa$$Echo:522$$sas$$Echo:234$$aa", ref outputstr);
            p.Parse("saa$$ECHO:522$$sas$$Echo:234$$aa", ref outputstr);
            p.Parse("saa$$Echo:522$$$$Echo:234$$aa", ref outputstr);
            p.Parse("$$Echo:522$$sas$$Echo:234$$", ref outputstr);
            p.Parse("$$Echo:522$$sas$$BCD:532$$", ref outputstr);
            p.Parse("$$Echo:522", ref outputstr);
            p.Parse("sfsd$$2343$$ss$$", ref outputstr);
            p.Parse("sfsd$$ZZZ:ZZ$$ss$$", ref outputstr);

            //processor
            p.Parse("saa$$PROCESS:explorer.exe$$sas$$Echo:234$$aa", ref outputstr);
            p.Parse("saa$$PROCESS:explorer1.exe$$sas$$Echo:234$$aa", ref outputstr);
            p.Parse(@"saa$$PROCESS:d:\windows\explorer.exe$$sas$$Echo:234$$aa", ref outputstr);
            p.Parse(@"saa$$PROCESS:d:\win:dows\explorer.exe$$sas$$Echo:234$$aa", ref outputstr);

            //service
            p.Parse("saa$$SERVICE:SPooler$$sas$$Echo:234$$aa", ref outputstr);
            p.Parse("saa$$SERVICE:Spooler1$$sas$$Echo:234$$aa", ref outputstr);

            //env
            p.Parse("saa$$ENV:Os$$sas$$Echo:234$$aa", ref outputstr);
            p.Parse("saa$$ENV:Os1$$sas$$Echo:234$$aa", ref outputstr);

            System.Console.WriteLine("Test passed.");
        }

        public void Parse(string input, ref StringBuilder outputstr)
        {
            // Calls are serialised so one Parser can be shared by threads; processors may run
            // plugin commands while the lock is held.
            lock (SyncRoot)
            {
                ParseString(input, ref outputstr);
            }
        }


        /// <summary>
        /// Used to parse set data command.
        /// Sets the ENV, REGVALUE or VAR target named in the input to the source data.
        /// </summary>
        /// <param name="input">target token</param>
        /// <param name="sourceData">data to set</param>
        /// <param name="isUser">true to set it for the user</param>
        public void ParseAndSetData(string input, string sourceData, bool isUser)
        {
            int getInnerParameter_index = 0; // indicates the index to get actual paramter
            int tockenBegin_index = -1; // indicates the start to find tocken
            int tockenEnd_index = -1; // indicates the end to find tock 

            // Only the first token is used; text before it and after its end marker is ignored.
            // Input without a start or end marker leaves everything unchanged.
            tockenBegin_index = input.IndexOf(StartToken, getInnerParameter_index);
            if (tockenBegin_index == -1) // no variable found 
                return;

            // need to deal with this data and forward the index
            if ((tockenBegin_index) > getInnerParameter_index)
            {
                getInnerParameter_index = tockenBegin_index;
                tockenEnd_index = getInnerParameter_index;
            }

            // Get actual variable type and variable name
            // Make tockenEnd_index point after token with colon, trimming the left
            // non-whitespace and get the actual variable name
            tockenBegin_index += StartToken.Length;
            // The end marker is searched from just after the start marker, so with identical "$$"
            // markers the opening one is never taken as the closing one.
            tockenEnd_index = input.IndexOf(EndToken, tockenBegin_index);
            if (tockenEnd_index == -1)
            {
                return;
            }

            string token = EnvVarToken;
            // Example: "$$VAR:Count$$" selects SetVarProcessor with the name "Count"; any type
            // other than ENV, REGVALUE or VAR falls through and nothing is set.
            if (String.Compare(input, tockenBegin_index, token, 0, token.Length, true) == 0)
            {
                int startAt = tockenBegin_index + token.Length;
                SetEnvVarProcessor(input, startAt, tockenEnd_index - startAt, sourceData, isUser);
                return;
            }

            token = RegistryValueToken;
            if (String.Compare(input, tockenBegin_index, token, 0, token.Length, true) == 0)
            {
                int startAt = tockenBegin_index + token.Length;
                SetRegVarProcessor(input, startAt, tockenEnd_index - startAt, sourceData, isUser);
                return;
            }

            token = VarToken;
            if (String.Compare(input, tockenBegin_index, token, 0, token.Length, true) == 0)
            {
                int startAt = tockenBegin_index + token.Length;
                SetVarProcessor(input, startAt, tockenEnd_index - startAt, sourceData, isUser);
                return;
            }

            // other commands are not supported yet.
        }

        private void SetVarProcessor(string input, int index, int length, string sourceData, bool isUser)
        {
            // The name is the text between the type prefix and the end marker, taken with no
            // trimming, so spaces become part of it; VarCommand stores the value and isUser is
            // passed on unchanged.
            string variableName = input.Substring(index, length);
            VarCommand.Instance.Set(variableName, sourceData, isUser);
        }

        private void SetEnvVarProcessor(string input, int index, int length, string sourceData, bool isUser)
        {
            string variableName = input.Substring(index, length);
            try
            {
                // Per-user values go through the plugin command "SetUserEnvVar <name> <data>";
                // otherwise the machine-level variable is set directly, which needs rights to
                // write machine environment settings. Failures in either path are logged and not
                // rethrown.
                if (isUser)
                {
                    string cmdStr = "SetUserEnvVar " + variableName + " " + sourceData;
                    StringBuilder result = new StringBuilder();
                    PluginHelper.PluginManager.ExecuteCommand(cmdStr, ref result);
                }
                else
                {
                    System.Environment.SetEnvironmentVariable(variableName, sourceData, EnvironmentVariableTarget.Machine);
                }
            }
            catch (Exception e)
            {
                PluginHelper.Logger.Error(e.ToString());
            }
        }


        private void SetRegVarProcessor(string input, int index, int length, string sourceData, bool isUser)
        {
            string variableName = input.Substring(index, length);
            try
            {
                if (isUser)
                {
                    // Per-user registry writes are delegated to the plugin command "SetUserRegVar
                    // <path> <data>"; exceptions are logged.
                    string cmdStr = "SetUserRegVar " + variableName + " " + sourceData;
                    StringBuilder result = new StringBuilder();
                    PluginHelper.PluginManager.ExecuteCommand(cmdStr, ref result);
                    return;
                }
            }
            catch (Exception e)
            {
                PluginHelper.Logger.Error(e.ToString());
            }
        }




        private void ParseString(string input, ref StringBuilder outputstr)
        {
            // The builder is cleared first, so callers reusing one builder get only this input's
            // expansion.
            outputstr.Length = 0;
            int index = 0;
            int tockenBegin_index = (-1);
            int tockenEnd_index = (-1);
            // Worked example: "saa$$Echo:522$$sas" copies "saa", finds the end marker at index 13,
            // echoes "522" from index 10, resumes at index 15 and copies "sas", giving
            // "saa522sas".
            do
            {
                tockenBegin_index = input.IndexOf(StartToken, index);
                // No more tokens: the rest of the input is copied, and an empty input yields an
                // empty result.
                if (tockenBegin_index == -1)
                {
                    outputstr.Append(input.Substring(index));
                    return;
                }

                // need to deal with this data and forward the index
                if ((tockenBegin_index) > index)
                {
                    // index moves to the start marker so that an unterminated or unknown token can
                    // be copied back from there verbatim.
                    outputstr.Append(input, index, tockenBegin_index - index);
                    index = tockenBegin_index;
                    tockenEnd_index = index;
                }

                // Make tockenEnd_index point after token with colon, trimming the left
                // non-whitespace and get the actual variable name
                tockenBegin_index += StartToken.Length;
                tockenEnd_index = input.IndexOf(EndToken, tockenBegin_index);
                // An unterminated token, as in "$$Echo:522", is copied unchanged along with the
                // rest of the input.
                if (tockenEnd_index == -1)
                {
                    outputstr.Append(input.Substring(index));
                    return;
                }

                // Get actual variable type and variable name
                string token = null;
                token = EchoToken;
                // The comparison covers only the prefix length; whatever follows the colon up to
                // the end marker becomes the argument, which may be empty as in "$$ECHO:$$".
                if (String.Compare(input, tockenBegin_index, token, 0, token.Length, true) == 0)
                {
                    int startAt = tockenBegin_index + token.Length;
                    EchoProcessor(input, startAt, tockenEnd_index - startAt, ref outputstr);
                }
                else
                {
                    token = ProcessToken;
                    if (String.Compare(input, tockenBegin_index, token, 0, token.Length, true) == 0)
                    {
                        int startAt = tockenBegin_index + token.Length;
                        ProcessProcessor(input, startAt, tockenEnd_index - startAt, ref outputstr);
                    }
                    else
                    {
                        token = ServiceToken;
                        if (String.Compare(input, tockenBegin_index, token, 0, token.Length, true) == 0)
                        {
                            int startAt = tockenBegin_index + token.Length;
                            ServiceProcessor(input, startAt, tockenEnd_index - startAt, ref outputstr);
                        }
                        else
                        {
                            token = EnvVarToken;
                            if (String.Compare(input, tockenBegin_index, token, 0, token.Length, true) == 0)
                            {
                                int startAt = tockenBegin_index + token.Length;
                                EnvVarProcessor(input, startAt, tockenEnd_index - startAt, ref outputstr);
                            }
                            else
                            {
                                token = RegistryValueToken;
                                if (String.Compare(input, tockenBegin_index, token, 0, token.Length, true) == 0)
                                {
                                    int startAt = tockenBegin_index + token.Length;
                                    RegistryValueProcessor(input, startAt, tockenEnd_index - startAt, ref outputstr);
                                }
                                else
                                {
                                    token = VarToken;
                                    if (String.Compare(input, tockenBegin_index, token, 0, token.Length, true) == 0)
                                    {
                                        int startAt = tockenBegin_index + token.Length;
                                        VarProcessor(input, startAt, tockenEnd_index - startAt, ref outputstr);
                                    }
                                    else
                                    {
                                        token = CmdOutToken;
                                        if (String.Compare(input, tockenBegin_index, token, 0, token.Length, true) == 0)
                                        {
                                            int startAt = tockenBegin_index + token.Length;
                                            CmdOutProcessor(input, startAt, tockenEnd_index - startAt, ref outputstr);
                                        }
                                        else
                                        {
                                            token = CmdRetToken;
                                            if (String.Compare(input, tockenBegin_index, token, 0, token.Length, true) == 0)
                                            {
                                                int startAt = tockenBegin_index + token.Length;
                                                CmdRetProcessor(input, startAt, tockenEnd_index - startAt, ref outputstr);
                                            }
                                            else // not supporte yet
                                            {
                                                // An unknown type keeps the whole token including
                                                // both markers, so "$$BCD:532$$" stays in the output
                                                // as written.
                                                outputstr.Append(input, index, tockenEnd_index + EndToken.Length - index);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                int endOfToken = tockenEnd_index + EndToken.Length;
                // Scanning resumes after the end marker; the loop ends when a token closes exactly
                // at the end of the input.
                index = endOfToken;
            }
            while (index < input.Length);
        }


        #region Processors
        private void EchoProcessor(string input, int index, int length, ref StringBuilder outputstr)
        {
            // Copies the argument directly, e.g. "$$ECHO:522$$" becomes "522".
            outputstr.Append(input, index, length);
        }

        private void ProcessProcessor(string input, int index, int length, ref StringBuilder outputstr)
        {
            string processName = input.Substring(index, length);

            string output = RetFalse;
            try
            {
                // Process names are matched without folder or extension, so
                // "d:\windows\explorer.exe" is looked up as "explorer".
                string name = System.IO.Path.GetFileNameWithoutExtension(processName);
                System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName(name);
                // Any running process with that name gives True; no match or a caught exception
                // leaves False.
                if (processes.Length > 0)
                {
                    output = RetTrue;
                }
            }
            catch (ArgumentException e)
            {
                PluginHelper.Logger.Error(e.ToString());
            }
            catch (InvalidOperationException e)
            {
                PluginHelper.Logger.Error(e.ToString());
            }

            outputstr.Append(output);
        }

        private void ServiceProcessor(string input, int index, int length, ref StringBuilder outputstr)
        {
            string serviceName = input.Substring(index, length);

            string output = RetFalse;
            System.ServiceProcess.ServiceController serviceController = new System.ServiceProcess.ServiceController(serviceName);
            System.ServiceProcess.ServiceController[] installedServices = System.ServiceProcess.ServiceController.GetServices();
            try
            {
                // Only the Running state yields True; a stopped, pending or unknown service gives
                // False, the last through the InvalidOperationException the status query raises.
                if (serviceController.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                {
                    output = RetTrue;
                }
            }
            catch (InvalidOperationException)
            {
            }

            outputstr.Append(output);
        }

        private void EnvVarProcessor(string input, int index, int length, ref StringBuilder outputstr)
        {
            string variableName = input.Substring(index, length);

            // Environment values are read through the plugin command "UserEnvVar <name>", and its
            // text output is substituted.
            string cmdStr = "UserEnvVar " + variableName;

            try
            {
                StringBuilder result = new StringBuilder();
                PluginHelper.PluginManager.ExecuteCommand(cmdStr, ref result);
                outputstr.Append(result.ToString());
            }
            catch (Exception e)
            {
                PluginHelper.Logger.Error(e.ToString());
                // Any failure substitutes ITEM_NOT_FOUND appended directly, whereas the registry
                // and CMDRET processors append its integer form.
                outputstr.Append(CommandReturnValue.ITEM_NOT_FOUND);
            }

        }

        private void VarProcessor(string input, int index, int length, ref StringBuilder outputstr)
        {
            string variableName = input.Substring(index, length);
            string result = VarCommand.Instance.Get(variableName);
            outputstr.Append(result);
        }


        private void CmdOutProcessor(string input, int index, int length, ref StringBuilder outputstr)
        {
            // The whole argument is run as a plugin command line and its text output is
            // substituted. Only CommandNotFoundException is handled here; other exceptions from
            // the command propagate out of Parse.
            string cmdStr = input.Substring(index, length);

            try
            {
                StringBuilder result = new StringBuilder();
                PluginHelper.PluginManager.ExecuteCommand(cmdStr, ref result);
                outputstr.Append(result.ToString());
            }
            catch (sydeTix.Bus.CommandNotFoundException e)
            {
                PluginHelper.Logger.Error(e.ToString());
                outputstr.Append(CommandReturnValue.ITEM_NOT_FOUND);
            }

        }

        private void CmdRetProcessor(string input, int index, int length, ref StringBuilder outputstr)
        {
            string cmdStr = input.Substring(index, length);
            try
            {
                StringBuilder result = new StringBuilder();
                // Substitutes the command's return code as decimal text instead of its output; a
                // missing command gives the integer form of ITEM_NOT_FOUND.
                int number = PluginHelper.PluginManager.ExecuteCommand(cmdStr, ref result);
                outputstr.Append(number.ToString());
            }
            catch (sydeTix.Bus.CommandNotFoundException e)
            {
                PluginHelper.Logger.Error(e.ToString());
                outputstr.Append(((int)CommandReturnValue.ITEM_NOT_FOUND).ToString());
            }

        }


        private void RegistryValueProcessor(string input, int index, int length, ref StringBuilder outputstr)
        {
            string regvalue = input.Substring(index, length);
            try
            {
                // The last backslash splits key path from value name:
                // "HKEY_CURRENT_USER\Software\X\Name" reads value "Name" of key
                // "HKEY_CURRENT_USER\Software\X".
                int keypathEnd = regvalue.LastIndexOfAny(RegistryPathSeperator);
                if (keypathEnd == -1)
                {
                    PluginHelper.Logger.Error("Invalid registry value path, it doesn't contain \\, str: " + regvalue);
                    outputstr.Append(((int)CommandReturnValue.ITEM_NOT_FOUND).ToString());
                    return;
                }
                string path = regvalue.Substring(0, keypathEnd);
                string value = regvalue.Substring(keypathEnd + 1);

                // Registry.GetValue returns the supplied default when the value name is absent and
                // null when the key is absent, and a null appends nothing. An invalid root key
                // throws, which is logged and substitutes ITEM_NOT_FOUND.
                object valueData = Microsoft.Win32.Registry.GetValue(path, value, ((int)CommandReturnValue.ITEM_NOT_FOUND).ToString());
                outputstr.Append(valueData);
            }
            catch (Exception e)
            {
                PluginHelper.Logger.Error(e.ToString());
                outputstr.Append(((int)CommandReturnValue.ITEM_NOT_FOUND).ToString());
            }
        }

        #endregion


    }
}
