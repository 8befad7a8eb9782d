namespace CoreLib
{
    /// <summary>
    /// Holds the text that stands for a line break inside a one-line key=value record.
    /// </summary>
    internal sealed class AssemblyOutputType
    {
        internal const string QuoteDirectory = "\\n";
    }
}
