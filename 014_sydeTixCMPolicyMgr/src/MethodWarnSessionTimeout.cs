/*
 * Session-timeout policy that asks for confirmation when the warning timer fires. An OK answer, or
 * the box timing out, restarts the warning timer and the session continues. Any other answer ends
 * the session at once, through a UI command for dial-up connections or a connection-limit
 * disconnect event for other adapters.
 */
using System;
using sydeTix.EngineDefinitions;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using System.Timers;
using sydeTix.EventDispatchAndSink;
using sydeTix.EPcmdHelper;

namespace sydeTix.CMPolicyMgr
{
    internal class MethodWarnSessionTimeout : MethodSessionTimeout, IMethodSessionTimeout
    {
        public override void PerformSessionTimeout()
        {
            String strMessage = UserMessage;

            UserAnswer resp = InformUserWithOKMsgBox(strMessage);

            //Based on user response we either disconnect or extend the Timeout value
            if (resp == UserAnswer.Yes)
            {
                // Reset the warning timer to interpret user's response of Yes as extending the Timeout.
                CCUtils.LogDebug(false, "User wants to extend the current session, resetting the session warning.");
                ResetWarnTimer();
            }
            else //This includes 'No'
            {
                CCUtils.LogDebug(false, "No response for the session warning from user. Disconnecting the session");
                if (NetworkParams.CurrentNetwork.MediaType.Equals(EnumMediaType.Dial))
                {
                    string cmdOutput;
                    EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.UI.OnDialSessionTimeout", out cmdOutput);
                }
                else //All adapters other than Dial.
                {
                    CostControlDisconnectEvent disconnectEvent = new CostControlDisconnectEvent(EnumDisconnectReason.CONNECTION_LIMIT,
                                                                                            NetworkParams.CurrentAdapter.DeviceInfo.Id);
                    MobilityEngineEventDispatcher.DispatchEvent(disconnectEvent);
                }
            }
        }

        private void ResetWarnTimer()
        {
            // If Stop has already disposed the timer, there is nothing to restart and the session
            // is not extended.
            if (null != _warnTimer)
            {
                _warnTimer.Restart();
            }
        }

    }
}
