using System.Runtime.CompilerServices;

// UIPluginApp.exe (154) brings its windows to the front through NativeMethods.
[assembly: InternalsVisibleTo("UIPluginApp")]

// iMobility.exe (087) sorts its network lists with ObservableCollectionEx's sort versions.
[assembly: InternalsVisibleTo("iMobility")]
