using System;
using System.IO;
using sydeTix.Logger;

namespace sydeTix.UIPluginApp.Util
{
    /// <summary>
    /// Creates the object a plug-in names by its assembly file (relative to this program's folder)
    /// and class, for the generic dialog.
    /// </summary>
    public class sydeTixInterop
    {
        private static readonly IAppLog _log = new AppLog("`Interop:", true);

        /// <summary>
        /// A new instance of the class, or null (logged) when the file or class cannot be loaded.
        /// </summary>
        public object LoadType(string assemblyFilename, string className)
        {
            try
            {
                string path = Path.Combine(Path.GetDirectoryName(typeof(sydeTixInterop).Assembly.Location), assemblyFilename);
                return Activator.CreateInstance(AssemblyLoader.LoadFile(path).GetType(className, true));
            }
            catch (Exception ex)
            {
                _log.Error("Cannot create '{0}' from '{1}': {2}", className, assemblyFilename, ex);
                return null;
            }
        }
    }
}
