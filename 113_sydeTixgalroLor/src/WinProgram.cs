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
