using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;

using sydeTix.ConfigMgr;
using sydeTix.Logger;
using sydeTix.galroLor;

using System.Xml.Serialization;
using System.Reflection;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using sydeTix.DataStoreHelpers;

using System.Security.Cryptography;
using sydeTix.Constants;
using sydeTix.EPcmdHelper;



namespace sydeTix.ClientUtilityAPI
{
	/// <summary>
	/// Builds the About page once, in the constructor: keywords, template text, output path and the
	/// one-line file reference are all fixed for the life of the object.
	/// </summary>
	internal class AboutInfo
	{
		const string TemplateFilename       =	 "engnabtdt.xml";
		const string BuiltInAboutInfoFilename = "AboutInfoTemplate.xml";

		readonly sydeTix.Logger.IAppLog _log = new sydeTix.Logger.AppLog("", true);

		readonly Dictionary<string, string> _aboutInfoKeywords;
		readonly string _brandTitle;
		readonly string _rootdir;
		readonly string _templateString;
		readonly string _outputFilename;
		readonly List<string> _outputStringList;
	
		public AboutInfo(string brand)
		{
			_brandTitle		= brand;
			_rootdir		= GetAssemblyPath() + "\\";

			// Keywords must be ready before GenerateOutputStringList runs, since it processes the
			// template with them.
			_aboutInfoKeywords = InitAboutInfoKeyWords();				// Key word/value map
			_templateString	   = InitTemplateString();					// Template (no resource substitution)
			// Output goes to the user temp folder, not the install folder, which may not be
			// writable.
			_outputFilename	   = Path.Combine(Path.GetTempPath(), TemplateFilename);		// Output template filename (with resource substitution)
			// Runs last because it reads the keywords, template string and output filename set
			// above.
			_outputStringList  = GenerateOutputStringList();			// Output with resource substitution

			_log.Info("Assembly Path = {0}", _rootdir);
		}



		public List<string> AboutInfoStringList 
		{
			get { return _outputStringList; } 
		}



		//
		//	Generate a list of strings that represent the AboutInfo XML block
		//
		private List<string> GenerateOutputStringList()
		{
			ConvertTemplateToXaml();
			List<string> outputStringList = new List<string>();

			// Callers get only a reference to the written file, not its content; the entry is
			// built even when writing the file failed.
			outputStringList.Add(string.Format("<AboutInfoFile filename=\"{0}\"></AboutInfoFile>", _outputFilename));
			_log.Info(outputStringList[0]);
			return outputStringList;
		}


		//
		//	Initialize the list of key word mappings
		//
		private Dictionary<string, string> InitAboutInfoKeyWords()
		{
			Profile profileDetails = sydeTix.ConfigMgr.ConfigManager.ConfigManagerInstance.GetProfileProperties();

			Dictionary<string, string> aboutInfoKeywords = new Dictionary<string, string>()
			{
				{ "%ProfileID%",				profileDetails != null? profileDetails.ProfileID                    : ""}, 	
				{ "%ProfileAccountID%",			profileDetails != null? profileDetails.AccountID					: ""},	
				{ "%ProfileName%",				profileDetails != null? profileDetails.Name							: ""},		
				{ "%ProfileVersion%",			profileDetails != null? profileDetails.Version						: ""},	
				{ "%ProfileStatus%",			profileDetails != null? profileDetails.Status						: ""},	
				{ "%TargetBundleName%",			profileDetails != null && profileDetails.TargetBundle != null? (_brandTitle != string.Empty ? _brandTitle : profileDetails.TargetBundle.Name)			: ""},	
				{ "%TargetBundleDescription%",	profileDetails != null && profileDetails.TargetBundle != null ? (_brandTitle != string.Empty ? _brandTitle + " Software for Windows" : profileDetails.TargetBundle.Description) : ""},			
				{ "%TargetBundleVersion%",		profileDetails != null && profileDetails.TargetBundle != null ? profileDetails.TargetBundle.Version : ""},	
				{ "%TargetBundlePlatform%",		profileDetails != null && profileDetails.TargetBundle != null ? profileDetails.TargetBundle.Platform  : ""},
				{ "%LocaleSupportLocale%",		GetSupportedLocales(profileDetails)													},	// This one's a bit complicated since it returns concatenation o' supportedlocales								
				{ "%RegisteredTM%",             "(R)"},
			};

			//Added last Updated Secion Chnges#
			string lastUpdate = sydeTix.galroLor.Updates.GetlastProfileUpdate();
			aboutInfoKeywords.Add("%LastUpdate%", lastUpdate);

			string lastDirectoryUpdate =  sydeTix.galroLor.Updates.GetlastDirectoryUpdate();
			aboutInfoKeywords.Add("%LastDirectoryUpdate%",  lastDirectoryUpdate);

			//Added Last SQM Sent Section 
			string lastSQMUpload =  sydeTix.galroLor.Updates.GetlastSQMUpload();
			aboutInfoKeywords.Add("%LastSQMUpload%",  lastSQMUpload);

			//Added Activation Email
			string ACEmail =  sydeTix.Aca.AcaMgr.Instance.GetActivationEmail();
			aboutInfoKeywords.Add("%ActivationEmail%",  ACEmail);

	

			return aboutInfoKeywords;
		}





