/*
 * Console entry point that prints whether the Windows firewall is on, with the helper's info
 * string; the static constructor passes ..\Common to AssemblyLoader.Init before Main runs.
 */
using System;
using sydeTix.Logger;

namespace sydeTix.PolicyEnforcer
{
    public class Program
    {
        static Program ()
        {
            AssemblyLoader.Init(new[] { @"..\Common" });
        }
        static void Main(string[] args)
        {
            // For testing
            string info;
            var success = WindowsFirewall.IsWindowsFirewallOn(out info);
            Console.WriteLine(@"Windows Firewall status: " + success + @", info: " + info);
            return;
        }
        
    }
}
