using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

using sydeTix.Logger;

namespace sydeTix.LogonPolicy
{
    /// <summary>
    /// run batch
    /// </summary>
    class BatchScript : RunScriptHelper, IRunScript
    {
        private IAppLog _log;

        /// <summary>
        /// Initializes a new instance of the <see cref="BatchScript"/> class.
        /// </summary>
        /// <param name="log">The log.</param>
        public BatchScript(IAppLog log):base(log)
        {
            _log = log;
        }
                
        /// <summary>
        /// Executes the script
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns></returns>
        public bool Execute(string filename)
        {
            try
            {
                Process cmdProc = new Process();
                //Modified for Logon Script
                filename = filename.Insert(0, "\"");
                filename = filename.Insert(filename.Length, "\"");
                cmdProc.StartInfo.FileName = filename;           
                                               
                //Get startup information for the process
                SetStartupInfo(ref cmdProc);                

                // With UseShellExecute false, the file must be directly executable by the process
                // loader.
                if (cmdProc.Start())
                {
                    _log.Info("Launched script from : {0}", filename);
                }
                else
                {
                    _log.Info("Launching script FAILED");
                    return false;
                }               
               
                _log.Info(" *********  Script output start  *********");                                                 
                // Start the asynchronous read of the cmd output stream.  
                cmdProc.BeginOutputReadLine();
                
                //Wait for the cmd to exit
                cmdProc.WaitForExit();  
                _log.Info(" *********  Script output End  *********");               

                cmdProc.Close();
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Executes the script
        /// </summary>
        /// <returns></returns>
        public bool Execute(ScriptInfo script)
        {
            // Path is expected to end in a separator, as both script sources produce it; the two
            // parts are joined with no separator between them.
            string filepath = script.Path + script.Name;
            return Execute(filepath);
        }
    }
}
