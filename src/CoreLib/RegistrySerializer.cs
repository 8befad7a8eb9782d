/*
 * Keeps one DialogSettings in an internal static field, at its default value until assigned.
 */
namespace CoreLib
{
    sealed class RegistrySerializer
    {
        internal static DialogSettings currentFilter;
    }
}
