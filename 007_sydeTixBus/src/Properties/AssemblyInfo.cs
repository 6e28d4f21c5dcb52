using System.Runtime.CompilerServices;

// sydeTix.System.exe (128's Main) calls AssemblyLoader and the PowerString classes; the tests
// drive BusEngine and PluginManager.
[assembly: InternalsVisibleTo("sydeTix.System")]
[assembly: InternalsVisibleTo("tests")]
// PolicyEnforcer.exe (091's firewall test) and ConflictMonitoring.exe (018) use AssemblyLoader and
// 091's WindowsFirewall.
[assembly: InternalsVisibleTo("PolicyEnforcer")]
[assembly: InternalsVisibleTo("ConflictMonitoring")]
// WPFWarmup.exe (040) and UIPluginApp.exe (154) use AssemblyLoader.
[assembly: InternalsVisibleTo("WPFWarmup")]
[assembly: InternalsVisibleTo("UIPluginApp")]
