using System.Reflection;

// The library's file version: the client utility API answers its major and minor as the service's
// API version.
[assembly: AssemblyFileVersion("1.0.0.0")]
