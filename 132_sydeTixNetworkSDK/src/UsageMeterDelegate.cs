using sydeTix.ClientDefinitions;
using System;

namespace sydeTix.NetworkSDK
{
    /// <summary>
    /// Define UsageMeterDelegate delegate:
    /// The delegate that accepts usage update notification. Delegate's strong typing ensures that
    /// the event arg is always valid.
    /// </summary>
    public delegate void UsageMeterDelegate(CUsageMeterEventArg eventArg);
}
