using System.Diagnostics;
using System.Reflection;

namespace sydeTix.galroLor
{
    /// <summary>
    /// Product name and version of the running program, from its assembly.
    /// </summary>
    public static class WinProgram
    {
        private static Assembly ProgramAssembly
        {
            get { return Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly(); }
        }

        /// <summary>
        /// The program's AssemblyProduct, else its assembly name.
        /// </summary>
        public static string GetProductTitle()
        {
            var product = (AssemblyProductAttribute)System.Attribute.GetCustomAttribute(ProgramAssembly, typeof(AssemblyProductAttribute));
            return product != null && !string.IsNullOrEmpty(product.Product) ? product.Product : ProgramAssembly.GetName().Name;
        }

        /// <summary>
        /// The product version of the program's file.
        /// </summary>
        public static string ProductVersion
        {
            get { return FileVersionInfo.GetVersionInfo(ProgramAssembly.Location).ProductVersion; }
        }

        /// <summary>
        /// The program, its version, the operating system and the runtime, as one log line.
        /// </summary>
        public static string ApplicationEnvironment
        {
            get
            {
                return string.Format("{0} {1}, {2}, {3}-bit process, CLR {4}", GetProductTitle(), ProductVersion,
                    System.Environment.OSVersion, Is64BitApp ? 64 : 32, System.Environment.Version);
            }
        }

        public static bool Is32BitApp
        {
            get { return !System.Environment.Is64BitProcess; }
        }

        public static bool Is64BitApp
        {
            get { return System.Environment.Is64BitProcess; }
        }

        public static bool Is64BitOS
        {
            get { return System.Environment.Is64BitOperatingSystem; }
        }
    }
}
