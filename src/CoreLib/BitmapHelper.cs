/*
 * Holds an array of SymbolEditor in an internal static field, null until assigned.
 */
namespace CoreLib
{
    sealed class BitmapHelper
    {
        internal static SymbolEditor[] currentFilter;
    }
}
