/*
 * Runs connection tests either from a menu or by name. Each test method records which test is
 * current and starts a worker thread that serves a named pipe and relays whatever lines a client
 * writes to it. It then sends a command string through EPCmdProxy.Instance.ExecuteEPCmd. Relayed
 * lines are timestamped and go to the console, a log file or both, as OutPutType selects. The
 * shared currentTest field carries the test name from the calling thread to the pipe thread, where
 * it names the log file.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using sydeTix.EPcmdHelper;

namespace lorneFen
{
    /// <summary>
    /// Output target for relayed pipe lines. The test methods pass it to the worker thread as its
    /// name string, and ThreadStartServer parses that name back, so these member names are what
    /// Enum.Parse must match.
    /// </summary>
    public enum OutPutType
    {
        CONSOLE = 0,
        FILE,
        BOTH
    };
    public class OMTests
    {
        /// <summary>
        /// Worker-thread entry. param is the OutPutType name produced by ToString in the test
        /// methods; a null param leaves the CONSOLE default.
        /// </summary>
        public void ThreadStartServer(object param)
        {
            OutPutType opType = OutPutType.CONSOLE;
            StreamWriter fileStream = null;
            
            try
            {
                if (param != null)
                {
                    // Enum.Parse is case-sensitive and throws on a name it does not know; that
                    // exception lands in the empty catch below and the thread ends without
                    // relaying anything.
                    opType = (OutPutType)Enum.Parse(
                        typeof(OutPutType), param as string);
                }
                
                if (opType == OutPutType.FILE || opType == OutPutType.BOTH)
                {
                    // The directory is CommonApplicationData plus LOGFILE_LOCATION, and the file
                    // name adds currentTest, so "CND" gives OMTestCND.log there. This StreamWriter
                    // constructor replaces any existing file of that name, and it throws if the
                    // directory is absent.
                    string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + LOGFILE_LOCATION;
                    string pathFile = String.Format("{0}\\OMTest{1}.log", path, currentTest);
                    fileStream = new StreamWriter(pathFile);
                }

                // Serves one client only. WaitForConnection blocks until something opens
                // omVerbosePipe, and the loop ends when that client closes its end, which makes
                // ReadLine return null.
                using (NamedPipeServerStream pipes = new NamedPipeServerStream("omVerbosePipe"))
                {
                    pipes.WaitForConnection();

                    using (StreamReader sr = new StreamReader(pipes))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (opType == OutPutType.FILE ||
                                opType == OutPutType.BOTH)
                            {
                                // The timestamp is the local time at which the line is relayed,
                                // not the time the client wrote it.
                                fileStream.WriteLine("{0}: {1}", DateTime.Now, line);
                            }
                            if (opType == OutPutType.CONSOLE ||
                                opType == OutPutType.BOTH)
                            {
                                Console.WriteLine("{0}: {1}", DateTime.Now, line);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                // Closing flushes the buffered log lines. It runs both after a normal end and
                // after any exception swallowed above.
                if (fileStream != null)
                {
                    fileStream.Close();
                }
            }
        }
        /// <summary>
        /// Interactive entry. It asks for an output mode and then a test, each answered "1" to "3".
        /// Any other answer, including one with extra spaces, prints a message and returns without
        /// running a test.
        /// </summary>
        public void StartTest()
        {
            Console.WriteLine("******************************************");
            Console.WriteLine("Choose your type of output");
            Console.WriteLine("Enter 1 for only console output");
            Console.WriteLine("Enter 2 for only log output");
            Console.WriteLine("Enter 3 for both log and console output");
            Console.WriteLine("******************************************");
            Console.Write("Choice:");
            string output = Console.ReadLine();
            OutPutType opType = OutPutType.CONSOLE;
            switch (output)
            {
                case "1":
                    opType = OutPutType.CONSOLE;
                    break;
                case "2":
                    opType = OutPutType.FILE;
                    break;
                case "3":
                    opType = OutPutType.BOTH;
                    break;
                default:
                    Console.WriteLine("Invalid Choice Entered. Try Again");
                    Console.WriteLine("Enter Any key to Exit");
                    // Console.Read returns only once a line is entered, so the "any key" prompt
                    // actually needs Enter.
                    Console.Read();
                    return;
            }
            
            Console.WriteLine("******************************************");
            Console.WriteLine("Choose your type of test");
            Console.WriteLine("Enter 1 for CND Test");
            Console.WriteLine("Enter 2 for AmION Test");
            Console.WriteLine("Enter 3 for Server Tests ");
            Console.WriteLine("******************************************");
            Console.Write("Choice:");
            string test = Console.ReadLine();
            switch (test)
            {
                case "1":
                    Console.Clear();
                    TestCND(opType);
                    break;
                case "2":
                    Console.Clear();
                    TestAmION(opType);
                    break;
                case "3":
                    Console.Clear();
                    TestServers(opType);
                    break;
                default:
                    Console.WriteLine("Invalid Choice Entered. Try Again");
                    Console.WriteLine("Enter Any key to Exit");
                    Console.Read();
                    return;
            }
            Console.WriteLine("");
            // Gives the pipe thread a moment to relay output before the closing prompts print; it
            // does not wait for that thread to finish.
            Thread.Sleep(500);
            if (opType == OutPutType.FILE ||
                opType == OutPutType.BOTH)
            {
                Console.WriteLine("Log File created in %ProgramData%\\NGC\\Logs folder");
            }
            Console.WriteLine("Enter Any key to Exit");
            Console.ReadKey();
        }
        /// <summary>
        /// Starts the pipe relay and then runs the CND command synchronously. The call fills
        /// response, but nothing reads it.
        /// </summary>
        public void TestCND(OutPutType opType)
        {
            string cmd = "sydeTix.ConnManager.TestCND true";
            string response = string.Empty;
            
            // This must be set before the thread starts, because ThreadStartServer reads it to
            // name the log file.
            currentTest = "CND";

            Thread thread = new Thread(new ParameterizedThreadStart(ThreadStartServer));
            // New threads are foreground by default, so the process stays alive until this relay's
            // pipe client disconnects.
            thread.Start(opType.ToString());

            EPCmdProxy.Instance.ExecuteEPCmd(cmd, out response);
        }
        
        /// <summary>
        /// Follows the same sequence as TestCND with a different command and log name,
        /// OMTestAmION.log.
        /// </summary>
        public void TestAmION(OutPutType opType)
        {
            string cmd = "sydeTix.ConnManager.TestAmIOn true";
            string response = string.Empty;
            currentTest = "AmION";
            Thread thread = new Thread(new ParameterizedThreadStart(ThreadStartServer));
            thread.Start(opType.ToString());

            EPCmdProxy.Instance.ExecuteEPCmd(cmd, out response);
        }
        
        /// <summary>
        /// Collects proxy settings from the console, joins them into one command string, then
        /// starts the relay and sends the command.
        /// </summary>
        public void TestServers(OutPutType opType)
        {
            bool useProxy = false;
            string proxyMode = string.Empty;
            string proxyUsername = string.Empty;
            string proxyPassword = string.Empty;
            string proxyDomain = string.Empty;

            Console.WriteLine("****************** SERVER TESTS *******************");
            Console.WriteLine("Use Proxy?");
            // Repeats until the answer is y or n in either case; anything else prompts again.
            while (true)
            {
                Console.Write("Choice:[Y/N]");
                string output = Console.ReadLine();
                if (output.ToLower().Equals("y"))
                {
                    useProxy = true;
                    break;
                }
                else if (output.ToLower().Equals("n"))
                {
                    useProxy = false;
                    break;
                }
                else
                {
                    Console.WriteLine("Wrong choice. Enter again");
                }
            }
            
            if (useProxy)
            {
                Console.WriteLine("Enter 1 to use Open Proxy");
                Console.WriteLine("Enter 2 to use Windows authentication");
                Console.WriteLine("Enter 3 to Provide Separate Proxy Authentication Credentials");
                while (true)
                {
                    Console.Write("Choice:");
                    string output = Console.ReadLine();
                    if (output.ToLower().Equals("1"))
                    {
                        proxyMode = "open";
                        break;
                    }
                    else if (output.ToLower().Equals("2"))
                    {
                        proxyMode = "windows";
                        break;
                    }
                    else if (output.ToLower().Equals("3"))
                    {
                        proxyMode = "account";
                        break;
                    }
                    else
                    {
                        Console.WriteLine("Wrong choice. Enter again");
                    }
                }
                // Only the account mode asks for credentials. The open and windows modes leave
                // username, password and domain empty.
                if (!string.IsNullOrEmpty(proxyMode) && proxyMode.Equals("account"))
                {
                    Console.WriteLine("****** PROXY CREDENTIALS *******");
                    Console.WriteLine("Enter Username");
                    proxyUsername = Console.ReadLine();
                    Console.WriteLine("Enter Password");
                    proxyPassword = Console.ReadLine();
                    Console.WriteLine("Enter Domain");
                    proxyDomain = Console.ReadLine();
                }
            }

            // The values are joined by single spaces with no quoting, and bool formats as True or
            // False. Choosing a proxy with mode 2 gives "sydeTix.ConnManager.TestServer True
            // windows" followed by three spaces; choosing no proxy gives "... TestServer False"
            // followed by four spaces.
            string cmd = string.Format("sydeTix.ConnManager.TestServer {0} {1} {2} {3} {4}", useProxy, proxyMode, proxyUsername, proxyPassword, proxyDomain);
            string response = string.Empty;
            currentTest = "Servers";
            Thread thread = new Thread(new ParameterizedThreadStart(ThreadStartServer));
            thread.Start(opType.ToString());

            EPCmdProxy.Instance.ExecuteEPCmd(cmd, out response);
        }
        /// <summary>
        /// Written by the test methods on the calling thread and read by ThreadStartServer on the
        /// worker thread when it builds the log file name.
        /// </summary>
        string currentTest = string.Empty;
        /// <summary>
        /// Appended to the CommonApplicationData folder path; its leading backslash supplies the
        /// path separator.
        /// </summary>
        const string LOGFILE_LOCATION = @"\NGC\Logs";
    }
}
