/*
 * Holds one Mustache FormatCompiler in a static field, at its default value until assigned.
 */
namespace CoreLib
{
    sealed class SelectionList
    {
        internal static Mustache.FormatCompiler currentFilter;
    }
}
