using System;
using System.Threading;
using sydeTix.EventDispatchAndSink;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.BasicStructs;
using sydeTix.TroubleshootLogger;
namespace sydeTix.CMPolicyMgr
{
    /// <summary>
    /// This call will handle disconnection thread and disconnection event
    /// </summary>
    class EnforceDisconnection
    {
        /// <summary>
        /// Private constructor
        /// </summary>
        private EnforceDisconnection()
        {
             _log = new AppLog("`CMP: ", true);
        }

        /// <summary>
        /// Public singleton object to this class 
        /// </summary>
        public static EnforceDisconnection Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Initiates the disconnection thread for usage over limit
        /// </summary>
        /// <param name="disconnectTime"></param>
        /// <param name="deviceID"></param>
        public void InitiateDisconnect(string disconnectTime, AdapterId deviceID)
        {
            // Only one countdown can run at a time. Stop clears this flag, and InitiateDisconnect
            // keeps it set until then.
            if (_isDisconnectInitiated)
                return;

            //get the time for on which disconnection can be initiated
            if ( !string.IsNullOrEmpty(disconnectTime) &&
                 string.Compare(disconnectTime, "-1", true) != 0)
            {
                int disconnectTimeout= 0;

                //check if it is proper number
                if (int.TryParse(disconnectTime, out disconnectTimeout))
                {
                    //if no negative value then start thread
                    if (disconnectTimeout >=0)
                    {
                        // The flag is set before the thread starts, so a second call that arrives
                        // while a countdown is running returns at the check above and never starts
                        // a second timer.
                        _isDisconnectInitiated= true;
                        // This event is created fresh for each countdown and is the only way to
                        // cut the wait short, because Stop sets it and then closes it.
                        _disconnectPoll = new AutoResetEvent(false);

                        //start timer thread for the specified time
                        _hDisconnectThread= ManagedThread.CreateThread("DisconnectForUsageLimit", 
                            new ParameterizedThreadStart(DisconnectOnMaxUsage));
                        _hDisconnectThread.IsBackground= true;

                        DisconnectData data= new DisconnectData();
                        // TotalMinutes is converted to milliseconds by the worker as an int, so
                        // the largest delay that fits is about 35791 minutes. A value of 0 makes
                        // the wait time out at once and disconnects immediately.
                        data.TotalMinutes= disconnectTimeout;
                        data.DeviceID= deviceID;

                        _hDisconnectThread.Start(data);
                    }
                    else
                        _log.Info("Disconnect is not configured after usage block");
                }
            }
        }

        /// <summary>
        /// Disconnection thread which disconnect network after specified time
        /// </summary>
        /// <param name="disconnData"></param>
        private void DisconnectOnMaxUsage(object disconnData)
        {
            try
            {
                WaitHandle[] handles = new WaitHandle[] { _disconnectPoll };
                DisconnectData disconnectData = disconnData as DisconnectData;
                _log.Info("Disconnect thread initiated with timout: {0}", disconnectData.TotalMinutes);
                _tsLog.TroubleshootInfo("USAGEALERTS_DISCONNECT_DEALY",disconnectData.TotalMinutes);

                //Wait for the alloted time
                int index = WaitHandle.WaitAny(handles, disconnectData.TotalMinutes * MillisecondsPerMinute, false);

                //If timeout then disconnect the network
                if (index == WaitHandle.WaitTimeout)
                {
                    CostControlDisconnectEvent disconnEvent =
                    new CostControlDisconnectEvent(EnumDisconnectReason.DISCONNECT_ON_USAGE_ENFORCEMENT, disconnectData.DeviceID);
                    MobilityEngineEventDispatcher.DispatchEvent(disconnEvent);
                    // The event is set after dispatching, so a Stop that arrives later still finds
                    // it signalled and does not block.
                    _disconnectPoll.Set();
                    _log.Info("Event sent for disconnection");
                    _tsLog.TroubleshootInfo("USAGEALERTS_DISCONNECT");
                }
                else
                    _log.Info("Disconnect thread exited without timeout");
            }
            catch (Exception e)
            {
                _log.Error("Exception in DisconnectOnMaxUsage thread:");
                _log.Error(e);
                _tsLog.TroubleshootInfo("USAGEALERTS_ERROR", "Exception in DisconnectOnMaxUsage");
            }
        }

        /// <summary>
        /// Stop function
        /// </summary>
        /// <param name="reason"></param>
        public void Stop(EnumPolicyStopReason reason)
        {
            //if thread is not null then stop it
            if (_disconnectPoll != null)
            {
                _disconnectPoll.Set();
                _disconnectPoll.Close();
                _disconnectPoll = null;
                _log.Info("Enforce Disconnect thread stoped.");
            }
            // The flag is cleared even when no countdown was started, so the next
            // InitiateDisconnect can run.
            _isDisconnectInitiated= false;
        }

        #region private members
        //public singleton object
        static readonly EnforceDisconnection _instance = new EnforceDisconnection();
        static readonly object _lock= new object();
        AutoResetEvent _disconnectPoll;
        Thread _hDisconnectThread;

        //log handlers
        IAppLog _log;
        ITroubleShootLog _tsLog = new TroubleshootLog();

        public bool _isDisconnectInitiated;
        private const int MillisecondsPerMinute = 60 * 1000;
        #endregion
    }
}
