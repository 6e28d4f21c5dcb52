using System.Security.Cryptography;


using sydeTix.Constants;
using sydeTix.OCRConfigMgr;

//for multiuser account support.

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
