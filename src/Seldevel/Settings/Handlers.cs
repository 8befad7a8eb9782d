namespace Seldevel.Settings
{
    public delegate void GeneralSettingsChangedHandler(GeneralSettings settings);

    public delegate void DisplaySettingsChangedHandler(DisplaySettings settings);

    /// <summary>
    /// Reads a resource file by name; required tells whether a missing file is an error.
    /// </summary>
    public delegate string ReadResourceFileDelegate(string name, bool required);
}
