using System.Runtime.CompilerServices;

// sydeTix.System.exe (128's Main) calls AssemblyLoader and the PowerString classes; the tests
// drive BusEngine and PluginManager.
[assembly: InternalsVisibleTo("sydeTix.System")]
[assembly: InternalsVisibleTo("tests")]
