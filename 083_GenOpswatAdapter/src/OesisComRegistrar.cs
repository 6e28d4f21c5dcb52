/*
 * Asks the EP command helper whether the COM library is registered. An exit code of 0 counts as
 * registered, anything else as not, and the command output is ignored.
 */
using System;

using sydeTix.EPcmdHelper;


namespace GenOpswatAdapter
{
    public class OesisComRegistrar
    {
        public static bool IsComRegistered()
        {
            int ret = -1;
            bool result = false;
            string cmd = "sydeTix.SWUpdateAssist.IsOPSWATLibraryRegistered";
            string cmdOutput = String.Empty;
            ret = EPCmdProxy.Instance.ExecuteEPCmd(cmd, out cmdOutput);
            if (ret == 0)
            {
                result = true;
            }

            return result;
        }
    }
}
