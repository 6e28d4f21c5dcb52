using System.Runtime.CompilerServices;

// The update agent's test program starts the agent with the library's assembly loader.
[assembly: InternalsVisibleTo("sydeTix.UpdateAgentPlugin")]
