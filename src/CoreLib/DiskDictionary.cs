namespace CoreLib
{
    /// <summary>
    /// Holds one helper that converts a scripted stat definition to its DialogQueue form.
    /// </summary>
    internal sealed class DiskDictionary
    {
        internal static DialogQueue QuoteDirectory(StreamSettings currentFilter)
        {
            // Uses StreamSettings' implicit operator.
            return currentFilter;
        }
    }
}
