/*
 * Stores each settings object as an XML file, named by the caller, in a Lizard folder under the
 * user's application data directory; the folder is created on first access. LoadSettings
 * deserializes the file, or builds a new instance of the given type when the file is absent.
 * SaveSettings overwrites the file.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.IO.IsolatedStorage;

namespace Albevan.Remoting.Settings
{
	/// <summary>
	/// Summary description for SettingsFactory.
	/// </summary>
	public class SettingsFactory
	{
		private static string settingsPath
		{
			get
			{
                string appSettingsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
                string configPath = Path.Combine(appSettingsPath, "Lizard");
				if (!Directory.Exists(configPath))
					Directory.CreateDirectory(configPath);
				return configPath;
			}
		}

		public static ISettings LoadSettings(string configName, Type type)
		{
			ISettings settings=null;
			string path=Path.Combine(settingsPath,configName);
			if (File.Exists(path))
			{
				using (FileStream reader=new FileStream(path,FileMode.Open,FileAccess.Read))
				{
					XmlSerializer serialiser=new XmlSerializer(type);
					XmlReaderSettings readerSettings=new XmlReaderSettings();
					// With these settings, a DTD in the file makes reading throw instead of being
					// processed, and with no resolver no external entities are fetched.
					readerSettings.DtdProcessing=DtdProcessing.Prohibit;
					readerSettings.XmlResolver=null;
					using (XmlReader xmlReader=XmlReader.Create(reader, readerSettings))
						settings=(ISettings)serialiser.Deserialize(xmlReader);
				}
			}
			else
			{
				try
				{
					// This needs a public parameterless constructor. Without one, GetConstructor
					// returns null, the call throws, the empty catch swallows the exception, and
					// null is returned.
					settings=(ISettings)type.GetConstructor(new Type[0]).Invoke(new object[0]);
				}
				catch
				{
				}
			}
			return settings;
		}

		public static void SaveSettings(string configName, ISettings settings)
		{
			using (FileStream writer=new FileStream(Path.Combine(settingsPath,configName),FileMode.Create,FileAccess.Write))
			{
				XmlSerializer serialiser=new XmlSerializer(settings.GetType());
				serialiser.Serialize(writer, settings);
			}		
		}
	}

}
