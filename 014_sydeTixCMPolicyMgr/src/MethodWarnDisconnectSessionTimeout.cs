/*
 * Session-timeout policy that warns once and then disconnects whatever the user answers. When the
 * warning timer fires, it starts a one-shot disconnect timer of WarnBefore milliseconds and then
 * shows the OK warning box. When the disconnect timer fires, a dial-up session is ended through a
 * UI command, and any other adapter through a connection-limit disconnect event.
 */
using System;
using sydeTix.EngineDefinitions;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using System.Timers;
using sydeTix.EventDispatchAndSink;
using sydeTix.EPcmdHelper;

using sydeTix.Logger;

namespace sydeTix.CMPolicyMgr
{
    internal class MethodWarnDisconnectSessionTimeout : MethodSessionTimeout, IMethodSessionTimeout
    {
        /// <summary>
        /// Created on the first warning and reused after that; Stop disposes it along with the base
        /// warning timer.
        /// </summary>
        private ManagedTimer _disconnectTimer;
        
        public override void PerformSessionTimeout()
        {
            //Start disconnect timer with the warn-before interval
            if (null == _disconnectTimer)
            {
                _disconnectTimer = new ManagedTimer("CMPolicy Disconnect Timer", TimeSpan.FromMilliseconds(WarnBefore), DisconnectTimerCallback)
                                   {
                                       AutoReset = false
                                   };
                CCUtils.LogDebug(false, "Disconnect Timer created");
            }
            // Started before the message box so the countdown runs while the box is open.
            _disconnectTimer.Start();
            
            //**In WarnAndDisconnect case, we need to wait for the disconnect timer to expire and then disconnect the session.

            InformUserWithOKMsgBox(UserMessage);            
        }

        private void DisconnectTimerCallback(object sender, EventArgs e)
        {
            CCUtils.LogDebug(false, "Sending disconnectevent ...");
            // Dial sessions take a separate path; every other media type is disconnected by
            // dispatching an event carrying the current adapter's device id.
            if (NetworkParams.CurrentNetwork.MediaType.Equals(EnumMediaType.Dial))
            {
                string resp;
                EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.UI.OnDialSessionTimeout", out resp);
            }
            else //All adapters other than Dial.
            {
                CostControlDisconnectEvent disconnectEvent = new CostControlDisconnectEvent(EnumDisconnectReason.CONNECTION_LIMIT,
                                                                                        NetworkParams.CurrentAdapter.DeviceInfo.Id);
                MobilityEngineEventDispatcher.DispatchEvent(disconnectEvent);
            }
        }

        public override bool Stop(EnumPolicyStopReason reason)
        {
            // The base Stop disposes the warning timer first; the disconnect timer is then
            // disposed here.
            base.Stop(reason);
            
            if (null != _disconnectTimer)
            {
                _disconnectTimer.Dispose();
                _disconnectTimer = null;
                CCUtils.LogDebug(false, "Disconnect Timer stop.");
            }

            return true;
        }
    }
}
