/*
 * Scans a list of user alerts. One method takes out the first alert that enforces disconnection,
 * returning it and removing it from the list. The other reports whether any alert is of the
 * respect method type.
 */
using System.Collections.Generic;
using sydeTix.CMPolicyMgr;
using sydeTix.EventDispatchAndSink;
using sydeTix.Constants;
using sydeTix.ConfigMgr;
namespace sydeTix.ConnectionsManager
{
    class CMPolicyHelper
    {
        public bool GetDisconnectAlert(ref List<UserAlerts> alerts, out UserAlerts userAlert)
        {
            userAlert = null;
            foreach (UserAlerts alert in alerts)
            {
                if (alert.EnforceDisconnection)
                {
                    userAlert = alert;
                    // Returning right after Remove means the foreach never resumes over the
                    // changed list, which would throw.
                    alerts.Remove(alert);
                    return true;
                }
            }
            return false;
        }

        public bool IsRespectResultPresent(List<UserAlerts> alerts)
        {
            foreach (UserAlerts alert in alerts)
            {
                if (alert.AlertType == MethodType.RespectMethod)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
