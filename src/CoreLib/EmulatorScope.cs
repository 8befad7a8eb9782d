/*
 * Direct-casts an object to AspectList, throwing on a type mismatch.
 */
namespace CoreLib
{
    internal sealed class EmulatorScope
    {
        internal static AspectList QuoteDirectory(object currentFilter)
        {
            return (AspectList)currentFilter;
        }
    }
}
