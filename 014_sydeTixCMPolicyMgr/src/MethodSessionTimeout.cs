/*
 * Base for session-timeout policies that warn the user a set time before a session limit. On an
 * InSession event, Execute reads the user message, session timeout and warn-before values from the
 * policy parameters. It then starts a one-shot warning timer due WarnBefore milliseconds before
 * the limit. When that timer fires, the subclass's PerformSessionTimeout decides what happens.
 * Stop disposes the timer so the next Execute can create a fresh one. All durations are held in
 * whole milliseconds.
 */
using System;
using System.Collections.Generic;

using sydeTix.EngineDefinitions;
using sydeTix.ConfigMgr;
using sydeTix.Constants;
using System.Timers;
using sydeTix.EventDispatchAndSink;
using sydeTix.EPcmdHelper;

using System.Runtime.InteropServices;
using System.Windows.Forms;
using sydeTix.galroLor;
using sydeTix.Logger;

namespace sydeTix.CMPolicyMgr
{
    internal abstract class MethodSessionTimeout : AbstractMethodCostControl, IMethodSessionTimeout
    {
        private const string PARAMNAME_SESSION_TIMEOUT = "SessionTimeout";
        private const string PARAMNAME_WARN_BEFORE = "WarnBefore";

        /// <summary>
        /// Created by the first qualifying Execute and kept until Stop; subclasses may restart it.
        /// </summary>
        protected ManagedTimer _warnTimer;     
        
        protected bool IsConnected { get; set; }

        protected CCParams NetworkParams { get; set; }
        
        protected int SessionTimeout { get; set; }

        protected int WarnBefore { get; set; }

        protected string UserMessage { get; set; }

        /// <summary>
        /// InformUserWithOKMsgBox maps both an OK click and a timed-out box to Yes; any other
        /// response maps to No.
        /// </summary>
        internal enum UserAnswer : int
        {
            No,
            Yes
        };

        public override bool Execute(CCParams networkParams, ref List<UserAlerts> alerts)
        {
            bool ret = false;
            // Set to true even for events that are then ignored below.
            IsConnected = true;
            NetworkParams = networkParams;

            //Enforce policy only for connect events. 
            if (networkParams.CurrentEvent != EventType.InSession)
            {
                CCUtils.LogDebug(false, "The current event: {0} does not belong this method", networkParams.CurrentEvent);
                // Non-InSession events return true without reading parameters or touching the
                // timer.
                return true;
            }

            if (NetworkParams != null)
            {
                string networkName = null, mediaType = null;
                if (NetworkParams.CurrentNetwork != null)
                {
                    networkName = NetworkParams.CurrentNetwork.NetworkName;
                    mediaType = NetworkParams.CurrentNetwork.MediaType.ToString();
                }
                CCUtils.LogDebug(false, "Starting SessionTimeout enforcement. Network: {0} , Media: {1}", networkName, mediaType);
            }

            //Initializing parameters and starting the warning timer

            InitParams();
            // Parameters are re-read on every InSession call, but the timer is created only when
            // none exists, so later calls do not restart a running countdown.
            if (null == _warnTimer)
            {
                // Example: SessionTimeout "01:00:00" gives 3600000 ms and WarnBefore "00:05:00"
                // gives 300000 ms, so the warning is due after 3300000 ms, or 55 minutes. A
                // warn-before equal to or longer than the timeout, or a timeout that failed to
                // parse, gives zero or less, and no timer is started.
                if (WarningDueTime > 0)
                {
                    _warnTimer = new ManagedTimer("CMPolicy Warning Timer", TimeSpan.FromMilliseconds(WarningDueTime), SessionTimeoutCallback)
                                {
                                    AutoReset = false,
                                    IsEnabled = true
                                };

                    CCUtils.LogDebug(false, "SessionTimeout warning timer started.");
                }
                else
                {
                    CCUtils.LogDebug(false, "SessionTimeout is not enforced. WarningDueTime : {0} is not valid. Please check policy configuration.", WarningDueTime);
                }
            }
            // Reached only for InSession events, and returns false whether or not the timer was
            // started.
            return ret;
        }

