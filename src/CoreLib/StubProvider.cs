/*
 * Keeps one XmlFile in an internal static field, at its default value until assigned.
 */
namespace CoreLib
{
    sealed class StubProvider
    {
        internal static XmlFile currentFilter;
    }
}
