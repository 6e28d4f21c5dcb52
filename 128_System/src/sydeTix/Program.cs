/*
 * Entry point for a test run: it sets up assembly resolution with the shared Common folder, then
 * runs the PowerString parser and evaluator self-checks.
 */
using System.Data.SqlClient;

namespace sydeTix
{
    internal class Program
    {
        private static int Main(string[] args)
        {
            AssemblyLoader.Init("..\\Common");

            TestPowerString();
            return 0;
        }

        private static void TestPowerString()
        {
            sydeTix.PowerString.Parser.Test();
            sydeTix.PowerString.Evaluator.Test();
        }
    }
}
