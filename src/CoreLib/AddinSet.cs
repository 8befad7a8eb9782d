/*
 * Holds one SymbolEditor in an assembly-wide static field, at its default value until assigned.
 */
using AngleSharp.Svg.Dom;

namespace CoreLib
{
    sealed class AddinSet
    {
        internal static SymbolEditor currentFilter;
    }
}
