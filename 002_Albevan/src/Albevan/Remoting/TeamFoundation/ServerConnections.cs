using System.Collections.Generic;
using Albevan.Remoting.Settings;
using Lizard.Remoting.Settings;

namespace Albevan.Remoting.TeamFoundation
{
	/// <summary>
	/// The connections for the configured servers: the primary one, and one for each secondary
	/// server, which serves the paths it applies to.
	/// </summary>
	public class ServerConnections
	{
		/// <summary>
		/// The settings file, in the "Lizard" folder that SettingsFactory uses.
		/// </summary>
		public const string ConfigName = "Albevan.config";

		private static TFServerConnection primary;
		private static Dictionary<TFSecondarySettings, TFServerConnection> secondaries;

		/// <summary>
		/// The settings are loaded once, on the first call.
		/// </summary>
		public static TFServerConnection GetConnectionForPath(string path)
		{
			lock (typeof(ServerConnections))
			{
				if (primary == null)
				{
					TFSettings settings = (TFSettings)SettingsFactory.LoadSettings(ConfigName, typeof(TFSettings));
					secondaries = new Dictionary<TFSecondarySettings, TFServerConnection>();
					foreach (TFSecondarySettings secondary in settings.AlternativeServerSettings)
					{
						secondary.PrimarySettings = settings;
						secondaries.Add(secondary, new TFServerConnection(secondary));
					}
					primary = new TFServerConnection(settings);
				}
			}

			foreach (KeyValuePair<TFSecondarySettings, TFServerConnection> secondary in secondaries)
				if (secondary.Key.AppliesToPath(path))
					return secondary.Value;
			return primary;
		}
	}
}
