/*
 * Runs one command by passing its text to EPCmd.ExecuteCommand and turning the reply into the
 * process exit code. The command text comes from one of two places. When the only argument is /c,
 * it is a single console line. Otherwise it comes from the raw command line, where leading
 * switches are consumed and the remaining words are joined with spaces. Text that contains one
 * blocked command name is refused before anything is sent. When the reply code is -3810, the reply
 * text is read as a process id, and the exit code of that process is returned instead.
 */
using System;
using System.Text;
using sydeTix.Bus;
using sydeTix.galroLor;
using System.Diagnostics;
using System.Reflection;

namespace EPCmd
{
    class Program
    {
        /// <summary>
        /// Help is shown for no arguments or for a lone /h or /?, and Main returns 0 right after
        /// it.
        /// </summary>
        static void PrintHelp()
        {

            Console.WriteLine("EPCmd v1.0");
            Console.WriteLine("Copyright (c) 2009 by sydeTix Corp., all rights reserved. ");
            Console.WriteLine("\nUsage: ");
            
            Console.WriteLine("epcmd [/h | /? | /stdin | /t <time to wait>] [command name] [command parameters]");
            Console.WriteLine("/c                   enter epcmd in console stdin.");
            Console.WriteLine("/t <time to wait>    specify the maximum wait time of command execution in millisecond.");
            Console.WriteLine("\nTo list commands available:   EPCMD System.ListAllCommands."); 
        }
        static int Main(string[] args_original)
        {
            
            if (args_original.Length == 0)
            {
                PrintHelp();
                return 0;
            }

            if (args_original.Length == 1)
            {
                if (args_original[0] == "/h" ||
                    args_original[0] == "/?")
                {
                    PrintHelp();
                    return 0;
                }
            }

            // The timeout starts at 120000 ms unless a /t switch overrides it. The same value
            // limits both the pipe call and the wait on a launched process.
            int timeout = EPCmd.CommandPipeDefaultTimeout;
            string[] args;
            StringBuilder sb = new StringBuilder();
            // Interactive mode reads one line and parses no switches, so the default timeout
            // always applies in this branch.
            if (args_original.Length == 1 && args_original[0] == "/c")
            {
                Console.WriteLine("Please enter epcmd: ");
                sb.Append( Console.ReadLine());
            }
            else
            {
                try
                {
                    // The raw Environment.CommandLine is parsed again instead of using
                    // args_original, so the first element of the result is the program path.
                    args = CommandLineParser.ParseToArray(Environment.CommandLine, true);
                }
                catch (Exception ex)
                {
                    
                    Console.WriteLine(ex.ToString());
                    Console.WriteLine("Failed to parse command line: " + Environment.CommandLine);
                    return -1;
                }
                // Scanning starts past the program path and stops at the first element that does
                // not start with a slash. For example, epcmd /t 2000 Foo a b gives a timeout of
                // 2000 and the command text Foo a b.
                int count = 1;
                for (; count < args.Length && args[count].StartsWith("/"); count++)
                {
                    switch (args[count])
                    {
                        case "/t":
                            count++;
                            if (count >= args.Length)
                            {
                                Console.WriteLine("ERROR: time value was not found. Example: epcmd /t 2000 command_to_execute");
                                return -1;
                            }
                            // A non-numeric value makes int.Parse throw, and no handler in Main
                            // catches that exception.
                            timeout = int.Parse(args[count]);
                            break;
                        default:
                            Console.WriteLine("ERROR: unknown switch: " + args[count]);
                            return -1;
                    }
                }

                // This is reached when only switches were given, such as epcmd /t 2000.
                if (count >= args.Length)
                {
                    Console.WriteLine("ERROR: command name was not found.");
                    return -1;
                }

                sb = new StringBuilder(args[count]);

                for (int i = count + 1; i < args.Length; i++)
                {
                    sb.Append(' ');
                    sb.Append(args[i]);
                }
            }
            
            //the launchappsysmode events action is disabled from the command line
            if (sb.Length > 0) 
            {
                string cmdname = sb.ToString();
                // The match ignores case and looks for a substring anywhere in the joined text, so
                // the name is refused even when it appears among the arguments.
                if (cmdname.ToLowerInvariant().Contains("sydetix.eventsaction.launchappsysmode"))
                {
                    Console.WriteLine("This command is disabled");
                    return -1;
                }
            }

            EPCmd cmdClient = new EPCmd();
            
            try
            {
                StringBuilder o_result = new StringBuilder();
                int ret = cmdClient.ExecuteCommand(sb.ToString(), ref o_result, timeout);
                Console.Write(o_result.ToString());
                // This reply code is handled as a launched process whose id is the reply body.
                // Instead of returning the code, Main waits for that process and returns its exit
                // code.
                if (ret == -3810)
                {
                    try
                    {
                        string pidstr = o_result.ToString().Trim();
                        int pid = int.Parse(pidstr);
                        Process p = Process.GetProcessById(pid);
                        // Opening the handle now keeps it, so the exit code can be read after exit.
                        IntPtr handle = p.Handle;
                        int returncode = 0;
                        //block until the launched process exits
                        if (!p.WaitForExit(timeout))
                        {
                            Console.WriteLine("ERROR: the launched process did not exit within the time limit.");
                            // -3800 is returned both when the wait times out and when the id
                            // cannot be parsed or the process cannot be opened.
                            return -3800;
                        }
                        returncode = p.ExitCode;
                        return returncode;
                    }
                    catch (Exception ex)
                    {
                        
                        Console.WriteLine(ex.ToString());
                        return -3800;
                    }
                }
                return ret;
            }
            catch (TargetInvocationException ex)
            {

                // ExecuteCommand throws this type when the pipe call fails. Exceptions of other
                // types are not caught here and leave Main unhandled.
                Console.WriteLine(ex.ToString());
                Console.WriteLine("Submit command failed, it might be caused by: \r\n\r\n1. The command name was not found. To list all available commands, run epcmd.exe ListAllCommands\r\n2. iPlatformService.exe is not running. Restart the service or reboot computer then try again\r\n");
                return -1;
            }

        }
    }
}
