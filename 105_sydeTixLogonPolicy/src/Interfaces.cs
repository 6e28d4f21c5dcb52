/*
 * Declares the contracts for a logon policy component: a config loader that exposes policy data
 * for password-expiry notices, logon scripts and group policy updates, a runner that carries out
 * each of these sections, and helpers for directory queries, media checks, logging and script
 * execution. ScriptEngine implements IScriptEngine, and VBScript implements IRunScript.
 */
using System.Collections;

using sydeTix.Logger;

namespace sydeTix.LogonPolicy
{
	public interface ILogonPolicyConfig
	{
        bool LoadConfiguration();
        ILogonPolicyData ConfigurationData { get; }
	}

    public interface ILogonPolicyData
    {
        PasswordExpiration PasswordExpiration { get; set; }
        LogonScriptData LogonScriptData { get; set; }
        GPUpdate GPUpdate { get; set; }
        int ProfileID { get; set; }
    }

    public interface ILogonPolicy
    {
        bool Initialize();
        /// <summary>
        /// Both password-expiry and logon-script steps take the directory helper as a parameter
        /// instead of holding it, so the caller decides which IADHelper instance they query.
        /// </summary>
        void ExecutePasswordExpire(IADHelper adHelper);
        void ExecuteLogonScript(IADHelper adHelper);
        void ExecuteGroupPolicy();
    }

	public interface IPasswordExpiration
	{
		bool Enabled { get; set; }
		uint NotifyDays { get; set; }
		string NotifyMessage { get; set; }
	}

	public interface ILogonScriptData
	{
		bool Enabled { get; set; }
		ArrayList PreferredMediaList { get; set;	}
		string ScriptType { get; set;	}
		string AlternatePath { get; set;	}
	}
	
	public interface IGPUpdate
	{
		bool Enabled { get; set; }
        ArrayList PreferredMediaList { get; set; }
	}
	
	public interface ILogonScript
	{
		bool Execute();
	}
	
	public interface IConnectedMedia
	{
		bool IsMediaConnected(string media);
		string GetConnectedMedia();
	}
	
	public interface IGroupPolicy
	{
		void Execute();
	}
	
	public interface IPasswordExp
	{
        /// <summary>
        /// The bool reports whether the lookup worked, and the day count comes back through the out
        /// parameter.
        /// </summary>
        bool GetPasswordRemainingDays(out int daysRemaining);
	}

    public interface IADHelper
	{
		bool IsDomainAvailable { get; }
        string CurrentDomainName { get; }
        long IsPasswordExpires { get; }
        bool IsUserExists { get; }
        long UserLastPasswordChange { get; }
        long DomainPasswordAge { get; }
        string UserScriptName { get; }

        ArrayList EnumeratePolicyLinks();
        /// <summary>
        /// The GPO's name and flag are written back into the caller's ref strings.
        /// </summary>
        void GetGPOAttrib(string gpoPath, ref string name, ref string flag);
	}
    
    public interface IScriptEngine
    {
        /// <summary>
        /// ScriptEngine casts each list item to ScriptInfo and reads its Path and Name.
        /// </summary>
        bool Execute(ArrayList list);
        bool Execute(string filename);
    }
		
	public interface IRunScript
	{
        bool Execute(string filename);
        bool Execute(ScriptInfo script);
    }

	public interface IPolicyScript
	{
		ArrayList GetScriptList();
	}

	public interface IPolicyLog
	{
		AppLog LogObject { get;	}
		void Initialize();
		void UnInitialize();
	}
}
