/*
 * Event data pairing a ConnectionStatusButton with a user-click flag and a settable Handled flag.
 */
using System;

namespace iMobility.ViewModel
{
    public class ConnectionStatusEventArgs : EventArgs
    {
        public ConnectionStatusButton Button { get; set; }
        public bool IsUserClick { get; set; }
        public bool Handled { get; set; }
    }
}
