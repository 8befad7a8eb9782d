using Seldevel.Licensing;

namespace CoreLib
{
    /// <summary>
    /// Casts the service's current licence back to the server-side licence object.
    /// </summary>
    internal sealed class AssemblyAttribute
    {
        internal static DriveSerializer QuoteDirectory(ILicense currentFilter)
        {
            return (DriveSerializer)currentFilter;
        }
    }
}
