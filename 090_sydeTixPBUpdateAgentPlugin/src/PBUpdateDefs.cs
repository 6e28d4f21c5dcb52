/*
 * Holds the string constants the workflow shares: the global version file name and its server
 * folder, the job ID prefixes that CreateJobID extends with a counter or day stamp, and the log
 * tag.
 */
namespace sydeTix.PBUpdateAgent.Plugin
{
	public class PBUpdateDefs
	{
		public const string UpdateHandlerName = "sydeTix.PBUpdater.OnUpdateReload";
		public const string GLOBAL_FILENAME = "global.ver";
		public const string GLOBAL_FILE_RELATIVE_PATH = "ver.win";
		public const string PHONEBOOK_FILENAME = "pbook.txt";
		public const string PHONEBOOK_COMPRESSED_FILENAME = "pbook.gz";
		public const string ACTIVE_DIAL_PATH_KEY = "ActiveDialPath";
		public const string PB_SYDETIX_SERVER = "http://pb.example/version/";
		public const string GLOBAL_VER_JOB = "GlobalVer_";
		public const string PHONEBOOK_JOB = "Phonebook_";
		public const string DEFAULT_PHONEBOOK_ID = "27666";
		public const string LOG_TAG = "PBU:";
		public PBUpdateDefs()
		{}
	}
}
