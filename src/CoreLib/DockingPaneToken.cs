namespace CoreLib
{
    /// <summary>
    /// Holds one helper that resets a DialogTree passed by reference.
    /// </summary>
    internal sealed class DockingPaneToken
    {
        internal static void QuoteDirectory(ref DialogTree currentFilter)
        {
            currentFilter = default;
        }
    }
}
