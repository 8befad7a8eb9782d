/*
 * Keeps one SentinelInfoWithSessionCounts in an internal static field, at its default value until
 * assigned.
 */
using Newtonsoft.Json;
using Seldevel.Controller;
using Seldevel.Persistence;
using Seldevel.Settings;

namespace CoreLib
{
    sealed class GroupSerializer
    {
        internal static SentinelInfoWithSessionCounts currentFilter;
    }
}
