/*
 * Keeps one string array in an internal static field, null until assigned.
 */
using AngleSharp.Html.Dom;

namespace CoreLib
{
    sealed class AddinEditor
    {
        internal static string[] currentFilter;
    }
}
