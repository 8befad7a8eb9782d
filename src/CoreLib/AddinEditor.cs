using AngleSharp.Dom.Html;

namespace CoreLib
{
    sealed class AddinEditor
    {
        internal static string[] currentFilter;
    }
}
