namespace Albevan.Remoting.Settings
{
	/// <summary>
	/// Settings that SettingsFactory loads and saves.
	/// </summary>
	public interface ISettings
	{
	}
}
