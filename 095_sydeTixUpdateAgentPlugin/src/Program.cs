
/*
 * The static constructor registers assembly resolution from a Common folder one level above the
 * executable before Main runs. Main then handles "/bootstrap" and creates the agent service.
 */
namespace sydeTix.UpdateAgent.Plugin
{
    class Program
    {
        static Program()
        {
            AssemblyLoader.Init("..\\Common");
        }

        static void Main(string[] args)
        {
            if (args.Length > 0 && args[0] == "/bootstrap")
                Bootstrap();

            UpdateAgentService agentService = new UpdateAgentService();
        }

        #region PSEXEC ENTRY METHODS

        private static void Bootstrap()
        {
        }
        #endregion
	}
}
