namespace Seldevel.Settings
{
    /// <summary>
    /// Reads a resource file (trait tree, script, template) by name and returns its text. A
    /// required file that cannot be read throws; an optional one gives null.
    /// </summary>
    public delegate string ReadResourceFileDelegate(string name, bool required);
}
