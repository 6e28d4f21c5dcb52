/*
 * Runs a test suite picked by enum value: builds the matching ITest, calls Initialize and then
 * PerformTest, and returns whichever result string the last call produced. Any exception is
 * caught, and its message is returned instead.
 */
using System;
using System.Xml.Serialization;
using sydeTix.galroLor;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using sydeTix.AmIOn;
using sydeTix.NetworkConnectionsProfiler;
using System.Security.Principal;

namespace sydeTix.OMTestUtilHelper
{
    public class TestUtilHelper
    {
        public static string PerformTest(TestSuite test, string testParams)
        {
            ITest lTest = null;
            // Returned unchanged when the suite matches no case, including TestSuite.NONE.
            string lresult = "Invalid Test";

            try
            {
                switch (test)
                {
                    case TestSuite.SERVERTESTS:
                        lTest = new ServerTests();
                        break;
                }

                if (lTest != null)
                {
                    // When Initialize fails, lresult holds its error text, such as the
                    // missing-username message, and PerformTest is not called.
                    if (lTest.Initialize(testParams, false, out lresult))
                    {
                        lTest.PerformTest(out lresult);
                    }
                }

            }
            catch (System.Exception e)
            {
                lresult = e.Message;
            }

            return lresult;
        }
    }
}
