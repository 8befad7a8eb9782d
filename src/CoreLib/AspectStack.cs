/*
 * Holds one Seldevel ICollector in an internal static field, null until assigned.
 */
namespace CoreLib
{
    sealed class AspectStack
    {
        internal static Seldevel.Controller.ICollector currentFilter;
    }
}
