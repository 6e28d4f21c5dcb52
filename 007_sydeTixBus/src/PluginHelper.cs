/*
 * Static entry points for plugin code that forward to the running bus: its plugin manager, logger
 * and application path, plus working-set trimming and launching a process under the current user.
 */
using System;
using sydeTix.Bus.Config;
using System.IO.Pipes;



namespace sydeTix.Bus
{
    public class PluginHelper
    {
       public static void SayHello()
       {
           Console.WriteLine("Helper works now.");
       }


       public static IPluginManagerForHelper PluginManager
       {
           // Resolved from the bus singleton on every access, so it reflects whichever engine the
           // bus currently holds.
           get { return Bus.Instance.Engine.PluginManager; }

       }

       public static BusLogger Logger
       {
           get { return BusLogger.Instance; }
       }
       public static string DataDirectory
       {
           get { return Bus.Instance.AppPath; }
       }

       public static void TrimWorkingSet()
       {
           OSUtil.TrimWorkingSet();
       }

       public static void CreateProcessAsCurrentUser(string CommandLine, string currentDirectory, bool bElevate, int wait, out int pid, out bool exited, out int exitcode)
       {
           LaunchInDiffSess.CreateProcessAsCurrentUser(CommandLine, currentDirectory, bElevate, wait, out pid, out exited, out exitcode);
       }
    }
   
}
