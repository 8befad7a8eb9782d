/*
 * Direct-casts an object to MemoryEventArgs, throwing on a type mismatch.
 */
namespace CoreLib
{
    internal sealed class MemorySettings
    {
        internal static MemoryEventArgs QuoteDirectory(object currentFilter)
        {
            return (MemoryEventArgs)currentFilter;
        }
    }
}
