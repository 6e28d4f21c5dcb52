using System;

namespace sydeTix.EngineDefinitions
{
    /// <summary>
    /// Delegate method definition
    /// </summary>
    /// <param name="arg">Arguement object implementing IBaseEventArg interface</param>
    public delegate void BaseEventDelegate(IBaseEventArg arg);
}
