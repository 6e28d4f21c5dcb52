/*
 * Entry point that picks a test from the first command-line argument or falls back to the
 * interactive menu in OMTests.StartTest.
 */
using System;
using System.Linq;

namespace lorneFen
{
    class Program
    {
        static void Main(string[] args)
        {
            // Only args[0] is used and any further arguments are ignored. Named tests run with
            // console output only, while no argument or an unrecognized one goes to StartTest,
            // which asks for the output mode.
            int argCount = args.Count();
            if ( argCount > 0)
            {
                string cmd = args[0];
                cmd = cmd.Trim();
                  
                Console.WriteLine("Executing command {0}", cmd);
                // Lowercasing lets "TestCND" or "TESTCND" match, while the echo above keeps the
                // original case.
                switch (cmd.ToLower())
                {                    
                    case "testcnd":
                        {
                            OMTests omTest = new OMTests();
                            omTest.TestCND(OutPutType.CONSOLE);
                        }
                        break;
                    case "testamion":
                        {
                            OMTests omTest = new OMTests();
                            omTest.TestAmION(OutPutType.CONSOLE);
                        }
                        break;
                    case "testservers":
                        {
                            OMTests omTest = new OMTests();
                            omTest.TestServers(OutPutType.CONSOLE);
                        }
                        break;
                    default:
                        {
                            OMTests omTest = new OMTests();
                            omTest.StartTest();
                        }
                        break;
                }
            }
            else
            {
                OMTests omTest = new OMTests();
                omTest.StartTest();
            }
        }
    }
}
