/*
 * Keeps one SentinelClient in an internal static field, at its default value until assigned.
 */
using MagHubClient;

namespace CoreLib
{
    sealed class ContextEditor
    {
        internal static SentinelClient currentFilter;
    }
}