        protected int WarningDueTime
        {
            get { return (SessionTimeout - WarnBefore); }
        }

        private void InitParams()
        {
            //User Message
            String umsgid = GetParamValue(PARAMNAME_USER_MESSAGE);
            String msg = null;
            // If the resource lookup fails, UserMessage keeps whatever it held before, which is
            // null on the first call.
            if (ConfigManager.ConfigManagerInstance.GetResourceByID(umsgid, out msg))
            {
                CCUtils.LogDebug(false, "User message : {0}", msg);
                UserMessage = msg;
            }
            else
            {
                CCUtils.LogDebug(false, "User message is not defined language resource file.");
            }


            //Session Timeout
            double timeoutInSeconds = 0;
            string timeout = GetParamValue(PARAMNAME_SESSION_TIMEOUT);
            try
            {
                // TimeSpan.Parse throws on a missing or malformed value. The catch logs the error,
                // and SessionTimeout keeps its previous value, zero at first.
                timeoutInSeconds = TimeSpan.Parse(timeout).TotalSeconds;
                // Whole seconds only: the fraction is dropped before scaling, so "00:00:01.9"
                // becomes 1000 ms.
                SessionTimeout = ((int)timeoutInSeconds) * 1000;
                CCUtils.LogDebug(false, "Session Timeout Param : {0}", timeout);
            }
            catch (Exception ex)
            {
                CCUtils.LogDebug(false, "Failed to parse Session Timeout : {0} Exception : {1}", timeout, ex.Message);
            }

            //Warn Before 
            double warnBeforeInSeconds = 0;
            string warn = GetParamValue(PARAMNAME_WARN_BEFORE);
            try
            {
                // Uses the same parsing, truncation and fallback to the previous value as the
                // session timeout.
                warnBeforeInSeconds = TimeSpan.Parse(warn).TotalSeconds;
                WarnBefore = ((int)warnBeforeInSeconds) * 1000;
                CCUtils.LogDebug(false, "WarnBefore Param : {0}", warn);
            }
            catch (Exception ex)
            {
                CCUtils.LogDebug(false, "Failed to parse Warn before value : {0} Exception : {1}", warn, ex.Message);
            }
        }
        
        /// <summary>
        /// This function is called when the warning timer expires. Attempts to get an answer from the user if she wants 
        /// to extend the Session or not. Also starts the disconnect timer.
        /// </summary>
        public void SessionTimeoutCallback(object sender, EventArgs e)
        {
            CCUtils.LogDebug(false, "Calling Perfoming Session Timeout ...");

            PerformSessionTimeout();            
        }

        public override bool Stop(EnumPolicyStopReason reason)
        {
            IsConnected = false;

            if (null != _warnTimer)
            {
                _warnTimer.Dispose();
                // Set to null so the next InSession Execute builds a new timer from freshly read
                // parameters.
                _warnTimer = null;
                CCUtils.LogDebug(false, "In Stop, Session Warning Timer stopped.");
            }
            return true;
        }

        #region Abstract Methods
        /// <summary>
        /// Runs from the warning timer's callback, once WarningDueTime has elapsed.
        /// </summary>
        public abstract void PerformSessionTimeout();
        #endregion

        //Used for displaying Warning messagebox with OK button
        protected UserAnswer InformUserWithOKMsgBox(string msg)
        {
            // The box closes by itself after WarnBefore milliseconds. A timeout answers "Timeout",
            // which is also treated as Yes.
            string resp = EPCmdProxy.Instance.UIMessageBoxNoAutoReset(msg, WinProgram.GetProductTitle(), MessageBoxButtons.OK.ToString(),
                                                        MessageBoxIcon.Information.ToString(), (uint)WarnBefore);
            resp = resp.ToUpper();
            if (string.Compare(resp, "OK", StringComparison.OrdinalIgnoreCase) == 0 || string.Compare(resp, "TIMEOUT", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return UserAnswer.Yes;
            }
            else
            {
                return UserAnswer.No;
            }
        }
    }

}
