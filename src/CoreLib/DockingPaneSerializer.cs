namespace CoreLib
{
    /// <summary>
    /// Holds one helper that allocates an object array.
    /// </summary>
    internal sealed class DockingPaneSerializer
    {
        internal static object[] QuoteDirectory(int currentFilter)
        {
            // Every slot starts null.
            return new object[currentFilter];
        }
    }
}
