/*
 * Holds one ReadResourceFileDelegate in a static field, at its default value until assigned.
 */
using Seldevel.Settings;

namespace CoreLib
{
    sealed class RegistryQueue
    {
        internal static ReadResourceFileDelegate currentFilter;
    }
}
