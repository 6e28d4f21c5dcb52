/*
 * Holds shared constants and enums for the logon policy code. Among them, the
 * password-never-expires bit and the GPO status and flag enums are used to decode values read from
 * Active Directory.
 */
namespace sydeTix.LogonPolicy
{
	public static class Consts
	{
		public const string LOGFILE_NAME = "LogonPolicy.log";
		/// <summary>
		/// Bit mask tested against userAccountControl: a nonzero AND result means the password
		/// never expires, e.g. 0x10200 &amp; 0x10000 = 0x10000.
		/// </summary>
		public const int UF_DONT_EXPIRE_PASSWD = 0x10000;
		public const int ERROR_FILE_NOT_FOUND = 2;
		public const int ERROR_ACCESS_DENIED = 5;

		public const string PWD_AGE = "maxPwdAge";
		public const string PWD_LAST_CHANGE = "pwdLastSet";
		public const string USER_ACCT_CONTROL = "userAccountControl";
		public const string SCRIPTPATH = "scriptPath";
		public const string ADSPATH = "AdsPath";
		public const string GPLINK = "gpLink";
		public const string GPOPTION = "gpOptions";
		public const string DISPLAY = "displayName";
		public const string FLAGS = "flags";
		public const int MINUTE = 60000;

		public const string LDAP_PATH = "LDAP://";
		public const string WARNING_MESSAGE_TITLE = "Domain Password Expiration Notice";
		public const string WARNING_MESSAGE = "Your password is going to expire in {0} days";

		public const string ActiveProfileKeyName = "Active";
		public const string ProfilePathKeyName = "Path";
		public const string LOGON_POLICY_CONFIG_FILENAME = "LogonPolicy.xml";
        
		public enum PolicyType
		{
			LogonScript,
			GroupPolicy
		}
		
		/// <summary>
		/// Values of a GPO's flags attribute. Only GpoEnabled (0) passes the enabled-GPO filter,
		/// and 0 is also the fallback when the attribute cannot be read.
		/// </summary>
		public enum GPOFlag
		{
			GpoEnabled = 0,
			GpoUserDisabled,
			GpoComputerDisabled,
			GpoAllDisabled
		}

        /// <summary>
        /// Parsed from the single digit after the semicolon in a gpLink entry. Normally links with
        /// 0 or 2 are kept; under blocked inheritance only GpoEnabled_enforced (2) is kept.
        /// </summary>
        public enum GPOStatus
		{
			GpoEnabled = 0,
            GpoDisabled,
            GpoEnabled_enforced,
            GpoDisabled_enforced
		}

		
		public enum ScriptExtn
		{
			BAT = 0,
			VBS,
			CMD,
			NotSupported
		}
		
		public enum scriptType
		{
			Default = 0,
			Alternate
		}

		public const string NETLOGON = "NETLOGON";
		/// <summary>
		/// The doubled escapes yield \\USER\\Scripts\\Logon\\ at run time, the same text as the
		/// verbatim string built in DefaultPolicyScript.
		/// </summary>
		public const string LOGONPATH = "\\\\USER\\\\Scripts\\\\Logon\\\\";
		public const string SYSVOL = "\\\\sysvol";
		public const string POLICIES = "\\\\policies";
		public const string INIPATH = "\\\\USER\\\\Scripts\\\\Scripts.ini";
	}
}