		//
		//	Get the path to where the profile is.   (example: C:\ProgramData\...\{profile GUID} )
		//
        private string GetProfilePath()
		{
			//	Get the path to our persistent store...
			//
			string path = "";
			IDataStorePath dataStore = new FromActiveConfigPath(Consts.LocalMachine_MobilityClientConfigRegistryPath, "Active");

            //	In the not-great?? event we don't have it...
			//
			if (dataStore != null)
			{
				path = dataStore.GetStorePath();
			}
			return path;
		}



		//
		//	Get the path to where THIS executable is... (For where we find builtin IPX_UTILITY_UI directory)
		//
		private string GetAssemblyPath()
		{
			return Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
		}



		//
		//	Get the filename of the AboutInfo template XML file.
		//	(1)  normally:  C:\ProgramData\sydeTix\UnifiedClient\engnabtdt.xml -- crafted by ZTP
		//	(2)  otherwise: Program Files (x86)\sydeTix\Mobility Client\IPX_UTILITY_UI\EN\AboutInfoTemplate.xml -- builtin just in case not there...
		//
		private string GetTemplateFilename()
		{
			//	First try the normal way...
			//
			string filename = System.IO.Path.Combine(this.GetProfilePath(), TemplateFilename);			//	"engnabtdt.xml");
			// Falls back to the per-locale copy beside this assembly, e.g. <assembly
			// dir>\en\AboutInfoTemplate.xml for locale "en".
			if (File.Exists(filename) == false)
			{
				string languageCode;
				EPCmdProxy.Instance.ExecuteEPCmd("sydeTix.UI.GetUserLocale", out languageCode); // Client locale, 2 letter lower case between inside "" (eg "en", "es").
				string langpath = Path.Combine(_rootdir, languageCode);
				filename = Path.Combine(langpath, BuiltInAboutInfoFilename);
			}
			// An empty result tells InitTemplateString to use the embedded resource template.
			if (File.Exists(filename) == false)
			{
				filename = "";
			}
			_log.Info("AboutTemplate filename: {0}", filename);
			return filename;
		}



		//
		//	Initialize the template string from the XML file
		//
		private string InitTemplateString()
		{
			string templateString = null;

			string filename = GetTemplateFilename();
			if (string.IsNullOrEmpty(filename) == false)
			{
				try 
				{
					using (TextReader reader = new StreamReader(filename))
					{
						templateString = reader.ReadToEnd();
					}
				}
				catch
				{
					templateString = null;
				}
			}


			//	If not there, use builtin...
			//
			if (templateString == null) 
			{
				templateString = ClientUtilityAPIResources.AboutInfoTemplate;
			}
			return	templateString;
		}



