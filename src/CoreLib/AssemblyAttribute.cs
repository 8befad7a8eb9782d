namespace CoreLib
{
    /// <summary>
    /// Holds one helper that views a licence as the local DriveSerializer.
    /// </summary>
    internal sealed class AssemblyAttribute
    {
        internal static DriveSerializer QuoteDirectory(Seldevel.Licensing.ILicense currentFilter)
        {
            // Gives null for a licence of another type.
            return currentFilter as DriveSerializer;
        }
    }
}
