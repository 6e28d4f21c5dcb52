/*
 * Supplies the directory that holds the executing assembly as a store path, computed once at
 * construction and returned by GetStorePath. For example, an assembly at C:\App\x.dll gives
 * C:\App.
 */
using System.IO;
using System.Reflection;
using sydeTix.Logger;

namespace sydeTix.DataStoreHelpers
{
    public class FromApplicationInstalledPath : IDataStorePath
    {
        private readonly IAppLog _log;
        private string _applicationName = "";
        private string _storePath = "";

        public FromApplicationInstalledPath(string applicationName)
        {
            _log = new AppLog("", true);
            _applicationName = applicationName;
            InitPathFromAssembly();
        }

        public FromApplicationInstalledPath(string applicationName, IAppLog log)
        {
            _log = log;
            _applicationName = applicationName;
            InitPathFromAssembly();
        }

        internal void InitPathFromAssembly()
        {
            string strEngineConfigDllPath = null;
            // GetExecutingAssembly is the assembly containing this code, not the process's entry
            // executable, so the path is where this library is loaded from.
            strEngineConfigDllPath = Assembly.GetExecutingAssembly().Location;

            if (strEngineConfigDllPath != null)
            {
                _storePath = Path.GetDirectoryName(strEngineConfigDllPath);
                _log.Verbose("Assembly Path = {0}", _storePath);
            }
        }

        public string GetStorePath()
        {
            return _storePath;
        }
    }
}
