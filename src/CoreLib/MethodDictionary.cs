/*
 * Direct-casts an object to VectorProvider, throwing on a type mismatch.
 */
namespace CoreLib
{
    #pragma warning disable MA0018
    internal sealed class MethodDictionary
    {
        internal static VectorProvider QuoteDirectory(object currentFilter)
        {
            return (VectorProvider)currentFilter;
        }
    }
}
