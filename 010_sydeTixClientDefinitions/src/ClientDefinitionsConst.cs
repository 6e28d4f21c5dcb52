using System;

namespace sydeTix.ClientDefinitions
{
    /// <summary>
    /// Constants shared by the client definition data contracts.
    /// </summary>
    public static class ClientDefinitionsConst
    {
        public const String ClientDefinitionsNamespace = "http://sydeTix.MobilityService";
    }
}
