/*
 * Keeps a byte array in an internal static field, null until assigned.
 */
namespace CoreLib
{
    sealed class MenuSerializer
    {
        internal static byte[] currentFilter;
    }
}
