using System;
using System.Xml.Serialization;

namespace sydeTix.Bus.Config
{
    /// <summary>
    /// The bus a plug-in command or service runs in: the user bus (IPEFPCPIPE) or the system bus
    /// (IPEFSYSPCPIPE, iPlatformHost.exe /system).
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public enum PluginCommandContext
    {
        User,
        System,
    }

    /// <summary>
    /// What the bus does with a plug-in whose folder fails the FilePack signature check: load it
    /// anyway (with a warning in the log) or leave it out.
    /// </summary>
    [Serializable]
    [XmlType(AnonymousType = true)]
    public enum BusConfigSecurityUnsignedPluginAction
    {
        Allow,
        Deny,
    }
}
