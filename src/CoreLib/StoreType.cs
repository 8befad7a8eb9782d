/*
 * Holds one StoreInfo in a static field, at its default value until assigned.
 */
namespace CoreLib
{
    sealed class StoreType
    {
        internal static StoreInfo currentFilter;
    }
}
