using AngleSharp.Dom.Svg;

namespace CoreLib
{
    sealed class AddinSet
    {
        internal static SymbolEditor currentFilter;
    }
}