		//
		//	Take the template string and process it, outputting it to an XAML file (with the %xxx% and {Resource} tags replaced)...
		//
		private void ConvertTemplateToXaml()
		{
			try
			{
				string sline;

				List<string> outputTemplate =	 new List<string>();
				MemoryStream aboutInfoStream = new MemoryStream();				// make into memory stream...
				byte[] streamBytes =			 Encoding.UTF8.GetBytes(_templateString);
				aboutInfoStream.Write(streamBytes, 0, streamBytes.Length);
				aboutInfoStream.Seek(0, SeekOrigin.Begin);

				// Reads line by line so each line gets its keyword and version substitutions on
				// its own; a spec split across lines is not seen.
				using (TextReader reader = new StreamReader(aboutInfoStream))
				{
					do
					{
						sline = reader.ReadLine();
						if (sline != null)
						{
							ProcessLine(ref sline);
							outputTemplate.Add(sline);
						}
					} while (sline != null);
				}



				//	Save offwith fairy dust  NOTE: Cannot write into program files because of perms!!
				//
				using (TextWriter writer = new StreamWriter(this._outputFilename))
				{
					foreach (string line in outputTemplate)
					{
						writer.WriteLine(line);										// The template is XAML...
					}
				}


				//	Add "world" perms to the file...
				//
				FileSecurity fSecurity = File.GetAccessControl(this._outputFilename);
                // Grants Everyone read access so other user processes can read the
                // file.
                fSecurity.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.Read, AccessControlType.Allow));
				File.SetAccessControl(this._outputFilename, fSecurity);
			}


