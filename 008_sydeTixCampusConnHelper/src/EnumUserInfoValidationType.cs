using System.Security.Cryptography;

using sydeTixLogger;

using sydeTix.Constants;
using sydeTix.OCRConfigMgr;
using sydeTix.Common.Helpers;
using sydeTix.Common.SchemaGenerator;
using sydeTix.Common.SchemaGenerator.DataSchema;
using sydeTix.Common.SchemaGenerator.PolicySchema;
using sydeTix.Common.SchemaGenerator.ConfigurationSchema;

//for multiuser account support.
using sydeTix.MultiUserAccount;
using sydeTix.Utils;

namespace sydeTix.CampusConnHelper
{
    /// <summary>
    ///Kinds of onscreen user info field validation.
    /// </summary>
    public enum EnumUserInfoValidationType
    {
        /// <summary>
        /// Values are fixed numbers, so stored or compared settings keep their meaning if members
        /// are reordered.
        /// </summary>
        Username = 0,
        Username_Password = 1,
        Username_Domain = 2,
        /// <summary>
        /// Checks username, password and domain together.
        /// </summary>
        All = 3
    }
}
