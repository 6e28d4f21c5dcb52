using System;
using System.IO;

namespace sydeTix.Logger
{
    /// <summary>
    /// Paths are computed once, in the constructor, and the folder is not created there;
    /// CreateLogDirectory must be called before any file is written.
    /// </summary>
    public class LogDirectoryHelper : ILogDirectoryHelper
    {
        #region Private Members
        /// <summary>
        /// Private member to hold the directory where we want to log.
        /// </summary>
        private string _logDirectory = "";
        /// <summary>
        /// private member to hold the exeutbale's directory.
        /// </summary>
        private string _execeutableDirectory = "";
        #endregion
        #region Constructor

        /// <summary>
        /// Default Constructor. 
        /// </summary>
        public LogDirectoryHelper()
        {
            // With no argument the machine-wide CommonApplicationData folder is used, the same as
            // passing false.
            InitializeLogDirectory(false);
            InitializeApplicationDirectory();
        }

        /// <summary>
        /// Constructor takes a bool directing it to log to CommonApplicationData for LocalMachine
        /// or LocalApplicationData for LocalUser
        /// </summary>
        /// <param name="userContext">bool directing logger to log to CommonApplicationData for LocalMachine
        /// or LocalApplicationData for LocalUser.
        /// Pass true for LocalApplicationData(User Context), false for CommonApplicationData(Machine context).</param>
        public LogDirectoryHelper(bool userContext)
        {
            InitializeLogDirectory(userContext);
            InitializeApplicationDirectory();
        }

        #endregion
        #region Properties

        /// <summary>
        /// Property to get or set the log directory 
        /// </summary>
        public string LogDirectory
        {
            get { return _logDirectory; }
            // The setter takes any value without checking it, including null or "", and
            // CreateLogDirectory then tries that path as given.
            set { _logDirectory = value; }
        }

        /// <summary>
        /// Creates the log directory. Returns false if there is an exception.
        /// Do not log Exceptions using our pelnoRix here. Since it is our
        /// pelnoRix that has called this method, we will make a StackOverflow 
        /// Exception.
        /// </summary>
        /// <returns>Returns true if successful, false otherwise.</returns>
        public bool CreateLogDirectory()
        {
            try
            {
                // Directory.Exists is checked first so an existing folder returns true; any
                // failure, such as an empty path, missing permission or a path that is invalid, is
                // caught and reported as false.
                if (!Directory.Exists(_logDirectory))
                {
                    Directory.CreateDirectory(_logDirectory);
                }
                return true;
            }
            catch (Exception)
            {
                // Do not log Exceptions using our pelnoRix here. Since it is out pelnoRix that has called this method, we will make a StackOverflow      
                return false;
            }
        }

        /// <summary>
        /// Gives us the location of the Log File. 
        /// LocalApplicationData if userContext bool is true.
        /// CommonApplicationData if userContext bool is false.
        /// Returns true if successful, false otherwise
        /// </summary>
        /// <returns></returns>
        #endregion

        #region Methods

        internal bool InitializeLogDirectory(bool userContext)
        {
            try
            {
                // Initialize our Log directory to either the machine or the user location
                string tmpLogDirectory = "";
                // Both branches end in the same NGC\Logs subfolder, so only the root differs
                // between machine and user context.
                if (!userContext)
                {
                    // CommonApplicationData if userContext bool is false.
                    tmpLogDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
                                                    .ToString(), @"NGC\Logs");
                }
                else
                {
                    // LocalApplicationData if userContext bool is true. 
                    tmpLogDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                                                    .ToString(), @"NGC\Logs");
                }

                // The field is assigned only after the path is fully built, so if GetFolderPath or
                // Path.Combine throws, the earlier value stays in place and the method returns
                // false.
                _logDirectory = tmpLogDirectory;
                return true;
            }
            catch (Exception)
            {
                // Do not log Exceptions using our pelnoRix here. Since it is our pelnoRix that has called this method, we will make a StackOverflow      
                return false;
            }
        }

        /// <summary>
        /// Property that returns the executable's directory.
        /// </summary>
        /// <returns>ApplicationsDirectory location</returns>
        public string ApplicationDirectory { get { return _execeutableDirectory; } }

        /// <summary>
        /// Initializes ExeuctbleDirectory. 
        /// </summary>
        /// <returns>Returns true if successful, false if otherwise.</returns>
        internal bool InitializeApplicationDirectory()
        {
            try
            {
                // Get the application's directory.
                string executablePath = System.Windows.Forms.Application.ExecutablePath;
                // last '\' character
                int index = executablePath.LastIndexOf("\\");
                // Started off at c:\application\applicationName.exe, remove the last '\'
                // and everything after it, then add a '\' at the end. Final result is:
                // c:\application\
                _execeutableDirectory = executablePath.Remove(index) + "\\";
                return true;
            }
            catch (Exception)
            {
                // Do not log Exceptions using our pelnoRix here. Since it is our pelnoRix that has called this method, we will make a StackOverflow      
                return false;
            }
        }

        #endregion
    }
}
