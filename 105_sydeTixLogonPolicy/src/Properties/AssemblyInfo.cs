using System.Runtime.CompilerServices;

// LogonProcessor.exe (105's Main) runs the logon policy's internal classes.
[assembly: InternalsVisibleTo("LogonProcessor")]
