using System;
using System.Runtime.InteropServices;
using NetFwTypeLib;

namespace sydeTix
{
    /// <summary>
    /// The Windows XP SP2 firewall, through its manager object (HNetCfg.FwMgr): the firewall of
    /// the current profile.
    /// </summary>
    class WinXPSP2FireWall : IDisposable
    {
        private INetFwMgr _manager;

        public WinXPSP2FireWall()
        {
            _manager = (INetFwMgr)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwMgr"));
        }

        public bool IsWindowsFirewallOn()
        {
            return _manager.LocalPolicy.CurrentProfile.FirewallEnabled;
        }

        public void Dispose()
        {
            if (_manager != null)
            {
                Marshal.ReleaseComObject(_manager);
                _manager = null;
            }
        }
    }
}
