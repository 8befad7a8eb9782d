namespace CoreLib
{
    /// <summary>
    /// Holds one helper that allocates a char array.
    /// </summary>
    internal sealed class ControlCollection
    {
        internal static char[] QuoteDirectory(int currentFilter)
        {
            return new char[currentFilter];
        }
    }
}
