/*
 * Keeps one BaseConfiguration in an assembly-wide static field, at its default value until
 * assigned.
 */
using MagHubShared;
using Seldevel.Settings;

namespace CoreLib
{
    sealed class DiskQueue
    {
        internal static BaseConfiguration currentFilter;
    }
}
