using Seldevel.ExceptionManagement;

namespace CoreLib
{
    /// <summary>
    /// Holds one helper that casts an object to ExceptionBundle.
    /// </summary>
    internal sealed class DomainTable
    {
        internal static ExceptionBundle QuoteDirectory(object currentFilter)
        {
            return (ExceptionBundle)currentFilter;
        }
    }
}
