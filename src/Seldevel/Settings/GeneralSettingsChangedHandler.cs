namespace Seldevel.Settings
{
    /// <summary>
    /// Raised by GeneralSettings.BroadcastChange with the changed settings.
    /// </summary>
    public delegate void GeneralSettingsChangedHandler(GeneralSettings settings);
}
