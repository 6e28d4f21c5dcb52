using System.Runtime.CompilerServices;

// The tests write and check the ODF files through the wizard's own store and validation.
[assembly: InternalsVisibleTo("tests")]
