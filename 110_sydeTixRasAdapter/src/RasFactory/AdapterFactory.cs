/*
 * Chooses a RAS DSL adapter from the running Windows version number. Major 5, and major 6 with
 * minor 0, get RasDSLAdapterXp. Any other major-6 minor gets RasDSLAdapterW7.
 */
using System;
using sydeTix.AdapterCommon;
using sydeTix.RasAdapter;
using sydeTix.Logger;
using sydeTix.NetworkStructs;

namespace sydeTix.RasAdapter.RasFactory
{
    /// <summary>
    /// Construct Adapter for the Client
    /// </summary>
    /// <remarks>
    /// Two Flavours:
    /// 1) For Win-7
    /// 2) For Win-XP, 2K and Win-Vista
    /// </remarks>
    internal class AdapterFactory : IRasAdapterFactory
    {
        public IRasAdapter CreateRasAdapter(GenericDeviceInfo deviceinfo, DSLNetwork dslNetwork)
        {
            IRasAdapter rasAdapter = null;
            OperatingSystem osInfo = Environment.OSVersion;

            // For example, version 6.1 has major 6 and minor 1, so the W7 adapter is built. A
            // major version of 7 or higher matches no case.
            switch(osInfo.Version.Major)
            {
                case 5:
                    rasAdapter = new RasDSLAdapterXp(deviceinfo, dslNetwork);
                    break;
                case 6:
                    {
                        if( Environment.OSVersion.Version.Minor == 0 ) // vista
                        {
                            rasAdapter = new RasDSLAdapterXp(deviceinfo, dslNetwork);
                        }
                        else // win 7
                        {
                            rasAdapter = new RasDSLAdapterW7(deviceinfo, dslNetwork);
                        }
                    }
                    break;
            }

            // Is null when no case matched, so callers must check before use.
            return rasAdapter;
        }
    }
}
