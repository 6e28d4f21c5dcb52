/*
 * Keeps per-network logon state in an XML file, LogonState.xml, under the common application data
 * folder. The dictionary is turned into a list of key and value entries for XmlSerializer and
 * turned back on reading. Update reads the whole file, replaces one entry and writes the whole
 * file back. Read and write errors are logged and not rethrown, so Retrieve returns an empty
 * dictionary when the file is missing or cannot be read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using sydeTix.Constants;
using sydeTix.Logger;
using sydeTix.galroLor;
using Microsoft.Win32;

namespace sydeTix.ConnectionsManager
{
	public class LogonStateEntry
	{
		public AuthenticationMethod AuthMethod;
		public string NetworkName;
		public string LogonState;
		public DateTime TimeStamp;

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to rebuild entries.
		/// </summary>
		public LogonStateEntry()
		{ }

		public LogonStateEntry(AuthenticationMethod authMethod, string networkName, string logonState)
		{
			AuthMethod = authMethod;
			NetworkName = networkName;
			LogonState = logonState;
			// Local time at creation; entries rebuilt by XmlSerializer take the value stored in
			// the file instead.
			TimeStamp = DateTime.Now;
		}
	}


	/// <summary>
	/// It is not possible to serialize a Dictionary.
	/// So, we define one.
	/// </summary>
	public class LogonStateDict : Dictionary<string, LogonStateEntry>
	{ }

	/// <summary>
	/// Store logon state dictionary in an xml file.
	/// </summary>
	public class LogonStateStore
	{
		public static LogonStateStore Instance
		{
			get
			{
				return _instance;
			}
		}

		private readonly IAppLog _log = new AppLog("", true);

		private LogonStateStore()
		{
			var commonAppDataFolder = galroLor.CurrentUserUtils.GetCommonUserAppDataPath();
			// The file path is fixed when the single instance is built.
			_fileName = Path.Combine(commonAppDataFolder, "LogonState.xml");
		}

		public void Store(LogonStateDict dict)
		{
			LogonStateList list = DictToList(dict);

			try
			{
				var serializer = new XmlSerializer(typeof(LogonStateList));
				TextWriter writer = new StreamWriter(_fileName);
				serializer.Serialize(writer, list);
				writer.Close();
			}
			catch (Exception e)
			{
				_log.Error(e);
			}
		}

		public LogonStateDict Retrieve()
		{
			LogonStateList list = null;

			if (File.Exists(_fileName))
			{
				try
				{
					TextReader reader = new StreamReader(_fileName);
					var serializer = new XmlSerializer(typeof(LogonStateList));

					// Use the Deserialize method to restore the object's state.
					list = (LogonStateList)serializer.Deserialize(reader);
					reader.Close();
				}
				catch (Exception e)
				{
					_log.Error(e);
				}
			}
			// A missing file or a failed read both end up here as an empty store.
			if (list == null)
			{
				list = new LogonStateList();
			}
			return ListToDict(list);
		}

		public void Update(string networkId, LogonStateEntry entry)
		{
			// A networkId already present is overwritten, and a new one is added.
			LogonStateDict dict = Retrieve();
			dict[networkId] = entry;
			Store(dict);
		}

		private LogonStateList DictToList(LogonStateDict dict)
		{
			var list = new LogonStateList();
			foreach (var kvp in dict)
			{
				list.Add(new LogonStateListEntry(kvp.Key, kvp.Value));
			}
			return list;
		}

		private LogonStateDict ListToDict(LogonStateList list)
		{
			var dict = new LogonStateDict();
			foreach (var entry in list)
			{
				// If the file holds the same key twice, the later entry wins.
				dict[entry.Key] = entry.Value;
			}
			return dict;
		}

		private readonly string _fileName;
		/// <summary>
		/// Created during type initialization, so the file path is computed once for the process.
		/// </summary>
		private static LogonStateStore _instance = new LogonStateStore();
	}

	public class LogonStateListEntry
	{
		public string Key;
		public LogonStateEntry Value;

		public LogonStateListEntry()
		{ }

		public LogonStateListEntry(string key, LogonStateEntry value)
		{
			Key = key;
			Value = value;
		}
	}

	/// <summary>
	/// In contrast to Dictionary, List supports serialization.
	/// </summary>
	public class LogonStateList : List<LogonStateListEntry>
	{ }
}
