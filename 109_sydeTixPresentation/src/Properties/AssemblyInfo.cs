using System.Runtime.CompilerServices;

// UIPluginApp.exe (154) brings its windows to the front through NativeMethods.
[assembly: InternalsVisibleTo("UIPluginApp")]
