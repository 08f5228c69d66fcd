/*
 * Loads translated strings for the running application from XML files and remembers which language
 * the user chose. LanguageEngine.Read deserializes the list of available languages from a settings
 * file beside the assembly. It then takes the saved choice from LanguageSettings, or matches the
 * current UI culture against that list, falling back to an English default. Assigning
 * CurrentLanguage saves the choice through LanguageSettings and reloads the key/value store that
 * GetLanguageString reads. Read and write errors are caught and swallowed rather than passed to
 * callers.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Text;
using System.Collections.Generic;
using System.Reflection;


namespace RENNOTIX.LanguageEngineLib
{
	public class LanguageEngineInfo
	{
		[XmlAttribute("DisplayName")]
		public string DisplayName;

		[XmlAttribute("FileName")]
		public string FileName;

		[XmlAttribute("CultureName")]
		public string CultureName;

		[XmlAttribute("RegionName")]
		public string RegionName;

		public LanguageEngineInfo()
		{
			DisplayName = "";
			FileName = "";
			RegionName = "";
			CultureName = "";
		}

		/// <summary>
		/// Defaults the entry to culture "en" with region "*", which LanguageEngine.Read treats as
		/// matching any region of that culture.
		/// </summary>
		public LanguageEngineInfo(string strDisplayName, string strFileName)
		{
			DisplayName = strDisplayName;
			FileName = strFileName;
			RegionName = "*";
			CultureName = "en";
		}
	}

	public class LanguageResource
	{
		[XmlAttribute("ResourceKey")]
		public string ResourceKey;

		[XmlElement("ResourceValue")]
		public string ResourceValue;
	}


	public class LanguageResources
	{
		public List<LanguageResource> LanguageResource { get; set; }

		public LanguageResources()
		{
			LanguageResource = new System.Collections.Generic.List<LanguageResource>();
		}

	}

	public class LanguageSettings
	{

		public LanguageEngineInfo CurrentLanguage { get; set; }


		public static LanguageSettings Read()
		{
			try
			{
				XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(LanguageSettings));

				// The per-user copy wins; the file next to the assembly is used only when no
				// per-user file exists yet.
				string scSettingspath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\IOI\RENNOTIXLangEng\LANG.settings.xml";

				if (!File.Exists(scSettingspath))
				{
					scSettingspath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\LANG.settings.xml";
				}

				TextReader objStreamReader = new StreamReader(scSettingspath, System.Text.Encoding.UTF8);
				LanguageSettings objLanguageSettings = (LanguageSettings)xmlSerializer.Deserialize(objStreamReader);
				objStreamReader.Close();
				return objLanguageSettings;
			}
			catch
			{
				// On any failure, such as a missing file or bad XML, this returns a language with
				// empty fields, which LanguageEngine.Read takes to mean that nothing was saved.
				LanguageSettings objLanguageSettings = new LanguageSettings();
				objLanguageSettings.CurrentLanguage = new LanguageEngineInfo();
				return objLanguageSettings;
			}
		}

		public void Write()
		{
			try
			{
				XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(LanguageSettings));

				string scSettingsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\IOI\RENNOTIXLangEng\";

				if (!Directory.Exists(scSettingsFolder))
				{
					Directory.CreateDirectory(scSettingsFolder);
				}

				string scSettingspath = scSettingsFolder + "LANG.settings.xml";

				// Passing false overwrites any earlier settings file instead of appending to it.
				TextWriter objStreamWriter = new StreamWriter(scSettingspath, false, System.Text.Encoding.UTF8);
				xmlSerializer.Serialize(objStreamWriter, this);
				objStreamWriter.Close();
			}
			catch
			{
			}
		}

	}




	public class LanguageEngine
	{
		public List<LanguageEngineInfo> AvalibleLanguages { get; set; }

		private LanguageEngineInfo m_CurrentLanguage;

		private string AppName;

		/// <summary>
		/// Filled only by ReadLang and read only by GetLanguageString.
		/// </summary>
		private Dictionary<string, string> CurrentLanguageStore = new Dictionary<string, string>();

		public LanguageEngine()
		{

		}

		[XmlIgnore()]
		public LanguageEngineInfo CurrentLanguage
		{
			get
			{
				return m_CurrentLanguage;
			}
			// Each assignment, including those made inside Read, first rewrites the per-user
			// settings file and then reloads the strings.
			set
			{
				m_CurrentLanguage = value;
				WriteCurrentLanguage();
				ReadLang(m_CurrentLanguage);
			}
		}

		private void WriteCurrentLanguage()
		{
			LanguageSettings objLanguageSettings = LanguageSettings.Read();
			objLanguageSettings.CurrentLanguage = CurrentLanguage;
			objLanguageSettings.Write();
		}

		public string GetLanguageString(string key)
		{
			try
			{
				// A key that is absent from the store throws, and the catch turns this into an
				// empty string.
				return CurrentLanguageStore[key];
			}
			catch
			{
				return "";
			}

		}

		private void ReadLang(LanguageEngineInfo Language)
		{
			string strFilePath=Language.FileName;
			try
			{
				// Prefixes the file with the entry assembly's name: for an app "Editor.exe" and
				// FileName "EN_English.xml", the path ends in IOILangEng\Editor.EN_English.xml.
				string strAppName = System.IO.Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".";

				strFilePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\IOILangEng\" + strAppName + Language.FileName;				

				XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(LanguageResources));

				TextReader objStreamReader = new StreamReader(strFilePath, System.Text.Encoding.UTF8);
				LanguageResources objLanguageResources = (LanguageResources)xmlSerializer.Deserialize(objStreamReader);
				objStreamReader.Close();

				// The store is cleared only after deserialization succeeds, so a missing or
				// unreadable file leaves the previous strings in place.
				CurrentLanguageStore.Clear();
				foreach (LanguageResource objLanguageResource in objLanguageResources.LanguageResource)
				{
					// A repeated ResourceKey makes Add throw; the catch swallows it, leaving only
					// the entries added before it.
					CurrentLanguageStore.Add(objLanguageResource.ResourceKey, objLanguageResource.ResourceValue);
				}

			}
			catch
			{
			}
		}



		public static LanguageEngine Read()
		{
			LanguageEngineInfo objDefaultLang = new LanguageEngineInfo();
			objDefaultLang.CultureName = "en";
			objDefaultLang.RegionName = "*";
			objDefaultLang.FileName = "EN_English.xml";
			objDefaultLang.DisplayName = "English (English)";

			try
			{
				XmlSerializer xmlSerializer = new System.Xml.Serialization.XmlSerializer(typeof(LanguageEngine));

				string strAppPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\IOILangEng.settings.xml";


				TextReader objStreamReader = new StreamReader(strAppPath, Encoding.UTF8);
				LanguageEngine objLanguageEngine = (LanguageEngine)xmlSerializer.Deserialize(objStreamReader);
				objStreamReader.Close();

				// This assignment already saves the choice and loads its strings through the
				// setter.
				objLanguageEngine.CurrentLanguage = LanguageSettings.Read().CurrentLanguage;

				if (objLanguageEngine.CurrentLanguage.DisplayName == "")
				{

					// The parent culture of "de-AT" is "de"; it is cut to two letters so it can be
					// compared with CultureName.
					string strCulture = System.Globalization.CultureInfo.CurrentUICulture.Parent.Name.ToLower();
					if (strCulture.Length > 2)
					{
						strCulture = strCulture.Substring(0, 2);
					}

					string strRegion = System.Globalization.CultureInfo.CurrentUICulture.Name.ToLower();
					string strRegionStripped = strRegion.Replace(strCulture + "-", "");
					// For a UI culture "de-AT" this gives "|at|", so a RegionName such as
					// "|at|ch|" matches while "|cat|" does not.
					strRegionStripped = "|" + strRegionStripped + "|";

					// The first matching entry in list order wins, so a "*" entry placed before a
					// region-specific one for the same culture takes precedence over it.
					foreach (LanguageEngineInfo objLanguageFile in objLanguageEngine.AvalibleLanguages)
					{
						if (strCulture == objLanguageFile.CultureName.ToLower())
						{
							if (objLanguageFile.RegionName != "*")
							{
								if (objLanguageFile.RegionName.ToLower().Contains(strRegionStripped))
								{
									objLanguageEngine.CurrentLanguage = objLanguageFile;
									break;
								}
							}
							else
							{
								objLanguageEngine.CurrentLanguage = objLanguageFile;
								break;
							}
						}

					}


				}

				// When no entry matched, FileName is still empty from the blank language, so the
				// English default is used.
				if (objLanguageEngine.CurrentLanguage.FileName == "")
				{
					objLanguageEngine.CurrentLanguage = objDefaultLang;

				}

				return objLanguageEngine;
			}
			catch
			{
				// Used when the available-languages file is missing or unreadable: the list is
				// left empty and only the default English file is attempted.
				LanguageEngine objLanguageEngine = new LanguageEngine();
				objLanguageEngine.AvalibleLanguages = new System.Collections.Generic.List<LanguageEngineInfo>();
				objLanguageEngine.CurrentLanguage = objDefaultLang;
				objLanguageEngine.ReadLang(objLanguageEngine.CurrentLanguage);

				return objLanguageEngine;
			}

		}



	}
}
