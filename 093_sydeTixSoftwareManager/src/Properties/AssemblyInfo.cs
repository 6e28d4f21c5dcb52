using System.Runtime.CompilerServices;

// The software manager's program (the patcher) runs the manager's internal classes.
[assembly: InternalsVisibleTo("sydeTix.SoftwareManager")]
