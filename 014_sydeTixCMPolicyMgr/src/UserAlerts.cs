using sydeTix.ConfigMgr;

namespace sydeTix.CMPolicyMgr
{
    /// <summary>
    /// Message to be displayed to user
    /// </summary>
    public class UserAlerts
    {
        public UserAlerts()
        {
            this.AlertMessage = string.Empty;
            // The default alert is an empty message of type IgnoreResult that does not enforce
            // disconnection.
            this.AlertType = MethodType.IgnoreResult;
            this.EnforceDisconnection= false;
        }

        public UserAlerts(MethodType type, string message, bool enforceDisconnection)
        {
            this.AlertType = type;
            this.AlertMessage = message;
            this.EnforceDisconnection= enforceDisconnection;
        }

        #region public members

        /// <summary>
        /// The fields are readonly, so an alert cannot change once it is built.
        /// </summary>
        public readonly MethodType AlertType;
        public readonly string AlertMessage;
        public readonly bool EnforceDisconnection;
        #endregion
    }
}
