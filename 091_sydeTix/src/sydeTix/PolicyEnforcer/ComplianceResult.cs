using System;
using sydeTix.EPcmdHelper;
using sydeTix.Logger;
using sydeTix.PolicyEnforcer.Config;

namespace sydeTix.PolicyEnforcer
{
    #region Compliance Result
    /// <summary>
    /// Result object for compliance checking; can be a pass, fail, pending
    /// </summary>
    public class ComplianceResult
    {
        public ComplianceStatus ComplianceStatus { get; set; }
        public string Reason { get; set; }
        public string Message { get; set; }

        /// <summary>
        /// A new result is Pending, with empty strings rather than null for Reason and Message.
        /// </summary>
        public ComplianceResult()
        {
            ComplianceStatus = ComplianceStatus.Pending;
            Reason = String.Empty;
            Message = String.Empty;
        }
    }
    #endregion
}
