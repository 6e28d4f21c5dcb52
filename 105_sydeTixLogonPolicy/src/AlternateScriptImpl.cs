using System.Xml.Serialization;

using sydeTix.Logger;

namespace sydeTix.LogonPolicy
{    
    /// <summary>
    /// AlternateScriptImpl
    /// </summary>
    class AlternateScriptImpl : ILogonScript
    {
        private IAppLog _log;
        private string _filePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="AlternateScriptImpl"/> class.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <param name="filePath">The script file path.</param>
        public AlternateScriptImpl(IAppLog log, string filePath)
        {
            _log = log;
            _filePath = filePath;
        }

        /// <summary>
        /// run alternate script which is configured in policy
        /// </summary>
        /// <returns></returns>
        public bool Execute()
        {
            // A new engine is created for each call; the result of the engine is not checked, so
            // this method always returns true.
            IScriptEngine scriptEngine = new ScriptEngine(_log);
            scriptEngine.Execute(_filePath);
            return true;
        }
    }

        
}