			//	OCCUR?
			//
			catch ( Exception e )
			{
				_log.Error(e); 
			}
		}



		//
		//	Get the file version spec substring ("{Resource ....}")
		//
		private string GetVersionSpec(string sline)
		{
			string versionspec = null;

			int offset = 0;

			// Scans quoted substrings left to right and returns the first "{...}" inside quotes
			// whose text contains "RESOURCE" in any case; null if none.
			while (versionspec == null )
			{
				//	Find start of string in quotes...
				//
				int start = sline.IndexOf('\"', offset);
				// IndexOf returns -1 when no quote is left, which is below offset.
				if (start < offset)
				{
					break;
				}

				//	Find end of string in quotes...
				//
				int end = sline.IndexOf('\"', start + 1);
				if (end < start)
				{
					break;
				}



				//	Isolate quoted substring...
				//
				string substr = sline.Substring(start, end - start + 1);



				//	Look for '{....Resource...}' within the string...
				//
				int bra = substr.IndexOf('{', 0);		// {
				if (bra >= 0)
				{
					int ket = substr.IndexOf('}', bra);	// }
					if (ket > bra)
					{
						string segstr = substr.Substring(bra, ket - bra + 1);
						if (segstr.ToUpper().Contains("RESOURCE"))
						{
							versionspec = segstr;
							break;
						}
					}
				}
				// Skip past the closing quote so the next search starts after this pair.
				offset = end + 1;
			}
			return versionspec;
		}



		//
		//	Process a line of the template.  Substitute the %xxx% strings and any {Resource ....} specs
		//
		private void ProcessLine(ref string sline)
		{
			//	Do the normal mundane keyword simple %string% substitutions...
			//
			foreach (KeyValuePair<string, string> keyValue in _aboutInfoKeywords)
			{
				if (sline.Contains(keyValue.Key) == true)
				{
					// Values are XML-escaped because the template is XML; e.g. "A&B" becomes
					// "A&amp;B".
					string value = System.Security.SecurityElement.Escape(keyValue.Value);
					sline = sline.Replace(keyValue.Key, value);
				}
			}



			//	Get the file version spec substring ("{Resource ....}")
			//
			string versionspec = GetVersionSpec(sline);
			if (versionspec != null)
			{
				string resource = null;
				string format   = null;

				string result = versionspec;
				// Turns e.g. {Resource="x.dll" Format="%V"} into <VersionSpec Resource="x.dll"
				// Format="%V"/> so XmlDocument can parse the attributes.
				result = result.Replace("{", "<VersionSpec ");
				result = result.Replace("}", "/>");

				// parse each attribute from {VersionSpec Resource=.... Format=...}
				var xDoc = new XmlDocument();
				// No resolver, so the fragment cannot pull in external entities.
				xDoc.XmlResolver = null;
				// A spec that is not well-formed XML throws here, which is caught and logged in
				// ConvertTemplateToXaml, so no output file is written.
				xDoc.LoadXml(result);

				var resorceAttrs = xDoc.DocumentElement.Attributes;
				foreach (XmlAttribute attr in resorceAttrs)
				{
					if (attr.Name.ToLower() == "resource")
						resource = attr.Value;
					else if (attr.Name.ToLower() == "format")
						format = attr.Value;
				}

				//	Case where they're both there...
				//
				if ((resource != null) && (format != null))
				{
					bool bActuallyWorked = false;
					// Resource paths are relative to this assembly's directory.
					resource = _rootdir + resource;
					if (File.Exists(resource) == true)
					{
						try
						{
							DateTime linkerTimestamp = DateTime.Now;
							if (RetrieveExeLinkerTimestamp(resource, ref linkerTimestamp) == true)
							{
								string fileVersion, productVersion;
								GetFileVersion(resource, out productVersion, out fileVersion); 
								// %V is replaced before %FV, so "%FV" is not a %V match but a
								// later %V text inside the product version string would not be
								// re-read.
								format = format.Replace("%V", productVersion); // Product Version
								format = format.Replace("%FV", fileVersion); // File Version
								// "R" gives the RFC1123 form, e.g. "Mon, 01 Jan 2024 00:00:00
								// GMT".
								format = format.Replace("%B", linkerTimestamp.ToString("R") );
								bActuallyWorked = true;
							}
						}
						catch
						{
							;
						}
					}



					//	Substitute the formatted substring into our original line...
					//
					if (bActuallyWorked == false)
					{
						format = format.Replace("%V",  "Not Found");		// Product Version
						format = format.Replace("%FV", "Not Found");		// File Version
						format = format.Replace("%B",  "");
					}
					// Replaces every occurrence of the spec text in the line with the filled-in
					// format.
					sline = sline.Replace(versionspec, format);
				}
			}
		}


		private void RetrieveAssemblyVersionInfo(String filePath, out string assemblyVersion, out string assemblyFileVersion)
		{
			assemblyFileVersion = "";
			assemblyVersion = "";

			try
			{
				Assembly assembly = Assembly.LoadFile(filePath);

				//retrieving file version
				Object[] fileVersionAttributes = assembly.GetCustomAttributes(typeof(AssemblyFileVersionAttribute), false);

				if (fileVersionAttributes.Length > 0)
				{
					assemblyFileVersion = ((AssemblyFileVersionAttribute)fileVersionAttributes[0]).Version;
				}



				//retrieving Assembly version
				AssemblyName assemblyName = assembly.GetName();
				assemblyVersion = assemblyName.Version.ToString();
			}
			catch
			{
				;
			}
		}



		private void GetFileVersion(String filePath, out string Version, out string FileVersion)
		{
			FileVersion = "";
			Version = "";

			FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(filePath);
			FileVersion = fileVersionInfo.FileVersion;  // Win32 File Version
			Version = fileVersionInfo.ProductVersion;  // Win32 Product Version
		}



		//
		//	Retrieve the linker time-stamp.   Note this code is a bit wonky for mixed-mode native/managed DLLs because of the way managed compile/code-gen works....
		//
		private bool RetrieveExeLinkerTimestamp(string filePath, ref System.DateTime dt)
		{
			bool bSuccess = false;

			// Only the first 2048 bytes are read; the header offset found at byte 60 must lie
			// within them.
			byte[] bytes = new byte[2048];
			try
			{
				using (System.IO.Stream stream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read))
				{
					stream.Read(bytes, 0, 2048);
					bSuccess = true;
				}
			}

			//	Occur ('involvingg some kind of mixed native/dot net DLL issue?)...
			//
			catch (Exception e)
			{
				_log.Error(e);
			}



			if (bSuccess == true)
			{
				// Offset 60 holds the position of the PE signature; the COFF TimeDateStamp sits 8
				// bytes past it.
				int peOffset      = BitConverter.ToInt32(bytes, 60);
				int stampInfo     = BitConverter.ToInt32(bytes, peOffset+8);
				dt                = new System.DateTime(1970, 1, 1, 0, 0, 0);
				// The stamp is seconds since 1970-01-01, e.g. 86400 gives 1970-01-02.
				dt                = dt.AddSeconds( stampInfo);
			}
			return bSuccess;
		}


		//
		//	Get array of (/ separated) locales for the (assuming it's got them) bundle...
		//
		private string GetSupportedLocales(Profile profileDetails)
		{
			StringBuilder strBldr = new StringBuilder();
			if (profileDetails != null && profileDetails.TargetBundle != null)
			{
				List<SupportedLocale> localeList = profileDetails.TargetBundle.SupportedLocaleList;
				foreach (SupportedLocale locale in localeList)
				{
					if (strBldr.Length > 0)
					{
						// Joined as "en / es / fr"; empty when there is no profile or bundle.
						strBldr.Append(" / ");
					}
					strBldr.Append(locale.Locale);
				}
			}
			return strBldr.ToString();
		}
	}
}
