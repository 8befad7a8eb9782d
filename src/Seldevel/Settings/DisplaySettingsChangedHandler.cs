namespace Seldevel.Settings
{
    /// <summary>
    /// Raised by DisplaySettings.BroadcastChange with the changed settings.
    /// </summary>
    public delegate void DisplaySettingsChangedHandler(DisplaySettings settings);
}
