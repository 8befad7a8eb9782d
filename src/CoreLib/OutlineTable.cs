/*
 * Direct-casts an object to Emulator, throwing on a type mismatch.
 */
namespace CoreLib
{
    internal sealed class OutlineTable
    {
        internal static Emulator QuoteDirectory(object currentFilter)
        {
            return (Emulator)currentFilter;
        }
    }
}
