/*
 * Holds one ProjectHelper in an internal static field, at its default value until assigned.
 */
namespace CoreLib
{
    sealed class DatabaseSerializer
    {
        internal static ProjectHelper currentFilter;
    }
}
