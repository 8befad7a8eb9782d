/*
 * Keeps one DeviceInfo in an internal static field, at its default value until assigned.
 */
namespace CoreLib
{
    sealed class StoreToken
    {
        internal static DeviceInfo currentFilter;
    }
}
