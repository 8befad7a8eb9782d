/*
 * Holds one MagHubConfigUrl in an assembly-wide static field, at its default value until assigned.
 */
using MagHubShared;

namespace CoreLib
{
    sealed class CommandResolver
    {
        internal static MagHubConfigUrl currentFilter;
    }
}
