/*
 * Keeps one PluginInfo in an assembly-wide static field, at its default value until assigned.
 */
namespace CoreLib
{
    sealed class DomainQueue
    {
        internal static PluginInfo currentFilter;
    }
}
