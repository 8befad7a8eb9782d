namespace Seldevel.Settings
{
    /// <summary>
    /// The hub client's settings record: created, saved and loaded as JSON by SettingStorage;
    /// nothing reads or sets a member.
    /// </summary>
    public class MagHubClientSettings
    {
    }
}
