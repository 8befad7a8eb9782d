/*
 * Keeps one Seldevel Squad in an internal static field, at its default value until assigned.
 */
using MagHubClient;
using System.Net.Http;

namespace CoreLib
{
    sealed class ResourceSite
    {
        internal static Seldevel.Persistence.Squad currentFilter;
    }
}
